// Stand-in for BepInEx's BepInEx.Bootstrap.Chainloader, the loader that starts plug-ins in the game.
// Host: optionally set Paths.GameRootPath, then Chainloader.Start(typeof(SomePlugin).Assembly).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        private static readonly ManualLogSource Log = new ManualLogSource("BepInEx");

        // Loaded plug-ins by GUID (null if AddComponent itself threw). Kept for the whole process.
        public static Dictionary<string, BaseUnityPlugin> PluginInfos { get; } = new Dictionary<string, BaseUnityPlugin>();
        public static GameObject ManagerObject { get; private set; }

        // Adds each [BepInPlugin] class deriving from BaseUnityPlugin in the assemblies to the
        // "BepInEx_Manager" object, kept across scenes; AddComponent runs its Awake. A GUID already loaded
        // is skipped, so calling Start again (another test in the same run) loads nothing twice.
        public static void Start(params Assembly[] pluginAssemblies)
        {
            lock (PluginInfos)
            {
                foreach (Type type in pluginAssemblies.Distinct().SelectMany(Types).Where(t => !t.IsAbstract
                             && typeof(BaseUnityPlugin).IsAssignableFrom(t) && t.IsDefined(typeof(BepInPlugin), false)).ToList())
                {
                    var meta = (BepInPlugin)Attribute.GetCustomAttribute(type, typeof(BepInPlugin));
                    if (PluginInfos.ContainsKey(meta.GUID)) continue;
                    if (ManagerObject == null)
                    {
                        ManagerObject = new GameObject("BepInEx_Manager");
                        UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
                    }
                    Log.LogInfo($"Loading [{meta.Name} {meta.Version}]");
                    PluginInfos[meta.GUID] = null; // first, so a failed plug-in isn't retried
                    try
                    {
                        PluginInfos[meta.GUID] = (BaseUnityPlugin)ManagerObject.AddComponent(type);
                    }
                    catch (Exception e)
                    {
                        while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                        Log.LogError($"Error loading [{meta.Name} {meta.Version}] : {e}");
                    }
                }
            }
        }

        private static IEnumerable<Type> Types(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }
}
