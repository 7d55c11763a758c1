// Plain stand-in for BepInEx, written for this plug-in's calls: the plug-in base class, its
// attribute, and the config folder that the host sets.
using System;
using UnityEngine;

namespace BepInEx
{
    /// <summary>A plug-in is a MonoBehaviour that the host adds to its manager object.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    public static class Paths
    {
        /// <summary>BepInEx's config folder; the host sets it before it loads the plug-ins.</summary>
        public static string ConfigPath { get; set; }
    }
}
