// Stand-in for Unity's UnityEngine.Object: name, instance id, hide flags, Unity's fake null (a destroyed
// object == null), Destroy (end of frame), DontDestroyOnLoad, Find*OfType, Instantiate.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Object
    {
        static int _nextId;
        internal static readonly List<Object> All = new List<Object>();  // live objects, in creation order

        int _id;
        string _name = "";
        internal bool _destroyed;

        public Object() { _id = ++_nextId; All.Add(this); }

        public virtual string name { get { return _name; } set { _name = value ?? ""; } }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() { return _id; }

        // A copy with its own id, registered as live (Instantiate's raw step).
        internal Object CloneRaw()
        {
            var o = (Object)MemberwiseClone();
            o._id = ++_nextId;
            o._destroyed = false;
            All.Add(o);
            return o;
        }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && _destroyed; }
        public override int GetHashCode() { return _id; }

        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is Transform) { EngineHost.LogError("Destroying the transform component is not allowed."); return; }
            if (!EngineHost.Pending.Contains(obj)) EngineHost.Pending.Add(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = GameObjectOf(target);
            if (!IsNull(go)) go.transform.root.gameObject._dontDestroy = true;
        }

        // The object itself, or the one a component is on (null for anything else).
        static GameObject GameObjectOf(Object o) { return o as GameObject ?? (o as Component)?._gameObject; }

        // Found: GameObjects and components of active scene objects (not prefabs, not inactive ones).
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Array.FindAll(Resources.FindObjectsOfTypeAll<T>(), o =>
            {
                var go = GameObjectOf(o);
                return !IsNull(go) && go.InScene && go.activeInHierarchy;
            });
        }
        public static T FindObjectOfType<T>() where T : Object
        {
            var all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = GameObjectOf(original);
            if (go == null) return (T)original.CloneRaw();
            return (T)EngineHost.CloneTree(go, position, rotation)[original];
        }
    }
}
