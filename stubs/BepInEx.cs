// Stand-in for the BepInEx loader (a host that can't be had here): the plug-in attribute, the base class and
// its console log; and the one call of the loader's HarmonyX fork that Lib.Harmony lacks.
using System;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute { public readonly string GUID, Name, Version; public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; } }

    public sealed class PluginLog
    {
        private readonly string source; public PluginLog(string source) { this.source = source; }
        public void LogWarning(object data) { Console.WriteLine("[Warning: " + source + "] " + data); }
        public void LogError(object data) { Console.WriteLine("[Error: " + source + "] " + data); }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour { protected PluginLog Logger { get; } public BaseUnityPlugin() { Logger = new PluginLog(GetType().GetCustomAttribute<BepInPlugin>()?.Name); } }
}

namespace HarmonyLib { public static class HarmonyXCalls { public static void UnpatchSelf(this Harmony harmony) { harmony.UnpatchAll(harmony.Id); } } }
