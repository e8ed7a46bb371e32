// Stand-in for the Unity engine, which cannot run here: only the members that the game's scripts
// call, under Unity's names; the renderer, material and UI hold values and draw nothing.
// EngineHost is not Unity's: it is the host's side, called by the example and the tests only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the Unity types that the game scripts touch and runs them from EngineHost. A
    /// GameObject registers itself when created, and AddComponent wakes behaviours at once. Each
    /// RunFrame runs the queued actions, then Start and Update for active behaviours, then resumes
    /// coroutines whose wait on another coroutine, an AsyncOperation or a WaitForSeconds has ended.
    /// </summary>
    public class Object
    {
        public string name;

        /// <summary>
        /// Unlike Unity, which skips inactive objects, this stub returns the first matching
        /// component on any GameObject, active or not, in creation order.
        /// </summary>
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject gameObject in EngineHost.gameObjects)
            {
                T found = gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> m_Components = new List<Component>();
        private bool m_Active = true;

        public GameObject(string name)
        {
            this.name = name;
            EngineHost.gameObjects.Add(this);
            AddComponent<Transform>();
        }

        public bool activeSelf { get { return m_Active; } }

        /// <summary>
        /// Unlike Unity, which stops an object's coroutines when it is deactivated, this stub only
        /// sets the flag: its coroutines keep running, and only Start and Update are skipped.
        /// </summary>
        public void SetActive(bool value)
        {
            m_Active = value;
        }

        /// <summary>
        /// Awake runs here even when the GameObject is inactive, whereas Unity waits until the
        /// object is activated.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            T component = (T)Activator.CreateInstance(typeof(T), true);
            component.m_GameObject = this;
            m_Components.Add(component);
            MonoBehaviour behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                EngineHost.behaviours.Add(behaviour);
                EngineHost.Call(behaviour, "Awake");
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in m_Components)
            {
                if (component is T)
                {
                    return (T)(object)component;
                }
            }
            return default(T);
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject { get { return m_GameObject; } }
        public Transform transform { get { return m_GameObject.GetComponent<Transform>(); } }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public class MonoBehaviour : Component
    {
        internal bool m_Started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine();
            coroutine.owner = this;
            coroutine.routine = routine;
            EngineHost.coroutines.Add(coroutine);
            EngineHost.Step(coroutine);
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine coroutine in EngineHost.coroutines)
            {
                coroutine.done = coroutine.done || coroutine.owner == this;
            }
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal object waitFor;
        internal int frame;
        internal float until;
        internal bool done;
    }

    public sealed class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class AsyncOperation
    {
        internal bool m_IsDone;
        internal float m_Progress;

        public bool isDone { get { return m_IsDone; } }
        public float progress { get { return m_Progress; } }
    }

    public static class Time
    {
        internal static float m_DeltaTime;
        internal static float m_Time;

        public static float deltaTime { get { return m_DeltaTime; } }
        public static float time { get { return m_Time; } }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }
    }

    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        Android = 11
    }

    public static class Application
    {
        internal static string m_StreamingAssetsPath = "StreamingAssets";
        internal static string m_PersistentDataPath = "PersistentData";

        public static string streamingAssetsPath { get { return m_StreamingAssetsPath; } }
        public static string persistentDataPath { get { return m_PersistentDataPath; } }
        // The game runs here as its Android build.
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
    }

    /// <summary>
    /// Host-side, not part of Unity: the frame loop and the folders.
    /// </summary>
    public static class EngineHost
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Action> nextFrame = new List<Action>();
        internal static string onDemandResourcesPath = "OnDemandResources";
        private static int frame;

        public static void SetStreamingAssetsPath(string path)
        {
            Application.m_StreamingAssetsPath = path;
        }

        public static void SetPersistentDataPath(string path)
        {
            Application.m_PersistentDataPath = path;
        }

        public static void SetOnDemandResourcesPath(string path)
        {
            onDemandResourcesPath = path;
        }

        /// <summary>
        /// What waited for this frame, Start and Update, then the coroutines whose wait is over.
        /// </summary>
        public static void RunFrame(float deltaTime)
        {
            List<Action> waiting = nextFrame;
            nextFrame = new List<Action>();
            frame++;
            Time.m_DeltaTime = deltaTime;
            Time.m_Time += deltaTime;
            foreach (Action action in waiting)
            {
                action();
            }

            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.gameObject.activeSelf)
                {
                    if (!behaviour.m_Started)
                    {
                        behaviour.m_Started = true;
                        Call(behaviour, "Start");
                    }
                    Call(behaviour, "Update");
                }
            }

            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                Coroutine other = coroutine.waitFor as Coroutine;
                AsyncOperation operation = coroutine.waitFor as AsyncOperation;
                bool waitIsOver = other != null ? other.done : (operation != null ? operation.isDone : frame > coroutine.frame && Time.time >= coroutine.until);
                if (!coroutine.done && waitIsOver)
                {
                    Step(coroutine);
                }
            }
            coroutines.RemoveAll(delegate (Coroutine coroutine) { return coroutine.done; });
        }

        internal static void Step(Coroutine coroutine)
        {
            bool more = false;
            try
            {
                more = coroutine.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            coroutine.done = coroutine.done || !more;
            coroutine.waitFor = more ? coroutine.routine.Current : null;
            coroutine.frame = frame;
            WaitForSeconds wait = coroutine.waitFor as WaitForSeconds;
            coroutine.until = wait != null ? Time.time + wait.seconds : 0;
        }

        // Awake, Start and Update are found by name, as Unity finds them.
        internal static void Call(MonoBehaviour behaviour, string method)
        {
            MethodInfo info = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
            try
            {
                if (info != null)
                {
                    info.Invoke(behaviour, null);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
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

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static Vector3 operator *(Vector3 a, float d)
        {
            return new Vector3(a.x * d, a.y * d, a.z * d);
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            Vector3 d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            return a + (b - a) * Mathf.Clamp01(t);
        }
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }
    }

    public static class Mathf
    {
        public static float Clamp01(float value)
        {
            return value < 0 ? 0 : (value > 1 ? 1 : value);
        }

        public static int Min(int a, int b)
        {
            return a < b ? a : b;
        }

        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (Math.Abs(target - current) <= maxDelta)
            {
                return target;
            }
            return current + Math.Sign(target - current) * maxDelta;
        }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        /// <summary>
        /// NextDouble never gives 1, while Unity's Random.value can return 1.0.
        /// </summary>
        public static float value { get { return (float)random.NextDouble(); } }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();

        internal Material()
        {
        }

        public Vector4 GetVector(string name)
        {
            Vector4 value;
            m_Vectors.TryGetValue(name, out value);
            return value;
        }

        public void SetVector(string name, Vector4 value)
        {
            m_Vectors[name] = value;
        }
    }

    public class Renderer : Component
    {
        private readonly Material m_Material = new Material();

        public Material material { get { return m_Material; } }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public float fillAmount = 1;
    }

    public class Text : MonoBehaviour
    {
        public string text = "";
    }
}
