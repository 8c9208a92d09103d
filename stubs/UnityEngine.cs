// Stand-in for the Unity engine, which these machines lack and no registry serves. It holds only the
// members the plug-in calls, plus the small frame step that the engine itself would run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        public bool destroyed;

        /// <summary>
        /// Here Destroy only sets a flag that Frame checks; Unity removes the object after the
        /// current frame and then makes it compare equal to null.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
        }

        // The stand-in never unloads a scene, so every object already survives a scene change.
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
    }

    public class MonoBehaviour : Component
    {
        public static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();
        private bool started;

        // One engine frame: Start once before a behaviour's first LateUpdate, then LateUpdate.
        public static void Frame()
        {
            foreach (MonoBehaviour behaviour in Live.ToArray())
            {
                if (!behaviour.destroyed && !behaviour.started)
                {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
                if (!behaviour.destroyed)
                {
                    behaviour.Call("LateUpdate");
                }
            }
        }

        private void Call(string method)
        {
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
        }
    }

    public class GameObject : Object
    {
        private readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public bool activeSelf = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public void SetActive(bool value)
        {
            // Here only the flag changes and Frame still runs the object's behaviours; in Unity an
            // inactive object's behaviours get no LateUpdate.
            activeSelf = value;
        }

        public T GetComponent<T>() where T : Component
        {
            return (T)components.Find(c => c is T);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                MonoBehaviour.Live.Add(behaviour);
            }
            return component;
        }
    }

    public class Transform : Component, IEnumerable
    {
        private readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        public Quaternion rotation;

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public int childCount => children.Count;

        /// <summary>
        /// Matches a direct child's name exactly; Unity's Find also follows paths split by "/".
        /// </summary>
        public Transform Find(string name) => children.Find(c => c.name == name);

        public Transform GetChild(int index) => children[index];

        public IEnumerator GetEnumerator() => children.GetEnumerator();
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        // The rotation whose forward (z) axis is the given direction, with no roll: a pitch about x,
        // then a yaw about world up.
        public static Quaternion LookRotation(Vector3 forward)
        {
            double length = Math.Sqrt(forward.x * forward.x + forward.y * forward.y + forward.z * forward.z);
            double halfPitch = -Math.Asin(forward.y / length) / 2, halfYaw = Math.Atan2(forward.x, forward.z) / 2;
            return new Quaternion
            {
                x = (float)(Math.Cos(halfYaw) * Math.Sin(halfPitch)),
                y = (float)(Math.Sin(halfYaw) * Math.Cos(halfPitch)),
                z = (float)(-Math.Sin(halfYaw) * Math.Sin(halfPitch)),
                w = (float)(Math.Cos(halfYaw) * Math.Cos(halfPitch)),
            };
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public static class Mathf
    {
        public static float Sqrt(float f) => (float)Math.Sqrt(f);
    }

    public class Material
    {
        public Color color;
    }

    public class ParticleSystemRenderer : Component
    {
        public Material material;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }
}
