// Stand-in only (no Unity counterpart): the host's part of Unity's player loop. Step(dt) runs one frame:
// Time advances, Start (once), Update, coroutines, LateUpdate, then pending destroys. Also tags, prefabs,
// Unity's message calls (cached reflection), destroying and copying objects. Exceptions thrown by
// messages are logged to stderr, as Unity logs them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        internal const string SceneName = "Game";
        internal static readonly List<Object> Pending = new List<Object>();
        internal static readonly List<Coroutine> Routines = new List<Coroutine>();
        /// <summary>
        /// Only these two tags start out defined, so any other tag needs DefineTag first; Unity
        /// also has Respawn, Finish, EditorOnly, Player and GameController defined from the start.
        /// </summary>
        static readonly HashSet<string> Tags = new HashSet<string> { "Untagged", "MainCamera" };

        public static void DefineTag(string tag) { Tags.Add(tag); }
        internal static void CheckTag(string tag)
        {
            if (tag == null || !Tags.Contains(tag)) throw new UnityException("Tag: " + tag + " is not defined.");
        }

        // An asset: out of the scene, no messages, unseen by Find*; children parented under it are assets too.
        public static GameObject NewPrefab(string name, params Type[] components) { return new GameObject(name, true, components); }

        /// <summary>
        /// A frame here has no FixedUpdate step or other physics callbacks, which Unity's player
        /// loop runs; only the messages named in Msg are ever sent.
        /// </summary>
        public static void Step(float unscaledDeltaTime)
        {
            Time._unscaledDeltaTime = unscaledDeltaTime;
            Time._unscaledTime += unscaledDeltaTime;
            // The scaled delta is not capped here; Unity limits Time.deltaTime to
            // Time.maximumDeltaTime, however long the real frame took.
            Time._deltaTime = unscaledDeltaTime * Time.timeScale;
            Time._time += Time._deltaTime;
            Time._frameCount++;

            var now = Object.All.OfType<Behaviour>().ToArray();
            foreach (var b in now)
                if (b._live && !b._started) { b._started = true; Send(b, Msg.Start); }
            foreach (var b in now)
                if (b._live && b._started) Send(b, Msg.Update);
            foreach (var r in Routines.ToArray()) r.Step();
            Routines.RemoveAll(r => r._done);
            foreach (var b in now)
                if (b._live && b._started) Send(b, Msg.LateUpdate);

            while (Pending.Count > 0)
            {
                var batch = Pending.ToArray();
                Pending.Clear();
                foreach (var o in batch) if (!o._destroyed) DestroyNow(o);
            }
            Object.All.RemoveAll(o => o._destroyed);
        }

        // ---- messages ----

        internal enum Msg { Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy }
        static readonly string[] MsgNames = Enum.GetNames(typeof(Msg));
        static readonly Dictionary<Type, MethodInfo[]> Messages = new Dictionary<Type, MethodInfo[]>();

        // Calls the most derived parameterless method of that name, public or private.
        internal static void Send(Behaviour b, Msg msg)
        {
            var type = b.GetType();
            if (!Messages.TryGetValue(type, out var methods))
            {
                methods = new MethodInfo[MsgNames.Length];
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (int i = 0; i < methods.Length; i++)
                    for (var t = type; t != null && methods[i] == null; t = t.BaseType)
                        methods[i] = t.GetMethod(MsgNames[i], flags, null, Type.EmptyTypes, null);
                Messages[type] = methods;
            }
            var m = methods[(int)msg];
            if (m == null) return;
            try
            {
                var result = m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
                if (msg == Msg.Start && result is IEnumerator routine && b is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            catch (Exception e) { LogException(e, b); }
        }

        internal static void LogException(Exception e, Object context)
        {
            Console.Error.WriteLine("[Error  : Unity Log] " + e + (context != null ? " (in " + context.name + ")" : ""));
        }
        internal static void LogError(string message) { Console.Error.WriteLine("[Error  : Unity Log] " + message); }

        // The object and everything under it, depth first, the object first.
        static List<GameObject> Tree(GameObject go, List<GameObject> into = null)
        {
            into = into ?? new List<GameObject>();
            into.Add(go);
            foreach (var t in go._transform._children) Tree(t._gameObject, into);
            return into;
        }

        // Brings every behaviour in the object's hierarchy up to date (Awake, OnEnable, OnDisable).
        internal static void RefreshTree(GameObject go)
        {
            if (go == null) return;
            foreach (var g in Tree(go))
                foreach (var c in g._components.ToArray()) if (c is Behaviour b && !b._destroyed) b.Refresh();
        }

        // ---- destroying ----

        // OnDisable for the live ones, then OnDestroy for those that had Awake; the children go too.
        // Going out of life stops their coroutines (Behaviour.Refresh), and a dying one can't start any.
        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject go)
            {
                var tree = Tree(go);
                foreach (var g in tree) g._dying = true;
                RefreshTree(go);
                foreach (var g in tree)
                    foreach (var c in g._components.ToArray())
                        if (c is Behaviour b && b._awoken && !b._destroyed) Send(b, Msg.OnDestroy);
                foreach (var g in tree)
                {
                    foreach (var c in g._components) c._destroyed = true;
                    g._destroyed = true;
                }
                var parent = go._transform._parent;
                if (parent != null) parent._children.Remove(go._transform);
                go._transform._parent = null;
                return;
            }
            if (obj is Component comp)
            {
                if (comp is Behaviour b)
                {
                    b._dying = true;
                    b.Refresh();
                    if (b._awoken) Send(b, Msg.OnDestroy);
                }
                comp._gameObject?._components.Remove(comp);
            }
            obj._destroyed = true;
        }

        // ---- Instantiate ----

        static readonly Dictionary<Type, FieldInfo[]> RefFields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] FieldsOf(Type type)
        {
            if (RefFields.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.FieldType.IsValueType && f.FieldType != typeof(string)) list.Add(f);
            return RefFields[type] = list.ToArray();
        }

        // Copies the hierarchy (each object and component memberwise, arrays and lists copied), points
        // references into the original hierarchy at their copies, and brings the copy into the scene.
        internal static Dictionary<Object, Object> CloneTree(GameObject original, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            foreach (var g in Tree(original))
            {
                map[g] = g.CloneRaw();
                foreach (var c in g._components) map[c] = c.CloneRaw();
            }
            foreach (var copy in map.Values) Remap(copy, map);
            foreach (var copy in map.Values)
            {
                if (copy is GameObject g) { g._asset = g._dontDestroy = g._dying = false; }
                if (copy is Behaviour b) b._awoken = b._started = b._live = b._dying = false;
                if (copy is MonoBehaviour mb) mb._routines = new List<Coroutine>();
            }
            var root = (GameObject)map[original];
            root._transform._parent = null;
            root._transform.position = position;
            root._transform.rotation = rotation;
            RefreshTree(root);
            return map;
        }

        /// <summary>
        /// Only direct Object references, one-dimensional arrays and List&lt;T&gt; fields are
        /// remapped; Object references held inside other class instances are left as they are,
        /// while Unity's Instantiate also copies nested serializable class fields and points the
        /// references inside them at the copies.
        /// </summary>
        static void Remap(Object copy, Dictionary<Object, Object> map)
        {
            foreach (var f in FieldsOf(copy.GetType()))
            {
                var v = f.GetValue(copy);
                if (v is Object o)
                {
                    if (map.TryGetValue(o, out var mapped)) f.SetValue(copy, mapped);
                }
                else if (v is Array a)
                {
                    var arr = (Array)a.Clone();
                    if (arr.Rank == 1)
                        for (int i = 0; i < arr.Length; i++)
                            if (arr.GetValue(i) is Object e && map.TryGetValue(e, out var me)) arr.SetValue(me, i);
                    f.SetValue(copy, arr);
                }
                else if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
                {
                    var fresh = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var e in list) fresh.Add(e is Object eo && map.TryGetValue(eo, out var me) ? me : e);
                    f.SetValue(copy, fresh);
                }
            }
        }
    }
}
