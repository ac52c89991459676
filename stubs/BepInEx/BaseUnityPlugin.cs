// Stand-in for BepInEx (the plug-in loader): the plug-in attribute and BaseUnityPlugin, a
// MonoBehaviour with its Config and a Logger named after the plug-in.
using System;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx;

[AttributeUsage(AttributeTargets.Class)]
public class BepInPlugin : Attribute
{
    public BepInPlugin(string guid, string name, string version)
    {
        Name = name;
    }

    public string Name { get; }
}

public class BaseUnityPlugin : MonoBehaviour
{
    protected BaseUnityPlugin()
    {
        Logger = new ManualLogSource(((BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin))).Name);
    }

    public ConfigFile Config { get; } = new();

    protected ManualLogSource Logger { get; }
}
