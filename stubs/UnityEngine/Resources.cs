// Stand-in for Unity's UnityEngine.Resources: FindObjectsOfTypeAll sees every live object, prefabs and
// inactive ones too.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Resources
    {
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var found = new List<T>();
            foreach (var o in Object.All) if (o is T t && !o._destroyed) found.Add(t);
            return found.ToArray();
        }
    }
}
