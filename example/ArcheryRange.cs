using System;
using System.Reflection;
using UnityEngine;

// The range as its Unity scene holds it, and the physics step that the host runs
public class ArcheryRange
{
    public const float FixedDeltaTime = 0.02f;
    const float HalfWidth = 500f;
    /// <summary>
    /// At 0.02 s a step, 5000 steps is 100 s of simulated time for one shot.
    /// </summary>
    const int MaxStepsPerShot = 5000;

    public readonly ArcherAgent Archer;
    public readonly ArrowBehaviour Arrow;
    public readonly Rigidbody ArrowBody;
    // concentric rings of the target, innermost first
    public readonly Collider[] Rings = new Collider[10];
    public readonly Collider Bounds;
    // where the arrow was when it entered its last collider
    public Vector3 Reached;
    int steps;

    public ArcheryRange()
    {
        Archer = new GameObject("Archer").AddComponent<ArcherAgent>();
        GameObject arrowObject = new GameObject("Arrow");
        ArrowBody = arrowObject.AddComponent<Rigidbody>();
        Arrow = arrowObject.AddComponent<ArrowBehaviour>();
        Arrow.meshrdr = arrowObject.AddComponent<MeshRenderer>();
        Arrow.winMaterial = new Material { name = "win" };
        Arrow.loseMaterial = new Material { name = "lose" };
        Arrow.initialPosition = Vector3.zero;
        for (int i = 0; i < Rings.Length; i++)
        {
            Rings[i] = new GameObject("ring " + (i + 1)) { tag = "Target" }.AddComponent<Collider>();
            Rings[i].transform.localScale = new Vector3(100 * (i + 1), 100 * (i + 1), 1);
        }
        Bounds = new GameObject("Bounds") { tag = "Bounds" }.AddComponent<Collider>();

        // the serialized references, as Unity fills them when it loads the scene
        Archer.Target = new GameObject("Target") { tag = "Target" };
        Archer.Arrow = Arrow;
        Archer.windArrow = new GameObject("Wind arrow").AddComponent<RectTransform>();
        // agent is private, so reflection sets it; if that field is renamed, GetField returns null
        // and SetValue throws.
        typeof(ArrowBehaviour).GetField("agent", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Arrow, Archer);
    }

    // Unity's order: the agent's Initialize, the scripts' Start, then the Academy's first reset
    public void Start()
    {
        Archer.Initialize();
        Arrow.Start();
        Archer.OnEpisodeBegin();
    }

    // one fixed step: moves the arrow and delivers the trigger it enters, which it returns
    public Collider Step()
    {
        Arrow.FixedUpdate();
        Vector3 position = Arrow.transform.localPosition + ArrowBody.velocity * FixedDeltaTime;
        Arrow.transform.localPosition = position;
        Vector3 target = Archer.Target.transform.localPosition;
        Collider hit = null;
        if (position.z >= target.z)
        {
            float distance = MathF.Sqrt(Vector3.SqrMagnitude(new Vector3(position.x - target.x, position.y - target.y, 0)));
            // a ring's radius grows with its scale
            hit = Array.Find(Rings, ring => distance <= ring.transform.localScale.x / 100) ?? Bounds;
        }
        else if (++steps >= MaxStepsPerShot || position.z < -HalfWidth || MathF.Abs(position.x) > HalfWidth || MathF.Abs(position.y) > HalfWidth)
        {
            hit = Bounds;
        }
        if (hit != null)
        {
            // Cleared on every trigger, so each shot starts its own count.
            steps = 0;
            Reached = position;
            Arrow.gameObject.SendMessage("OnTriggerEnter", hit);
        }
        return hit;
    }
}
