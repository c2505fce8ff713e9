/*
 * Runs an ML-Agents archer that places a target, may set a random horizontal wind, observes both,
 * and turns a three-value continuous action into an arrow shot. Command-line arguments are read
 * once in Initialize and set the mode, lives, wind, time scale and miss reward before any episode
 * runs. Each episode refills lives, places the target, resets the archer, sets the wind and
 * requests one decision. ArrowBehaviour then scores each shot, takes a life, and either requests
 * the next decision or ends the episode. It reads ShootSpeed, wind and windSpeed from this agent.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;

public class ArcherAgent : Agent
{
    // serialized fields will show up in Unity Editor
    [SerializeField]
    public GameObject Target;
    [SerializeField]
    public ArrowBehaviour Arrow;
    [SerializeField]
    public RectTransform windArrow;

    // variables for the targets/simulation configurations
    public float ztarget = 200f;
    public float ytarget_min = 10f;
    public float ytarget_max = 70f;
    public float xtarget_min = -30f;
    public float xtarget_max = 30f;
    public float windSpeed = 0.1f;

    // publicly accessible configurations for the shooting and wind settings
    public float ShootSpeed = 10f;
    public bool useWind = false;
    public bool easyVersion = false;

    public bool useHeuristics = false;
    public int max_lives = 3;
    /// <summary>
    /// ArrowBehaviour lowers this once per hit or miss, and OnEpisodeBegin refills it from
    /// max_lives.
    /// </summary>
    public int lives = 0;

    // Default command line arguments parsing method
    // Default is [-parameter value]
    private const string k_argumentsPrefix = "-";

    /// <summary>
    /// A unit direction in the XZ plane, set only while useWind is on; ArrowBehaviour scales it by
    /// windSpeed every physics step.
    /// </summary>
    public Vector3 wind;

    // function for parsing command-line arguments
    public override void Initialize()
    {
        ParseArguments(Environment.GetCommandLineArgs());
    }

    // parsing command-line arguments
    private void ParseArguments(string[] args)
    {
        // Each token that starts with "-" becomes a key, lowercased without its prefix. The
        // following tokens, up to the next "-" token, are joined with spaces as its value. For
        // example, "-mode easy -wind on" gives ("mode", "easy") and ("wind", "on"). A value that
        // itself starts with "-", such as a negative number, is read as a new key instead.
        for (var i = 0; i < args.Length; ++i)
        {
            if (!string.IsNullOrWhiteSpace(args[i]))
            {
                string key = args[i].Trim().ToLower();
                if (!key.StartsWith(k_argumentsPrefix))
                    continue;

                key = key.Substring(1, key.Length - 1);

                string value = string.Empty;
                var stringBuilder = new System.Text.StringBuilder();
                for (var j = i + 1; j < args.Length; ++j)
                {
                    if (!string.IsNullOrWhiteSpace(args[j]))
                    {
                        var preValue = args[j].Trim();
                        if (preValue.StartsWith(k_argumentsPrefix))
                        {
                            break;
                        }
                        stringBuilder.Append(preValue);
                        stringBuilder.Append(' ');
                    }
                }
                value = stringBuilder.Length == 0 ? string.Empty : stringBuilder.ToString().Trim();
                ParseArgument(key, value);
            }
        }
    }

    // parsing a single command-line argument
    private void ParseArgument(string key, string value)
    {
        // Each key is checked on its own, and unknown keys are ignored. Values are compared
        // case-sensitively, since only the key was lowercased. A value that fails to parse prints
        // a message and leaves the field unchanged.
        if (string.Compare(key, "mode") == 0)
        {
            if (string.Compare(value, "easy") == 0)
            {
                easyVersion = true;
            }
            else if (string.Compare(value, "hard") == 0)
            {
                easyVersion = false;
            }
            else
            {
                Console.WriteLine("Unable to parse '" + value + "' for mode (should be 'easy' or 'hard')");
            }
        }
        if (string.Compare(key, "max_lives") == 0)
        {
            try
            {
                max_lives = int.Parse(value);
            }
            catch (System.FormatException)
            {
                Console.WriteLine("Unable to parse '" + value + "' for max_lives (should be an integer)");
            }
        }
        if (string.Compare(key, "wind") == 0)
        {
            if (string.Compare(value, "on") == 0)
            {
                useWind = true;
            }
            else if (string.Compare(value, "off") == 0)
            {
                useWind = false;
            }
            else
            {
                Console.WriteLine("Unable to parse '" + value + "' for wind (should be 'on' or 'off')");
            }
        }
        if (string.Compare(key, "timescale") == 0)
        {
            try
            {
                // This is Unity's global time scale, so it speeds up or slows down every physics
                // step in the scene, not just this agent.
                Time.timeScale = float.Parse(value);
            }
            catch (System.FormatException)
            {
                Console.WriteLine("Unable to parse '" + value + "' for timescale (should be a number)");
            }
        }
        if (string.Compare(key, "heuristics") == 0)
        {
            if (string.Compare(value, "on") == 0)
            {
                useHeuristics = true;
            }
            else if (string.Compare(value, "off") == 0)
            {
                useHeuristics = false;
            }
            else
            {
                Console.WriteLine("Unable to parse '" + value + "' for heuristics (should be 'on' or 'off')");
            }
        }
    }

    // called at the beginning of each episode
    public override void OnEpisodeBegin()
    {
        // Lives and the target must be set before RequestDecision so the first observation already
        // sees the new target.
        lives = max_lives;
        setTargetPosition();
        ResetState();
        SetWind();
        RequestDecision();
    }

    // function to configure the various target scenarios
    private void setTargetPosition()
    {
        // assuming bottom-left corner archer, defined as (-1,-1) for both x and y

        // standard darts game target scenarios:
        // TOP-LEFT (-1, 1)
        // TOP-CENTRE (0, 1)
        // TOP-RIGHT (1, 1)
        // CENTRE-LEFT (-1, 0)
        // CENTRE (0, 0)
        // CENTRE-RIGHT (1, 0)
        // BOTTOM-LEFT (-1, -1)
        // BOTTOM-CENTRE (0, -1)
        // BOTTOM-RIGHT (1, -1)
        // selecting one of these nine for the "easy" version

        if (easyVersion)
        {
            System.Random random = new System.Random();
            // Next(-1, 2) yields -1, 0 or 1, which picks left, centre or right of each range. With
            // the defaults, x becomes -30, 0 or 30 and y becomes 10, 40 or 70, giving nine grid
            // positions.
            int randomNumber = random.Next(-1, 2);
            int randomNumber2 = random.Next(-1, 2);
            Vector3 pos = new Vector3((randomNumber * (xtarget_max - xtarget_min) / 2) + ((xtarget_min + xtarget_max) / 2), (randomNumber2 * (ytarget_max - ytarget_min) / 2) + ((ytarget_min + ytarget_max) / 2), ztarget);
            Target.transform.localPosition = pos;
        }
        else if (!easyVersion)
        {
            // arbitrarily random target locations
            Vector3 pos = new Vector3(UnityEngine.Random.Range(xtarget_min, xtarget_max), UnityEngine.Random.Range(ytarget_min, ytarget_max), ztarget);
            // Both coordinates are uniform within their ranges, and depth is always ztarget.
            Target.transform.localPosition = pos;
        }
    }

    // function to initialize the wind parameters
    private void SetWind()
    {
        if (useWind)
        {
            windArrow.transform.localPosition = new Vector3(800, -400, 0);
            // The random square sample is normalized, so only the direction is random and
            // windSpeed sets the strength.
            wind = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0, UnityEngine.Random.Range(-1f, 1f)).normalized;
            float angle = Mathf.Atan2(wind.x, wind.z);
            // Converts the wind's heading to a 2D arrow rotation. Wind along +z gives angle 0 and
            // a 90 degree rotation, and wind along +x gives 90 degrees and no rotation.
            windArrow.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90 - (angle * Mathf.Rad2Deg)));
        }
    }

    public void ResetState()
    {
        // Puts the archer back at the origin, pitched 90 degrees, before each new shot.
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.Euler(90, 0, 0);
    }

    public Vector3 NormalizeTargetPosition(Vector3 position)
    {
        // x and y are divided by 30, the default half-width of the x range, and z is measured from
        // ztarget, so it stays 0. For example, a target at (30, 70, 200) becomes (1, 2.33, 0).
        return new Vector3(position.x / 30, position.y / 30, position.z - ztarget);
    }
    public override void CollectObservations(VectorSensor sensor)
    {
        // collecting observations assuming observations can include target position and the wind vector
        sensor.AddObservation(NormalizeTargetPosition(Target.transform.localPosition));
        // Always adds six values: three for the target and three for the wind, or zeros when there
        // is no wind.
        if (useWind)
        {
            sensor.AddObservation(wind);
        }
        if (!useWind)
        {
            sensor.AddObservation(Vector3.zero);
        }
    }

    public override void OnActionReceived(ActionBuffers actions)
    {
        // With actions in [-1, 1], the forward component is between 0 and 2, so the shot never
        // points backward.
        Vector3 arrow_dir = new Vector3(actions.ContinuousActions[0], actions.ContinuousActions[1], 1f + actions.ContinuousActions[2]);
        // The yaw is applied about z because the body is already pitched 90 degrees about x. A
        // zero sideways action gives no rotation.
        float angleZ = Mathf.Atan2(-arrow_dir.x, arrow_dir.z);
        transform.localRotation = Quaternion.Euler(90, 0, angleZ * Mathf.Rad2Deg);
        // Shoot normalizes the direction, so the action's length changes only the aim, not the
        // launch speed.
        Arrow.Shoot(arrow_dir);
    }

    public override void Heuristic(in ActionBuffers actionsOut)
    {
        // random heuristic version
        var continuousActions = actionsOut.ContinuousActions;
        // Uniform random actions over the same range a policy is expected to output.
        continuousActions[0] = UnityEngine.Random.Range(-1f, 1f);
        continuousActions[1] = UnityEngine.Random.Range(-1f, 1f);
        continuousActions[2] = UnityEngine.Random.Range(-1f, 1f);
    }
}
