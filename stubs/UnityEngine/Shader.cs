// Stand-in for Unity's UnityEngine.Shader: named shaders with the properties they declare, and property ids.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> Loaded = new Dictionary<string, Shader>();
        readonly HashSet<int> _properties = new HashSet<int>();

        Shader(string shaderName, params string[] properties)
        {
            name = shaderName;
            _properties.Add(PropertyToID("_MainTex"));
            foreach (string p in properties) _properties.Add(PropertyToID(p));
        }

        // The same id for the same name, for the whole run.
        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                int id;
                if (!Ids.TryGetValue(name, out id)) Ids[name] = id = Ids.Count + 1;
                return id;
            }
        }

        // Every shader is in the stand-in's build; the TMP one declares its face and outline textures.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader s;
            if (!Loaded.TryGetValue(name, out s) || s == null)
            {
                s = name == "TextMeshPro/Distance Field"
                    ? new Shader(name, "_FaceTex", "_OutlineTex", "_FaceColor", "_OutlineColor")
                    : new Shader(name, "_Color");
                Loaded[name] = s;
            }
            return s;
        }

        internal bool Declares(int nameID) { return _properties.Contains(nameID); }
    }
}
