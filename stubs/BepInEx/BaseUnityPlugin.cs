// Stand-in for BepInEx's BepInPlugin attribute, BaseUnityPlugin and Paths: a plug-in class carries
// [BepInPlugin]; its Logger and Config are made on first use (e.g. in Awake), so they are always ready.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        private BepInPlugin _info;
        private ManualLogSource _logger;
        private ConfigFile _config;

        // The plug-in's own [BepInPlugin] metadata.
        public BepInPlugin Info => _info ?? (_info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))
            ?? new BepInPlugin(GetType().FullName, GetType().Name, "0.0.0"));

        protected ManualLogSource Logger => _logger ?? (_logger = new ManualLogSource(Info.Name));

        // Public as in BepInEx (Logger is protected).
        public ConfigFile Config => _config ?? (_config = new ConfigFile(Path.Combine(Paths.ConfigPath, Info.GUID + ".cfg"), false));
    }

    // The game folder (set by the host; default: the working directory) and the config folder in it.
    public static class Paths
    {
        private static string _gameRoot;

        public static string GameRootPath
        {
            get => _gameRoot ?? Directory.GetCurrentDirectory();
            set => _gameRoot = value;
        }

        public static string ConfigPath => Path.Combine(GameRootPath, "BepInEx", "config");
    }
}
