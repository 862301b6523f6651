// Stand-in for the engine's object model (UnityEngine): Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject, Transform and the script attributes. Messages are found by name
// and sent by the frame runner in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        readonly int id = ++nextId;
        internal bool destroyed;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        public int GetInstanceID() => id;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => id;
        /// <summary>
        /// Gives the short type name, as in "Cube (Transform)", where Unity gives the
        /// namespace-qualified one, as in "Cube (UnityEngine.Transform)".
        /// </summary>
        public override string ToString() => IsNull(this) ? "null" : $"{name} ({GetType().Name})";

        public static void Destroy(Object obj, float t = 0f)
        {
            if (!IsNull(obj)) Engine.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Marks the root of a child's hierarchy as kept, where Unity keeps only root objects
            // and ignores a call on a child, logging a warning.
            if (go != null) go.transform.root.gameObject.kept = true;
        }

        public static T Instantiate<T>(T original) where T : Object => Engine.Clone(original, null, false, default, default);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Engine.Clone(original, parent, false, default, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Engine.Clone(original, null, true, position, rotation);

        public static T FindAnyObjectByType<T>() where T : Object
        {
            foreach (GameObject go in Engine.objects.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                T c = go.GetComponent<T>();
                if (c != null) return c;
            }
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool kept;

        public Transform transform { get; private set; }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            Engine.objects.Add(this);
        }

        void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
        }

        public GameObject gameObject => this;
        public bool activeSelf => activeSelfValue;

        public bool activeInHierarchy =>
            !destroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            bool was = activeInHierarchy;
            activeSelfValue = value;
            if (was != activeInHierarchy) Engine.ActivationChanged(this, !was);
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type t in req.types)
                    if (GetComponent(t) == null) AddComponent(t);
            Component c = AddComponentRaw(type);
            Engine.ComponentAdded(c);
            return c;
        }

        internal Component AddComponentRaw(Type type)
        {
            if (typeof(RectTransform).IsAssignableFrom(type) || typeof(UI.Graphic).IsAssignableFrom(type)) MakeRectTransform();
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            return c;
        }

        // A UI object's Transform becomes a RectTransform, keeping its place in the hierarchy.
        internal void MakeRectTransform()
        {
            Transform old = transform;
            if (old is RectTransform) return;
            var rt = new RectTransform { gameObject = this };
            rt.localPositionValue = old.localPositionValue;
            rt.localRotation = old.localRotation;
            rt.localScale = old.localScale;
            rt.parentValue = old.parentValue;
            if (old.parentValue != null) old.parentValue.children[old.parentValue.children.IndexOf(old)] = rt;
            foreach (Transform child in old.children) { rt.children.Add(child); child.parentValue = rt; }
            old.children.Clear();
            components[components.IndexOf(old)] = rt;
            old.destroyed = true;
            transform = rt;
            rt.localPosition = old.localPositionValue;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public T GetComponent<T>() => components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            result.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children) Collect(child.gameObject, includeInactive, result);
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public bool CompareTag(string t) => gameObject.CompareTag(t);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledValue = true;
        [NonSerialized] internal bool awoken, started;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (awoken && gameObject.activeInHierarchy) Engine.Send(this, value ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopAllCoroutines() => Engine.StopCoroutines(this);
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Sends no Awake or OnEnable to the new instance, unlike Unity, which calls both when
        /// CreateInstance makes it.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject, new() => new T { name = typeof(T).Name };
    }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 localPositionValue;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        [NonSerialized] internal Transform parentValue;
        [NonSerialized] internal List<Transform> children = new List<Transform>();

        public virtual Vector3 localPosition { get => localPositionValue; set => localPositionValue = value; }

        public Transform parent { get => parentValue; set => SetParent(value); }
        public Transform root => parentValue == null ? this : parentValue.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return parentValue == null ? local : parentValue.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 position
        {
            get => parentValue == null ? localPosition : parentValue.localToWorldMatrix.MultiplyPoint3x4(localPosition);
            set => localPosition = parentValue == null ? value : parentValue.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get => parentValue == null ? localRotation : parentValue.rotation * localRotation;
            set => localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value;
        }

        public Vector3 lossyScale => parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == parentValue) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            parentValue?.children.Remove(this);
            parentValue = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = newParent == null ? Vector3.one : newParent.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (wasActive != gameObject.activeInHierarchy) Engine.ActivationChanged(gameObject, !wasActive);
        }

        static float Div(float a, float b) => b == 0f ? a : a / b;

        /// <summary>
        /// A root transform gives 0 here, and SetSiblingIndex leaves it where it is, where Unity
        /// orders root objects within their scene.
        /// </summary>
        public int GetSiblingIndex() => parentValue == null ? 0 : parentValue.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parentValue == null) return;
            parentValue.children.Remove(this);
            parentValue.children.Insert(Mathf.Clamp(index, 0, parentValue.children.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Method)] public class ContextMenu : Attribute { public ContextMenu(string itemName) { } }
    [AttributeUsage(AttributeTargets.Class)] public class ExecuteAlways : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        internal readonly Type[] types;
        public RequireComponent(Type type) { types = new[] { type }; }
        public RequireComponent(Type type, Type type2) { types = new[] { type, type2 }; }
    }
}
