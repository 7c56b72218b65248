// Stand-in for Unity's UnityEngine.SortingLayer: layer names and ids ("Default" is 0; a new name gets the next id).
using System.Collections.Generic;

namespace UnityEngine
{
    public partial struct SortingLayer
    {
        static readonly List<string> Names = new List<string> { "Default" };

        public static string IDToName(int id) { return id >= 0 && id < Names.Count ? Names[id] : ""; }
    }
}
