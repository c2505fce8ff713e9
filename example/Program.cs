/*
 * Builds the range and starts it in Unity's order, then prints the archer's settings. It steps the
 * physics until the archer has completed three episodes, printing each shot that reaches a
 * collider along with the arrow's material and the lives left.
 */
using System;
using UnityEngine;

// Runs the archer's episodes on the range, as a Unity scene with the ML-Agents Academy would
public static class Program
{
    public static void Main()
    {
        ArcheryRange range = new ArcheryRange();
        ArcherAgent archer = range.Archer;
        range.Start();
        Console.WriteLine("mode " + (archer.easyVersion ? "easy" : "hard") + ", max_lives " + archer.max_lives + ", wind " + OnOff(archer.useWind)
            + ", heuristics " + OnOff(archer.useHeuristics) + ", timescale " + Time.timeScale);
        while (archer.CompletedEpisodes < 3)
        {
            // These are read before the step because a shot that ends the episode starts a new
            // one, and a new episode picks a new target and wind.
            Vector3 target = archer.Target.transform.localPosition;
            Vector3 wind = archer.wind;
            Collider hit = range.Step();
            if (hit != null)
            {
                Console.WriteLine("target " + target + ", wind " + wind + ": arrow reached " + range.Reached + ", hit " + hit.gameObject.name);
                Console.WriteLine("  arrow " + range.Arrow.meshrdr.material.name + ", lives left " + archer.lives);
            }
        }
    }

    static string OnOff(bool on) => on ? "on" : "off";
}
