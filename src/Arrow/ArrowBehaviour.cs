/*
 * Moves the arrow by physics: the agent's shot gives it one impulse, and wind adds a small impulse
 * every fixed step. A trigger contact with a "Target" ring or with "Bounds" takes a life, adds a
 * reward and resets the arrow. It then requests another decision while lives remain, or otherwise
 * ends the episode.
 */
using UnityEngine;

public class ArrowBehaviour : MonoBehaviour
{
    [SerializeField]
    Rigidbody rb;
    [SerializeField]
    ArcherAgent agent;
    [SerializeField]
    public Material winMaterial;
    [SerializeField]
    public Material loseMaterial;
    [SerializeField]
    public MeshRenderer meshrdr;
    public Vector3 initialPosition;

    public void Start()
    {
        // Replaces any Rigidbody assigned in the editor with the one on this object.
        rb = GetComponent<Rigidbody>();
    }

    public void Shoot(Vector3 direction)
    {
        transform.localRotation = Quaternion.LookRotation(direction, Vector3.up);
        rb.AddForce(agent.ShootSpeed * direction.normalized, ForceMode.Impulse);
    }

    public void FixedUpdate()
    {
        if (agent.useWind)
        {
            // Applied as an impulse every fixed step, so the push builds up over the whole flight.
            rb.AddForce(agent.wind * agent.windSpeed, ForceMode.Impulse);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Target"))
        {
            agent.lives--;
            // reward depends on the size of the target ring that was hit
            float reward = Mathf.Round(11 - (other.transform.localScale.x / 100));

            agent.AddReward(reward);

            meshrdr.material = winMaterial;
            // The arrow is reset before the next decision so the next shot starts from
            // initialPosition at rest.
            Reset();
            if (agent.lives != 0)
            {
                agent.ResetState();
                agent.RequestDecision();
            }
            else
            {
                agent.EndEpisode();
            }

        }
        else if (other.CompareTag("Bounds"))
        {
            agent.lives--;
            meshrdr.material = loseMaterial;
            if (agent.useHeuristics)
            {
                // reward heuristics (squared distance between arrow/target)
                float distance = Vector3.SqrMagnitude(transform.localPosition - agent.Target.transform.localPosition);
                // The reward falls off with squared distance. A miss 10 units away gives exp(-1),
                // about 0.37, and a miss at zero distance would give 1.
                float reward = Mathf.Exp(-distance / 100);
                agent.AddReward(reward);
            }
            else if (!agent.useHeuristics)
            {
                // reward 0
                agent.AddReward(0);
            }

            Reset();
            if (agent.lives != 0)
            {
                agent.ResetState();
                agent.RequestDecision();
            }
            else
            {
                // exiting the bounds counts as a loss
                agent.EndEpisode();
            }
        }

    }

    public void Reset()
    {
        // resetting the arrow to its initial position
        transform.localPosition = initialPosition;
        transform.localRotation = Quaternion.identity;
        // Clearing velocity stops the previous flight's momentum from adding to the next shot's
        // impulse.
        rb.velocity = Vector3.zero;
    }
}
