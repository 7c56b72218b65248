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

        public void SetTexture(int nameID, Texture value) { _textures[nameID] = value; }
    }
}
