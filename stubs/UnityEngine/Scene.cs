// Stand-in for Unity's UnityEngine.SceneManagement.Scene: the scene a GameObject lives in (invalid for a prefab).
namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        readonly string _name;

        internal Scene(string name) { _name = name; }

        public bool IsValid() { return _name != null; }
    }
}
