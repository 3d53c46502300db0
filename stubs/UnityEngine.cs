// Stands in for the Unity engine (namespace UnityEngine): a plain scene, frame loop and box physics so
// that the game's scripts run outside Unity. Only the members that src/, example/ and tests call; no
// rendering, rotation maths or editor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>Takes effect at the end of the frame, or of the frame in which t seconds have passed.</summary>
        public static void Destroy(GameObject obj, float t = 0) => Loop.destroys.Add((obj, Time.time + t));

        /// <summary>
        /// Copies original's whole object with its children and components, points each reference that
        /// led inside the original at its copy, and returns the copy of original.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            var copies = new Dictionary<Object, Object>();
            GameObject copy = Copy(original as GameObject ?? (original as Component).gameObject, copies);
            foreach (Object c in copies.Values)
                for (Type t = c.GetType(); t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(c) is Object v && copies.TryGetValue(v, out Object n)) f.SetValue(c, n);
            copy.transform.SetParent(parent);
            return (T)copies[original];
        }

        static GameObject Copy(GameObject original, Dictionary<Object, Object> copies)
        {
            var g = new GameObject(original.name) { tag = original.tag, activeSelf = original.activeSelf };
            copies[original] = g;
            foreach (Component c in original.components)
            {
                var k = (Component)c.MemberwiseClone();
                if (k is Transform t) { t.children = new List<Transform>(); t.parent = null; g.components[0] = g.transform = t; }
                else g.components.Add(k);
                copies[c] = k;
            }
            foreach (Transform child in original.transform.children) Copy(child.gameObject, copies).transform.SetParent(g.transform);
            return g;
        }
    }

    public class GameObject : Object
    {
        internal static List<GameObject> all = new List<GameObject>();
        internal List<Component> components = new List<Component>();
        public string tag = "Untagged";
        public Transform transform { get; internal set; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<RectTransform>();
            all.Add(this);
        }

        public void SetActive(bool value) => activeSelf = value;

        /// <summary>As Unity's serializer does, a null List field that is public or [SerializeField] gets an empty list.</summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            foreach (FieldInfo f in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) && f.GetValue(c) == null
                    && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    f.SetValue(c, Activator.CreateInstance(f.FieldType));
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag => gameObject.tag;
        public bool CompareTag(string tag) => gameObject.tag == tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        /// <summary>Runs the routine to its first yield now; the frame loop goes on with it.</summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) Loop.routines[routine] = Loop.Wake(routine);
        }
    }

    public class WaitForSeconds
    {
        public float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>No rotation: position is the parent's position plus localPosition, and forward is set by hand.</summary>
    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition, localEulerAngles;
        public Vector3 forward = new Vector3(0, 0, 1);
        public Transform parent { get; internal set; }
        public Vector3 position
        {
            get => (parent == null ? default : parent.position) + localPosition;
            set => localPosition = value - (parent == null ? default : parent.position);
        }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// A root object gives 0 here, while in Unity it gives its place among the scene's root
        /// objects.
        /// </summary>
        public int GetSiblingIndex() => parent == null ? 0 : parent.children.IndexOf(this);

        /// <summary>
        /// This keeps localPosition, so the world position follows the new parent. Unity's
        /// SetParent(Transform) keeps the world position instead.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class RectTransform : Transform { }

    /// <summary>The part of Unity's player loop that the host drives: an empty scene, then frames.</summary>
    public static class Loop
    {
        internal static List<(GameObject obj, float time)> destroys = new List<(GameObject, float)>();
        internal static Dictionary<IEnumerator, float> routines = new Dictionary<IEnumerator, float>();
        static HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

        public static void NewScene()
        {
            GameObject.all.Clear();
            destroys.Clear();
            routines.Clear();
            started.Clear();
            Time.time = 0;
        }

        /// <summary>
        /// One frame: Start for new components, then Update for those of active objects, then the
        /// coroutines that are due, then the destroys.
        /// </summary>
        public static void Frame(float deltaTime, params KeyCode[] keys)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Input.keysDown = keys;
            List<IEnumerator> running = routines.Keys.ToList();
            List<MonoBehaviour> behaviours = GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
            // Only Start and Update are ever called. Unity would also call Awake, OnEnable and its
            // other event methods.
            foreach (MonoBehaviour b in behaviours) if (started.Add(b)) Call(b, "Start");
            foreach (MonoBehaviour b in behaviours) if (b.gameObject.activeInHierarchy) Call(b, "Update");
            foreach (IEnumerator r in running)
                if (Time.time >= routines[r])
                {
                    if (r.MoveNext()) routines[r] = Wake(r);
                    else routines.Remove(r);
                }
            foreach (var d in destroys.Where(d => d.time <= Time.time).ToList())
            {
                destroys.Remove(d);
                // A destroyed object is only detached and dropped from the frame and physics
                // lists, along with its descendants. Unity's overloaded == makes destroyed objects
                // equal null, but here references stay non-null and usable.
                d.obj.transform.SetParent(null);
                Remove(d.obj);
            }
        }

        internal static float Wake(IEnumerator routine) => Time.time + (routine.Current is WaitForSeconds w ? w.seconds : 0);

        static void Call(MonoBehaviour b, string method) =>
            b.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);

        static void Remove(GameObject g)
        {
            GameObject.all.Remove(g);
            foreach (Transform child in g.transform.children) Remove(child.gameObject);
        }
    }

    public static class Time
    {
        public static float deltaTime, time;
    }

    public enum KeyCode { E, F, I, T }

    public static class Input
    {
        internal static KeyCode[] keysDown = { };
        public static bool GetKeyDown(KeyCode key) => Array.IndexOf(keysDown, key) >= 0;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public float this[int i] => i == 0 ? x : i == 1 ? y : z;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * t;
        public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color red => new Color(1, 0, 0, 1);
        public static Color green => new Color(0, 1, 0, 1);
        public static Color blue => new Color(0, 0, 1, 1);
        public static Color white => new Color(1, 1, 1, 1);
        public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
    }

    public class Collider : Component { }

    /// <summary>Axis-aligned: center and size around the object's position.</summary>
    public class BoxCollider : Collider
    {
        public Vector3 center, size = new Vector3(1, 1, 1);
        internal Vector3 min => transform.position + center - size * 0.5f;
        internal Vector3 max => transform.position + center + size * 0.5f;
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public static class Physics
    {
        static IEnumerable<BoxCollider> Colliders => GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<BoxCollider>());

        /// <summary>The nearest collider hit within maxDistance; one that the ray starts inside is not hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            direction = direction * (1 / MathF.Sqrt(direction.x * direction.x + direction.y * direction.y + direction.z * direction.z));
            foreach (BoxCollider box in Colliders)
            {
                Vector3 min = box.min, max = box.max;
                float near = 0, far = maxDistance;
                bool inside = true;
                for (int i = 0; i < 3; i++)
                {
                    inside &= origin[i] >= min[i] && origin[i] <= max[i];
                    if (direction[i] == 0) { if (origin[i] < min[i] || origin[i] > max[i]) far = -1; continue; }
                    float t1 = (min[i] - origin[i]) / direction[i], t2 = (max[i] - origin[i]) / direction[i];
                    near = MathF.Max(near, MathF.Min(t1, t2));
                    far = MathF.Min(far, MathF.Max(t1, t2));
                }
                if (!inside && near <= far && (hit.collider == null || near < hit.distance)) hit = new RaycastHit { collider = box, distance = near };
            }
            return hit.collider != null;
        }

        public static Collider[] OverlapSphere(Vector3 center, float radius) => Colliders.Where(box =>
        {
            Vector3 min = box.min, max = box.max;
            float distance = 0;
            for (int i = 0; i < 3; i++) distance += MathF.Pow(Math.Clamp(center[i], min[i], max[i]) - center[i], 2);
            return distance <= radius * radius;
        }).ToArray<Collider>();
    }

    public class Camera : Component
    {
        public static Camera main => GameObject.all.Where(g => g.activeInHierarchy && g.tag == "MainCamera").Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);

        /// <summary>A plain fixed projection: 100 pixels a unit from the camera, centred on an 800x600 screen.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 d = position - transform.position;
            return new Vector3(400 + 100 * d.x, 300 + 100 * d.y, d.z);
        }
    }

    public class Animator : Component
    {
        Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void SetBool(string name, bool value) => bools[name] = value;
        /// <summary>
        /// An unknown parameter reads false here without any message. Unity also returns false, but
        /// it logs a warning.
        /// </summary>
        public bool GetBool(string name) => bools.TryGetValue(name, out bool value) && value;
    }

    public class MeshRenderer : Component
    {
        public Material sharedMaterial;

        /// <summary>This renderer's own copy of sharedMaterial, made on first use and then put in its place.</summary>
        public Material material => sharedMaterial.owner == this ? sharedMaterial : sharedMaterial = new Material(sharedMaterial) { owner = this };
    }

    public class Material : Object
    {
        Dictionary<string, object> properties = new Dictionary<string, object>();
        internal MeshRenderer owner;
        public Material() { }
        public Material(Material source) => properties = new Dictionary<string, object>(source.properties);
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetTexture(string name, Texture2D value) => properties[name] = value;
        public Color GetColor(string name) => (Color)properties[name];
        public float GetFloat(string name) => (float)properties[name];
    }

    public class Texture2D : Object { }

    public class Sprite : Object
    {
        public Texture2D texture;
    }

    /// <summary>Editor drawing: nothing is drawn here.</summary>
    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class SerializeField : Attribute { }
}
