// Stand-in for Unity's UnityEngine.Material: a shader and the properties it declares (copied by
// Material(Material)). Nothing is drawn here, so values set on it are not kept.
namespace UnityEngine
{
    public partial class Material : Object
    {
        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
        }

        public Shader shader { get; set; }

        public bool HasProperty(int nameID) { return shader != null && shader.Declares(nameID); }

        public void SetTexture(int nameID, Texture value) { }
    }
}
