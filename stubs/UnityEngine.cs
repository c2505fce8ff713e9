// Stand-in for the Unity engine (UnityEngine): only what the archer's scripts and the example range call.
// It renders nothing and detects no collisions; the example range does the host's part.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // marks a private field that the scene fills
    public class SerializeField : Attribute
    {
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);

        public Vector3 normalized
        {
            get
            {
                float length = MathF.Sqrt(SqrMagnitude(this));
                return length > 1e-5f ? this * (1 / length) : zero;
            }
        }

        public static float SqrMagnitude(Vector3 v) => v.x * v.x + v.y * v.y + v.z * v.z;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    // a rotation kept as its Euler angles in degrees
    public struct Quaternion
    {
        /// <summary>
        /// Returned exactly as set, so -45 stays -45. Unity stores a quaternion and reads the
        /// angles back in 0 to 360.
        /// </summary>
        public Vector3 eulerAngles;

        public static Quaternion identity => new Quaternion();
        public static Quaternion Euler(float x, float y, float z) => Euler(new Vector3(x, y, z));
        public static Quaternion Euler(Vector3 euler) => new Quaternion { eulerAngles = euler };

        // looks along forward, with no roll
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            float pitch = Mathf.Atan2(-forward.y, MathF.Sqrt(forward.x * forward.x + forward.z * forward.z));
            return Euler(pitch * Mathf.Rad2Deg, Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg, 0);
        }
    }

    public static class Mathf
    {
        public const float Rad2Deg = 180f / MathF.PI;
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static float Exp(float power) => MathF.Exp(power);
        public static float Round(float f) => MathF.Round(f);
    }

    public static class Random
    {
        static readonly System.Random generator = new System.Random();

        // a number between min and max
        public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);
    }

    public static class Time
    {
        public static float timeScale = 1f;
    }

    public class GameObject
    {
        public string name;
        public string tag = "Untagged";
        readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        public Transform transform => GetComponent<Transform>() ?? AddComponent<Transform>();

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => (T)components.Find(c => c is T);

        // calls the method of that name on each component that has one, as Unity delivers its messages
        public void SendMessage(string methodName, object value)
        {
            foreach (Component component in components)
            {
                MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                method?.Invoke(component, new[] { value });
            }
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
        public bool CompareTag(string tag) => gameObject.tag == tag;
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation;
        public Vector3 localScale = new Vector3(1, 1, 1);
    }

    public class RectTransform : Transform
    {
    }

    public class MonoBehaviour : Component
    {
    }

    public enum ForceMode
    {
        Impulse = 1
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;

        // an impulse changes the velocity by force / mass
        public void AddForce(Vector3 force, ForceMode mode)
        {
            velocity = velocity + force * (1 / mass);
        }
    }

    public class Collider : Component
    {
    }

    public class Material
    {
        public string name;
    }

    public class MeshRenderer : Component
    {
        public Material material;
    }
}

// ArcherAgent.cs imports this namespace and uses nothing from it; it needs one type to exist
namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
    }
}
