/*
 * Checks the archer on the example range. Each test gets a fresh range started in Unity's order.
 * Tests either call the agent's methods directly or shoot the arrow and step until it reaches a
 * collider. One test runs the built example as a separate process to check its command-line
 * options.
 */
using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using Xunit;

public class ArcherTests
{
    readonly ArcheryRange range = new ArcheryRange();
    ArcherAgent archer => range.Archer;

    public ArcherTests()
    {
        range.Start();
    }

    /// <summary>
    /// Runs Example.dll from the test output folder and returns all it printed. The output is read
    /// to the end before waiting, so a full pipe cannot block the child.
    /// </summary>
    static string RunExample(string arguments)
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll") + " " + arguments) { RedirectStandardOutput = true };
        using Process process = Process.Start(start);
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    // stops the arrow and shoots it as a trained policy would, aimed off the target's centre by (dx, dy)
    Collider ShootAtTarget(float dx, float dy)
    {
        range.Arrow.Reset();
        Vector3 target = archer.Target.transform.localPosition;
        // The actions are the aimed point's x and y divided by its depth. For example, target (15,
        // 60, 200) with dx 12 gives (0.135, 0.3, 0).
        archer.OnActionReceived(new ActionBuffers(new[] { (target.x + dx) / target.z, (target.y + dy) / target.z, 0f }));
        Collider hit;
        // Step falls back to Bounds after its step limit, so this loop always ends.
        while ((hit = range.Step()) == null)
        {
        }
        return hit;
    }

    [Fact]
    public void CommandLineOptionsAreReadAndBadValuesKeepTheDefault()
    {
        string output = RunExample("-mode easy -max_lives 2 -wind on -heuristics on -timescale 2");
        Assert.Contains("mode easy, max_lives 2, wind on, heuristics on, timescale 2", output);
        Assert.Contains("Episode 3 ended", output);
        Assert.Contains(", lives left 1", output);

        // Values that cannot be parsed print a message and keep the defaults: hard mode and 3
        // lives.
        output = RunExample("-max_lives two -mode medium");
        Assert.Contains("Unable to parse 'two' for max_lives (should be an integer)", output);
        Assert.Contains("Unable to parse 'medium' for mode (should be 'easy' or 'hard')", output);
        Assert.Contains("mode hard, max_lives 3,", output);
    }

    [Fact]
    public void EpisodeBeginsWithFullLivesATargetAndTheArcherAtTheOrigin()
    {
        // Lives and position are spoiled before each episode, so OnEpisodeBegin must restore them.
        // Easy targets come from a three-by-three grid, while hard ones fall anywhere in the same
        // ranges.
        for (int i = 0; i < 20; i++)
        {
            archer.easyVersion = i % 2 == 0;
            archer.lives = 1;
            archer.transform.localPosition = new Vector3(5, 5, 5);
            archer.OnEpisodeBegin();
            Vector3 target = archer.Target.transform.localPosition;
            Assert.Equal(3, archer.lives);
            Assert.Equal(200f, target.z);
            Assert.Equal(0f, Vector3.SqrMagnitude(archer.transform.localPosition));
            if (archer.easyVersion)
            {
                Assert.Contains(target.x, new[] { -30f, 0f, 30f });
                Assert.Contains(target.y, new[] { 10f, 40f, 70f });
            }
            else
            {
                Assert.InRange(target.x, -30f, 30f);
                Assert.InRange(target.y, 10f, 70f);
            }
        }
    }

    [Fact]
    public void WindIsAUnitVectorShownByTheWindArrowAndPushesTheArrow()
    {
        archer.useWind = true;
        archer.OnEpisodeBegin();
        Vector3 wind = archer.wind;
        Assert.Equal(0f, wind.y);
        Assert.Equal(1f, Vector3.SqrMagnitude(wind), 4);
        // The expected angle is 90 minus the wind's heading. For example, wind (1, 0, 0) has
        // heading 90, which gives 0.
        Assert.Equal(90 - Mathf.Atan2(wind.x, wind.z) * Mathf.Rad2Deg, archer.windArrow.transform.localRotation.eulerAngles.z, 3);
        Vector3 velocity = range.ArrowBody.velocity;
        range.Arrow.FixedUpdate();
        Assert.Equal(0f, Vector3.SqrMagnitude(range.ArrowBody.velocity - velocity - wind * archer.windSpeed), 6);

        archer.useWind = false;
        velocity = range.ArrowBody.velocity;
        range.Arrow.FixedUpdate();
        Assert.Equal(velocity, range.ArrowBody.velocity);
    }

    [Fact]
    public void ObservationsAreTheNormalisedTargetThenTheWindOrZeros()
    {
        foreach (bool useWind in new[] { true, false })
        {
            archer.useWind = useWind;
            // Target (15, 60, 200) is expected as (0.5, 2, 0), with x and y divided by 30. The
            // wind is appended only when it is on.
            archer.wind = new Vector3(0.6f, 0, 0.8f);
            archer.Target.transform.localPosition = new Vector3(15, 60, 200);
            VectorSensor sensor = new VectorSensor();
            archer.CollectObservations(sensor);
            Assert.Equal(useWind ? new[] { 0.5f, 2f, 0f, 0.6f, 0f, 0.8f } : new[] { 0.5f, 2f, 0f, 0f, 0f, 0f }, sensor.GetObservations());
        }
    }

    [Fact]
    public void AHitScoresItsRingWinsAndShootsAgainUntilTheLastLifeEndsTheEpisode()
    {
        Assert.Same(range.Rings[0], ShootAtTarget(0, 0));
        Assert.Equal(10f, archer.GetCumulativeReward());
        Assert.Equal("win", range.Arrow.meshrdr.material.name);
        Assert.Equal(2, archer.lives);
        Assert.NotEqual(Vector3.zero, range.ArrowBody.velocity);

        // A shot on the last life ends the episode, which zeroes the reward and restores 3 lives.
        archer.lives = 1;
        ShootAtTarget(0, 0);
        Assert.Equal(1, archer.CompletedEpisodes);
        Assert.Equal(0f, archer.GetCumulativeReward());
        Assert.Equal(3, archer.lives);
    }

    [Fact]
    public void AMissLosesAndScoresZeroOrTheHeuristicDistanceReward()
    {
        foreach (bool useHeuristics in new[] { false, true })
        {
            archer.useHeuristics = useHeuristics;
            float before = archer.GetCumulativeReward();
            Vector3 target = archer.Target.transform.localPosition;
            // Ring i reaches radius i + 1, so a 12-unit offset misses even the largest ring, of
            // radius 10.
            Assert.Same(range.Bounds, ShootAtTarget(12, 0));
            // For example, a distance of 12 gives exp(-1.44), about 0.237.
            float expected = useHeuristics ? Mathf.Exp(-Vector3.SqrMagnitude(range.Reached - target) / 100) : 0;
            Assert.Equal(expected, archer.GetCumulativeReward() - before, 5);
            Assert.Equal("lose", range.Arrow.meshrdr.material.name);
        }
    }

    [Fact]
    public void TheRandomHeuristicGivesThreeActionsInRange()
    {
        // Starting every action at 5, outside the range, shows that Heuristic wrote each one.
        float[] actions = { 5f, 5f, 5f };
        archer.Heuristic(new ActionBuffers(actions));
        Assert.All(actions, action => Assert.InRange(action, -1f, 1f));
    }
}
