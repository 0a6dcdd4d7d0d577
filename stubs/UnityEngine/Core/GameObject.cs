// Stand-in for UnityEngine.GameObject: components, activation, tags, layers, scene membership.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>An object in a scene: a Transform and the components added to it.</summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Scene sceneField;
        /// <summary>A prefab asset (see Engine.MakeAsset): outside every scene, never active in a hierarchy.</summary>
        internal bool isAsset;
        bool _activeSelf = true;
        int _layer;
        string _tag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            bool rect = components != null && Array.IndexOf(components, Engine.RectTransformType) >= 0;
            var t = rect ? (Transform)Activator.CreateInstance(Engine.RectTransformType) : new Transform();
            t.gameObject = this;
            this.components.Add(t);
            transform = t;
            sceneField = Engine.SceneForNewObjects;
            Engine.Register(this);
            if (components == null)
                return;
            foreach (Type c in components)
                if (c != Engine.RectTransformType && c != typeof(Transform))
                    AddComponent(c);
        }

        public Transform transform { get; internal set; }

        public GameObject gameObject => this;

        public int layer
        {
            get => _layer;
            // Any int is stored here, unlike Unity, which accepts only layers 0 to 31.
            set => _layer = value;
        }

        public string tag
        {
            get => _tag;
            // Any string is accepted in this stub, and null becomes "Untagged"; Unity throws when
            // the tag is not defined in the Tag Manager.
            set => _tag = value ?? "Untagged";
        }

        public bool CompareTag(string tag) => _tag == tag;

        public bool isStatic { get; set; }

        public Scene scene => transform.root.gameObject.sceneField;

        public bool activeSelf => _activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed)
                    return false;
                for (Transform t = transform; t != null; t = t.parentInternal)
                    if (!t.gameObject._activeSelf || t.gameObject.isAsset)
                        return false;
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || destroyed)
                return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            bool now = activeInHierarchy;
            if (was != now)
                Engine.HierarchyActiveChanged(this, now);
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>().sharedMesh = Mesh.CreatePrimitiveMesh(type);
            go.AddComponent<MeshRenderer>();
            switch (type)
            {
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    go.AddComponent<CapsuleCollider>();
                    break;
                case PrimitiveType.Plane:
                case PrimitiveType.Quad:
                    go.AddComponent<MeshCollider>().sharedMesh = go.GetComponent<MeshFilter>().sharedMesh;
                    break;
                default:
                    go.AddComponent<BoxCollider>();
                    break;
            }
            return go;
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            string first = name.TrimStart('/');
            string rest = null;
            int slash = first.IndexOf('/');
            if (slash >= 0)
            {
                rest = first.Substring(slash + 1);
                first = first.Substring(0, slash);
            }
            foreach (GameObject go in Engine.LiveObjects())
            {
                if (go.name != first || !go.activeInHierarchy)
                    continue;
                if (rest == null)
                    return go;
                if (go.transform.parentInternal != null)
                    continue;
                Transform t = go.transform.Find(rest);
                if (t != null && t.gameObject.activeInHierarchy)
                    return t.gameObject;
            }
            return null;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (destroyed)
                return null;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == Engine.RectTransformType && !(transform is RectTransform))
                    return Engine.SwapInRectTransform(this);
                return transform;
            }
            if (Attribute.IsDefined(type, typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
                return null;
            foreach (RequireComponent req in (RequireComponent[])Attribute.GetCustomAttributes(type, typeof(RequireComponent), true))
                foreach (Type needed in req.requiredTypes)
                    if (GetComponent(needed) == null)
                        AddComponent(needed);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            Engine.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            CollectOwn(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            CollectOwn(results);
        }

        internal void CollectOwn<T>(List<T> list)
        {
            foreach (Component c in components)
                if (!c.destroyed && c is T t)
                    list.Add(t);
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(transform, list, includeInactive);
            return list.ToArray();
        }

        static void CollectInChildren<T>(Transform t, List<T> list, bool includeInactive)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy)
                return;
            t.gameObject.CollectOwn(list);
            foreach (Transform child in t.children.ToArray())
                CollectInChildren(child, list, includeInactive);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transform; t != null; t = t.parentInternal)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                    continue;
                T found = t.gameObject.GetComponent<T>();
                if (found != null)
                    return found;
            }
            return default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = transform; t != null; t = t.parentInternal)
                if (includeInactive || t.gameObject.activeInHierarchy)
                    t.gameObject.CollectOwn(list);
            return list.ToArray();
        }

        /// <summary>Calls the named message on every behaviour of this object that declares it.</summary>
        internal void SendMessageInternal(string method, object arg)
        {
            foreach (Component c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && mb.enabled)
                    Engine.InvokeMessage(mb, method, arg);
        }

        public void SendMessage(string methodName, object value = null) => SendMessageInternal(methodName, value);
    }
}
