// Stand-in for UnityEngine's core: objects, components, transforms, maths, time, logging, JSON,
// contacts and coroutines, with Engine, this stand-in's own loop that runs the frames Unity would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using N = System.Numerics;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }
        internal bool destroyed;
        internal virtual bool Dead => destroyed;

        static bool Alive(Object o) => !(o is null) && !o.Dead;
        // A destroyed object compares equal to null, as in Unity.
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = Instantiate(original, null);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        // Clones the object with its children and components; references into the original's
        // hierarchy are pointed at the clones.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Clone(original, parent, map);
            foreach (Component c in map.Values.OfType<Component>())
                for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object o && map.TryGetValue(o, out Object clone)) f.SetValue(c, clone);
            return copy;
        }

        static GameObject Clone(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            // The clone keeps the original's name, unlike Unity, which appends "(Clone)".
            var copy = new GameObject(original.name) { tag = original.tag, active = original.active };
            map[original] = copy;
            map[original.transform] = copy.transform;
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localRotation = original.transform.localRotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component c in original.components.Skip(1))
            {
                // MemberwiseClone copies every field, so arrays and lists are shared with the
                // original, unlike Unity, which copies serialized fields into new ones.
                var clone = (Component)c.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in original.transform) Clone(child.gameObject, copy.transform, map);
            return copy;
        }

        // Deferred to the end of the frame.
        public static void Destroy(Object obj) => Engine.toDestroy.Add((GameObject)obj);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        internal override bool Dead => destroyed || gameObject.destroyed;
        public Transform transform => gameObject.transform;
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        public void StopCoroutine(Coroutine routine) => Engine.coroutines.Remove(routine);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public bool CompareTag(string tag) => this.tag == tag;
        public bool activeSelf => active;
        internal bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        public void SetActive(bool value) => active = value;
        /// <summary>
        /// A tag that was never defined gives null here, unlike Unity, which throws for a tag
        /// missing from its tag list.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Engine.objects.FirstOrDefault(o => o.tag == tag && o.activeInHierarchy);
    }

    public sealed class Transform : Component, IEnumerable
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        Transform parentTransform;
        readonly List<Transform> children = new List<Transform>();

        public Transform parent { get => parentTransform; set => SetParent(value); }
        public Transform root => parentTransform is null ? this : parentTransform.root;

        public void SetParent(Transform parent, bool worldPositionStays = true)
        {
            Vector3 p = position;
            Quaternion r = rotation;
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
            if (worldPositionStays) { position = p; rotation = r; }
        }

        Vector3 ToWorld(Vector3 p)
        {
            Vector3 q = localPosition + localRotation * new Vector3(p.V * localScale.V);
            return parentTransform is null ? q : parentTransform.ToWorld(q);
        }

        Vector3 ToLocal(Vector3 p)
        {
            if (!(parentTransform is null)) p = parentTransform.ToLocal(p);
            return new Vector3((Quaternion.Inverse(localRotation) * (p - localPosition)).V / localScale.V);
        }

        public Vector3 position
        {
            get => parentTransform is null ? localPosition : parentTransform.ToWorld(localPosition);
            set => localPosition = parentTransform is null ? value : parentTransform.ToLocal(value);
        }

        public Quaternion rotation
        {
            get => parentTransform is null ? localRotation : parentTransform.rotation * localRotation;
            set => localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value;
        }

        public Vector3 forward => rotation * Vector3.forward;
        /// <summary>
        /// Only a direct child with that exact name is found; Unity's Find also takes a path such
        /// as "Arm/Hand".
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);
        public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation = localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        internal Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z) { }
        internal N.Vector3 V => new N.Vector3(x, y, z);

        public static Vector3 zero => default;
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 forward => new Vector3(0, 0, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.V + b.V);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.V - b.V);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.V * d);
        public static float Distance(Vector3 a, Vector3 b) => N.Vector3.Distance(a.V, b.V);

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            float distance = Distance(current, target);
            return distance <= maxDistanceDelta ? target : current + (target - current) * (maxDistanceDelta / distance);
        }

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        Quaternion(N.Quaternion q) { x = q.X; y = q.Y; z = q.Z; w = q.W; }
        N.Quaternion Q => new N.Quaternion(x, y, z, w);

        public static Quaternion identity => new Quaternion(N.Quaternion.Identity);
        // Unity's order: z, then x, then y, in degrees.
        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion(N.Quaternion.CreateFromYawPitchRoll(y * MathF.PI / 180, x * MathF.PI / 180, z * MathF.PI / 180));
        internal static Quaternion Inverse(Quaternion q) => new Quaternion(N.Quaternion.Inverse(q.Q));
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(a.Q * b.Q);
        public static Vector3 operator *(Quaternion q, Vector3 v) => new Vector3(N.Vector3.Transform(v.V, q.Q));
    }

    public static class Time
    {
        /// <summary>
        /// This value is fixed for every frame here, whereas Unity measures each frame's own
        /// duration.
        /// </summary>
        public static float deltaTime { get; internal set; } = 0.02f;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        // max is left out; min when both are equal.
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions fields = new JsonSerializerOptions { IncludeFields = true };
        /// <summary>
        /// IncludeFields adds fields to the properties System.Text.Json already writes, so public
        /// properties are written and read too, unlike Unity's JsonUtility, which handles fields
        /// only.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint) =>
            JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions(fields) { WriteIndented = prettyPrint });
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, fields);
    }

    public static class Application
    {
        // UNITY_PERSISTENT_DATA_PATH picks the folder, so a run or a test has its own.
        public static string persistentDataPath => Directory.CreateDirectory(
            Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Program")).FullName;
    }

    public class Collision
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class SphereCollider : Component
    {
        public float radius = 0.5f;
    }

    // A device: playing only marks the source as playing.
    public class AudioSource : Behaviour
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class AsyncOperation
    {
        internal Task task;
        public bool isDone => task.IsCompleted;
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal float until;
        internal AsyncOperation waiting;
        internal int frame;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        public int order { get; }
        public DefaultExecutionOrder(int order) => this.order = order;
    }

    /// <summary>The stand-in's loop: Frame() runs one frame of Time.deltaTime as Unity would.</summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<GameObject> toDestroy = new List<GameObject>();
        static readonly HashSet<Behaviour> started = new HashSet<Behaviour>();
        static readonly HashSet<(GameObject, GameObject)> touching = new HashSet<(GameObject, GameObject)>();
        static int frame;
        static float time => frame * Time.deltaTime;

        /// <summary>Empties the scene, for a new one.</summary>
        public static void Reset()
        {
            objects.Clear(); coroutines.Clear(); toDestroy.Clear(); started.Clear(); touching.Clear();
            frame = 0;
        }

        /// <summary>Takes an object out of the scene, to serve as a prefab for Instantiate.</summary>
        public static void MakePrefab(GameObject prefab)
        {
            objects.Remove(prefab);
            foreach (Transform child in prefab.transform) MakePrefab(child.gameObject);
        }

        /// <summary>Whether a coroutine of the behaviour is still running.</summary>
        public static bool Busy(MonoBehaviour behaviour) => coroutines.Exists(c => ReferenceEquals(c.owner, behaviour));

        public static void Frame()
        {
            frame++;
            var live = objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>())
                .OrderBy(b => b.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0).ToList();
            // Only Start, Update and the two collision messages are ever sent; Awake, OnEnable,
            // OnDisable, FixedUpdate, LateUpdate and OnDestroy never run here, unlike Unity.
            foreach (MonoBehaviour b in live)
                if (b.enabled && started.Add(b)) Send(b, "Start");
            foreach (MonoBehaviour b in live)
                if (b.enabled) Send(b, "Update");

            foreach (Coroutine c in coroutines.ToList())
                if (coroutines.Contains(c) && c.frame != frame) Step(c);

            // Any two active objects with a SphereCollider get contact messages, with no Rigidbody
            // needed and no scaling of the radius by localScale, unlike Unity's physics; the
            // bodies also overlap rather than push apart.
            var bodies = objects.Where(o => o.activeInHierarchy && o.GetComponent<SphereCollider>() != null).ToList();
            touching.RemoveWhere(p => !bodies.Contains(p.Item1) || !bodies.Contains(p.Item2));
            for (int i = 0; i < bodies.Count; i++)
                for (int j = i + 1; j < bodies.Count; j++)
                {
                    GameObject a = bodies[i], b = bodies[j];
                    bool touch = Vector3.Distance(a.transform.position, b.transform.position)
                        < a.GetComponent<SphereCollider>().radius + b.GetComponent<SphereCollider>().radius;
                    if (touch && touching.Add((a, b))) Contact("OnCollisionEnter", a, b);
                    else if (!touch && touching.Remove((a, b))) Contact("OnCollisionExit", a, b);
                }

            foreach (GameObject o in toDestroy.ToList()) Kill(o);
            toDestroy.Clear();
        }

        static void Kill(GameObject o)
        {
            foreach (Transform child in o.transform) Kill(child.gameObject);
            o.transform.SetParent(null, false);
            o.destroyed = true;
            objects.Remove(o);
            coroutines.RemoveAll(c => ReferenceEquals(c.owner.gameObject, o));
        }

        static void Contact(string message, GameObject a, GameObject b)
        {
            foreach (MonoBehaviour m in a.components.OfType<MonoBehaviour>().ToList()) Send(m, message, new Collision { gameObject = b });
            foreach (MonoBehaviour m in b.components.OfType<MonoBehaviour>().ToList()) Send(m, message, new Collision { gameObject = a });
        }

        // Messages are found by name, private or public.
        static void Send(MonoBehaviour b, string message, params object[] args)
        {
            MethodInfo m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            // A message reaches a method only when the parameter count matches, so an
            // OnCollisionEnter with no parameter is never called, unlike Unity, which accepts that
            // form.
            if (m != null && m.GetParameters().Length == args.Length)
                m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        // Runs the coroutine to its next yield: null waits a frame, WaitForSeconds game time, a
        // nested IEnumerator runs to its end first, an AsyncOperation waits (sleeping) until done.
        static void Step(Coroutine c)
        {
            c.frame = frame;
            if (time < c.until - 1e-4f) return;
            if (c.waiting != null && !c.waiting.task.Wait(20)) return;
            c.waiting = null;
            while (c.stack.Count > 0)
            {
                IEnumerator top = c.stack.Peek();
                if (!top.MoveNext()) { c.stack.Pop(); continue; }
                switch (top.Current)
                {
                    case IEnumerator nested: c.stack.Push(nested); continue;
                    case WaitForSeconds w: c.until = time + w.seconds; return;
                    case AsyncOperation op: c.waiting = op; return;
                    // Any other yielded value, a Coroutine among them, waits one frame only,
                    // unlike Unity, which waits for that coroutine to finish.
                    default: return;
                }
            }
            coroutines.Remove(c);
        }
    }
}
