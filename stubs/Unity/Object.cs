// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour, Transform, RectTransform). Not the engine: a plain object graph that
// calls the engine's messages (Awake, OnEnable, OnDisable, OnDestroy) by reflection, as it does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        // A destroyed object compares equal to null, like the engine's.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Destroys at once, calling OnDisable and OnDestroy before it returns. The engine defers
        /// destruction to the end of the frame, so there the object still compares unequal to null
        /// until then.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component component) component.DestroyComponent();
            else obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // One scene only here: nothing is unloaded, so there is nothing to keep.
        }

        /// <summary>
        /// Only components are searched, so FindObjectsOfType&lt;GameObject&gt;() gives an empty
        /// array here, unlike the engine.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Component.Live.Where(c => c.gameObject.activeInHierarchy).OfType<T>().ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;

        public Transform transform { get; }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            Attach(transform);
            foreach (Type type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
            }
        }

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy => _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            if (activeInHierarchy) component.Activate();
            return component;
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            _components.Add(component);
            Component.Live.Add(component);
        }

        public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() => _components.OfType<T>().ToArray();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (activeInHierarchy != was) Propagate(activeInHierarchy);
        }

        private void Propagate(bool active)
        {
            foreach (Component component in _components.ToArray())
            {
                if (active) component.Activate();
                else if (component is Behaviour b && b.enabled) component.Send("OnDisable");
            }
            foreach (Transform child in transform.children.ToArray())
            {
                if (child.gameObject._activeSelf) child.gameObject.Propagate(active);
            }
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyTree();
            foreach (Component component in _components.ToArray()) component.DestroyComponent();
            if (transform.parent != null) transform.parent.children.Remove(transform);
            destroyed = true;
        }

        internal void Remove(Component component) => _components.Remove(component);
    }

    public class Component : Object
    {
        internal static readonly List<Component> Live = new List<Component>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        private bool _awoken;

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        internal void Activate()
        {
            if (!_awoken)
            {
                _awoken = true;
                Send("Awake");
            }
            if (this is Behaviour b && b.enabled) Send("OnEnable");
        }

        internal void DestroyComponent()
        {
            if (destroyed) return;
            if (gameObject.activeInHierarchy && this is Behaviour b && b.enabled) Send("OnDisable");
            if (_awoken) Send("OnDestroy");
            Live.Remove(this);
            gameObject.Remove(this);
            destroyed = true;
        }

        /// <summary>Calls the engine message of that name, whatever its access, as the engine does.</summary>
        internal void Send(string message)
        {
            Type type = GetType();
            MethodInfo method;
            lock (Messages)
            {
                if (!Messages.TryGetValue((type, message), out method))
                {
                    for (Type t = type; t != null && method == null; t = t.BaseType)
                    {
                        method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    }
                    Messages[(type, message)] = method;
                }
            }
            if (method == null) return;
            try
            {
                method.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                // The engine logs a throwing message and goes on with the others.
                Console.WriteLine("[Unity] " + type.Name + "." + message + " : " + e.InnerException);
            }
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy) Send(value ? "OnEnable" : "OnDisable");
            }
        }

        internal bool Runs => enabled && !destroyed && gameObject.activeInHierarchy;
    }

    public sealed class Coroutine
    {
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the coroutine to its end at once: every yielded request is already complete.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext()) stack.Pop();
                else if (top.Current is IEnumerator nested) stack.Push(nested);
            }
            return new Coroutine();
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();

        /// <summary>
        /// Position and rotations are plain stored values here: moving or turning a parent does not
        /// move its children, and localRotation is not tied to rotation, unlike the engine.
        /// </summary>
        public Vector3 position { get; set; }

        public Quaternion rotation { get; set; } = Quaternion.identity;

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent { get; private set; }

        /// <summary>
        /// worldPositionStays is ignored; nothing is recomputed on reparenting.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (parent != null) parent.children.Remove(this);
            parent = p;
            if (p != null) p.children.Add(this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public void SetSiblingIndex(int index)
        {
            if (parent == null) return;
            parent.children.Remove(this);
            parent.children.Insert(Math.Max(0, Math.Min(index, parent.children.Count)), this);
        }

        /// <summary>The children, in sibling order.</summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        /// <summary>Child by name, or by a path of names parted by '/'.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                current = current.children.FirstOrDefault(c => c.gameObject.name == part);
                if (current == null) return null;
            }
            return current;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        /// <summary>The rectangle in its own space, around the pivot, laid out in the parent's rect.</summary>
        public Rect rect
        {
            get
            {
                Rect screen = ScreenRect();
                return new Rect(-pivot.x * screen.width, -pivot.y * screen.height, screen.width, screen.height);
            }
        }

        /// <summary>Where the rectangle lies on the screen; a root's parent rect is the screen.</summary>
        internal Rect ScreenRect()
        {
            Rect parentRect = parent is RectTransform p ? p.ScreenRect() : new Rect(0f, 0f, Screen.width, Screen.height);
            Vector2 min = parentRect.min + Vector2.Scale(parentRect.size, anchorMin) + offsetMin;
            Vector2 max = parentRect.min + Vector2.Scale(parentRect.size, anchorMax) + offsetMax;
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Only anchors and offsets count here; the rotation and scale of the transforms, which the
        /// engine takes into account, are ignored.
        /// </summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return rect.ScreenRect().Contains(screenPoint);
        }
    }
}
