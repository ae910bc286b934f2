// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour, Transform, Renderer): objects, components, messages, copies and
// destruction, run by the frame loop in Player.cs.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool a_null = a is null || a.destroyed, b_null = b is null || b.destroyed;
            return a_null || b_null ? a_null && b_null : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Player.objects.ToList().SelectMany(o => o.components).OfType<T>().ToArray();

        public static void DontDestroyOnLoad(Object target) => Player.kept.Add(GameObjectOf(target));

        public static void Destroy(Object obj, float t) => Player.timed_destroys.Add((Time.time + t, obj));

        /// <summary>
        /// Takes effect at once, so the object reads as null from the next line; Unity waits until
        /// the end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            obj.destroyed = true;
            if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                return;
            }
            var go = (GameObject)obj;
            foreach (var child in go.transform.children.ToList()) Destroy(child.gameObject);
            foreach (var part in go.components) part.destroyed = true;
            go.transform.parent = null;
            Player.objects.Remove(go);
            Player.kept.Remove(go);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var copy = Instantiate(original);
            // The rotation argument is ignored and the copy keeps the original's eulerAngles,
            // while Unity gives the copy that rotation.
            GameObjectOf(copy).transform.position = position;
            return copy;
        }

        // Copies the object with its children; fields that point into the original point into the copy.
        public static Object Instantiate(Object original)
        {
            var source = GameObjectOf(original);
            var map = new Dictionary<Object, Object>();
            var root = Copy(source, map);
            root.name = source.name + "(Clone)";
            foreach (var part in map.Values.OfType<Component>())
                for (var t = part.GetType(); t != typeof(Object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (f.GetValue(part) is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(part, mapped);
            foreach (var script in map.Values.OfType<MonoBehaviour>()) Player.Call(script, "Awake");
            return map[original];
        }

        static GameObject Copy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.position = source.transform.position;
            copy.transform.eulerAngles = source.transform.eulerAngles;
            foreach (var part in source.components.Where(c => c is not Transform))
            {
                // A shallow copy: list and array fields stay shared with the original, where Unity
                // gives the copy its own. Private unserialized fields also keep their values here,
                // where Unity resets them.
                var clone = (Component)part.MemberwiseClone();
                clone.gameObject = copy;
                if (clone is MonoBehaviour script) script.started = false;
                copy.components.Add(clone);
                map[part] = clone;
            }
            foreach (var child in source.transform.children)
                Copy(child.gameObject, map).transform.parent = copy.transform;
            return copy;
        }

        static GameObject GameObjectOf(Object o) => o as GameObject ?? ((Component)o).gameObject;
    }

    public class GameObject : Object
    {
        public string name;
        public Transform transform;
        internal List<Component> components = new List<Component>();

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Player.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var part = new T { gameObject = this };
            components.Add(part);
            if (part is MonoBehaviour script) Player.Call(script, "Awake");
            return part;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// A method that no script has is skipped silently, where Unity logs a no-receiver error by
        /// default.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var script in components.OfType<MonoBehaviour>().ToList())
                Player.Call(script, methodName, value == null ? null : new[] { value });
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public Renderer renderer => gameObject.GetComponent<Renderer>();
        public void SendMessage(string methodName) => gameObject.SendMessage(methodName);
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public static void print(object message) => Debug.Log(message);

        // Runs to the first yield now; Player resumes it on later frames.
        public void StartCoroutine(IEnumerator routine)
        {
            var running = new Player.Coroutine { owner = this, routine = routine };
            if (Player.Step(running)) Player.coroutines.Add(running);
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        Transform parent_transform;
        Vector3 local_position;
        public Vector3 eulerAngles;

        /// <summary>
        /// Children follow only the parent's position; rotation and scale are not applied as they
        /// are in Unity.
        /// </summary>
        public Vector3 position
        {
            get => parent_transform == null ? local_position : parent_transform.position + local_position;
            set => local_position = parent_transform == null ? value : value - parent_transform.position;
        }

        public Transform parent
        {
            get => parent_transform;
            set
            {
                var world = position;
                parent_transform?.children.Remove(this);
                parent_transform = value;
                value?.children.Add(this);
                position = world;
            }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }
}
