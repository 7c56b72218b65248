// Stand-in for Unity's UnityEngine.SortingLayer: layer names by id; the game here has only "Default" (id 0).
namespace UnityEngine
{
    public partial struct SortingLayer
    {
        public static string IDToName(int id) { return id == 0 ? "Default" : ""; }
    }
}
