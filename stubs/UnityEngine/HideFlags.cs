// Stand-in for Unity's UnityEngine.HideFlags (editor visibility and saving; no effect at run time here).
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        HideInHierarchy = 1,
        DontSave = 2,
        HideAndDontSave = HideInHierarchy | DontSave,
    }
}
