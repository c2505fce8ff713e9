// Stand-in for Unity ML-Agents with no trainer connected: the agent decides with its own Heuristic.
// Only what the archer's scripts and the example range call.
using System;
using System.Collections.Generic;
using UnityEngine;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;

namespace Unity.MLAgents
{
    public class Agent : MonoBehaviour
    {
        float cumulativeReward;

        public int CompletedEpisodes { get; private set; }

        public virtual void Initialize()
        {
        }

        public virtual void OnEpisodeBegin()
        {
        }

        public virtual void CollectObservations(VectorSensor sensor)
        {
        }

        public virtual void OnActionReceived(ActionBuffers actions)
        {
        }

        public virtual void Heuristic(in ActionBuffers actionsOut)
        {
        }

        // observes, lets Heuristic fill the three continuous actions of the archer's Behavior Parameters, and acts
        public void RequestDecision()
        {
            // Decides at once here; ML-Agents only requests a decision, which is made at the next
            // Academy step.
            CollectObservations(new VectorSensor());
            ActionBuffers actions = new ActionBuffers(new float[3]);
            Heuristic(in actions);
            OnActionReceived(actions);
        }

        public void AddReward(float increment)
        {
            cumulativeReward += increment;
        }

        public float GetCumulativeReward() => cumulativeReward;

        // reports the episode as a trainer's summary would, then begins the next one
        public void EndEpisode()
        {
            CompletedEpisodes++;
            Console.WriteLine("Episode " + CompletedEpisodes + " ended, total reward " + cumulativeReward);
            cumulativeReward = 0;
            OnEpisodeBegin();
        }
    }
}

namespace Unity.MLAgents.Actuators
{
    // a view on a buffer: what is written through it lands in the buffer
    public struct ActionSegment<T> where T : struct
    {
        readonly T[] array;

        public ActionSegment(T[] array)
        {
            this.array = array;
        }

        public T this[int index]
        {
            get => array[index];
            set => array[index] = value;
        }
    }

    public struct ActionBuffers
    {
        public ActionBuffers(float[] continuousActions)
        {
            ContinuousActions = new ActionSegment<float>(continuousActions);
        }

        public ActionSegment<float> ContinuousActions { get; }
    }
}

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        readonly List<float> observations = new List<float>();

        public void AddObservation(Vector3 observation)
        {
            observations.Add(observation.x);
            observations.Add(observation.y);
            observations.Add(observation.z);
        }

        public List<float> GetObservations() => observations;
    }
}
