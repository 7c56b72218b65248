// Stand-in for Unity's UnityEngine.Material: a shader with its property values (copied by Material(Material)).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Material : Object
    {
        Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _textures = new Dictionary<int, Texture>(source._textures);
        }

        public Shader shader { get; set; }

        public bool HasProperty(int nameID) { return shader != null && shader.Declares(nameID); }
        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }

        public void SetTexture(int nameID, Texture value) { _textures[nameID] = value; }
        public void SetTexture(string name, Texture value) { SetTexture(Shader.PropertyToID(name), value); }

        public Texture GetTexture(int nameID)
        {
            Texture t;
            return _textures.TryGetValue(nameID, out t) ? t : null;
        }
        public Texture GetTexture(string name) { return GetTexture(Shader.PropertyToID(name)); }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }
    }
}
