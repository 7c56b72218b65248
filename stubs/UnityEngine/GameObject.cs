// Stand-in for Unity's UnityEngine.GameObject: components (the first is its Transform, a RectTransform
// for UI objects), active state, tag, scene, and the GetComponent family.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        internal List<Component> _components = new List<Component>();
        internal Transform _transform;
        internal bool _active = true, _asset, _dontDestroy, _dying;
        string _tag = "Untagged";

        public GameObject(string name, params Type[] components) : this(name, false, components) { }

        internal GameObject(string name, bool asset, Type[] components)
        {
            this.name = name;
            _asset = asset;
            bool rect = Array.Exists(components ?? new Type[0], NeedsRect);
            _transform = rect ? new RectTransform() : new Transform();
            _transform._gameObject = this;
            _components.Add(_transform);
            if (components != null) foreach (var t in components) AddComponent(t);
        }

        // UI pieces live on a RectTransform, as Unity's RequireComponent(RectTransform) makes them.
        static bool NeedsRect(Type t)
        {
            string ns = t.Namespace ?? "";
            return t == typeof(RectTransform) || t == typeof(Canvas) || t == typeof(CanvasGroup)
                || ns == "TMPro" || ns == "UnityEngine.UI";
        }

        public Transform transform { get { return _transform; } }
        public bool activeSelf { get { return _active; } }
        public bool activeInHierarchy
        {
            get { var p = _transform._parent; return _active && (p == null || p._gameObject.activeInHierarchy); }
        }

        // A prefab (an asset, or anything parented under one) is out of the scene.
        internal bool InScene { get { return !_transform.root._gameObject._asset; } }
        public Scene scene
        {
            get
            {
                if (!InScene) return default(Scene);
                return new Scene(_transform.root._gameObject._dontDestroy ? "DontDestroyOnLoad" : EngineHost.SceneName);
            }
        }

        public string tag
        {
            get { return _tag; }
            set { EngineHost.CheckTag(value); _tag = value; }
        }
        /// <summary>
        /// Any string is compared as it is, even one that is not defined; Unity reports a tag that
        /// is not defined as an error.
        /// </summary>
        public bool CompareTag(string tag) { return _tag == tag; }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            EngineHost.CheckTag(tag);
            return Array.Find(FindObjectsOfType<GameObject>(), g => g._tag == tag);
        }

        public void SetActive(bool value)
        {
            if (_active == value) return;
            _active = value;
            EngineHost.RefreshTree(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform)) SwapToRect();
                return type.IsInstanceOfType(_transform) ? _transform : null;
            }
            // The RectTransform requirement is the only one applied here; Unity's AddComponent
            // also adds every component that the type's RequireComponent attributes name.
            if (NeedsRect(type)) SwapToRect();
            var c = (Component)Activator.CreateInstance(type, true);
            c._gameObject = this;
            _components.Add(c);
            (c as Behaviour)?.Refresh();
            return c;
        }

        // Unity replaces a plain Transform with a RectTransform in place, keeping hierarchy and local values.
        void SwapToRect()
        {
            var old = _transform;
            if (old is RectTransform) return;
            var rt = new RectTransform();
            rt._gameObject = this;
            rt._parent = old._parent;
            if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
            rt._children = old._children;
            foreach (var child in rt._children) child._parent = rt;
            rt._localRotation = old._localRotation;
            rt._localScale = old._localScale;
            _transform = rt;
            _components[0] = rt;
            rt.localPosition = old._localPosition;
            old._destroyed = true;
        }

        public T GetComponent<T>()
        {
            foreach (var c in _components) if (c is T t) return t;
            return default(T);
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in _components) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        // Depth first, this object first; inactive objects are skipped unless asked for.
        internal void Collect<T>(List<T> into, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in _components)
                if (c is T t) { into.Add(t); if (firstOnly) return; }
            foreach (var child in _transform._children)
            {
                child._gameObject.Collect(into, includeInactive, firstOnly);
                if (firstOnly && into.Count > 0) return;
            }
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<T>(1);
            Collect(list, includeInactive, true);
            return list.Count > 0 ? list[0] : default(T);
        }
        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(list, includeInactive, false);
            return list.ToArray();
        }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            Collect(results, includeInactive, false);
        }

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = _transform; t != null; t = t._parent)
            {
                if (!includeInactive && !t._gameObject.activeInHierarchy) continue;
                foreach (var c in t._gameObject._components) if (c is T found) return found;
            }
            return default(T);
        }
    }
}
