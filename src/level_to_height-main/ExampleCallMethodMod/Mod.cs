/*
 * BepInEx plugin entry point that holds the settings and live state shared by all patches. The
 * input patch changes the target height and radius; the ghost, placement and cost patches read
 * them. The ghost visual data, filled when the pieces are registered, is kept here too. Awake
 * binds the config, seeds the radius and then applies every Harmony patch in the assembly, and
 * OnDestroy removes those patches. OnGUI draws a readout next to the screen centre while a target
 * height is set.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace ExampleCallMethodMod;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public class Mod : BaseUnityPlugin
{
    public const string PluginGuid = "com.github.terrainer.Terrainer";
    public const string PluginName = "Terrainer";
    public const string PluginVersion = "1.0.10";

    public const string LevelPieceName = "Terrainer_LevelToHeight";

    public const string LevelPieceSquareName = "Terrainer_LevelToHeightSquare";

    /// <summary>
    /// Both piece names start with this prefix, so a StartsWith check on it matches both the round
    /// and the square piece.
    /// </summary>
    public const string PieceNamePrefix = "Terrainer_LevelToHeight";

    public static ConfigEntry<float> Radius { get; private set; } = null!;

    public static ConfigEntry<float> HeightStep { get; private set; } = null!;

    public static ConfigEntry<float> HeightStepLarge { get; private set; } = null!;

    public static ConfigEntry<float> RadiusStep { get; private set; } = null!;

    public static ConfigEntry<bool> ConsumeRocks { get; private set; } = null!;

    public static ConfigEntry<float> RocksPerCubicMeter { get; private set; } = null!;

    /// <summary>
    /// World height that the leveling pieces flatten to. It is changed by Q/E and reset by R in
    /// PlayerInputPatch.
    /// </summary>
    public static float TargetHeight { get; set; }

    /// <summary>
    /// False until GhostHeightPatch seeds TargetHeight. PlayerInputPatch clears it when the mode is
    /// left, so the next entry seeds again from the ghost.
    /// </summary>
    public static bool HasTargetHeight { get; set; }

    /// <summary>
    /// Live radius, kept within 1 to 16 by the Shift+wheel handler. It starts from Radius.Value and
    /// is never written back to config.
    /// </summary>
    public static float CurrentRadius { get; set; }

    public static ManualLogSource Log { get; private set; } = null!;

    /// <summary>
    /// Filled by ZNetScenePatch under each clone prefab name. GhostHeightPatch looks entries up by
    /// the ghost object's name.
    /// </summary>
    public static readonly Dictionary<string, GhostVisualInfo> GhostVisuals = new();

    private static readonly Harmony harmony = new(PluginGuid);

    private void Awake()
    {
        Radius = Config.Bind("Leveler", "Radius", 4f, "Начальный радиус выравнивания (меняется Shift+колесо в игре).");
        HeightStep = Config.Bind("Leveler", "HeightStep", 0.25f, "Шаг изменения высоты (Q/E).");
        HeightStepLarge = Config.Bind("Leveler", "HeightStepLarge", 2f, "Шаг изменения высоты при зажатом Ctrl (Q/E).");
        RadiusStep = Config.Bind("Leveler", "RadiusStep", 0.5f, "Шаг изменения радиуса (Shift+колесо).");
        ConsumeRocks = Config.Bind("Leveler", "ConsumeRocks", false, "Требовать камень за подъём terrain (по объёму добавленной земли).");
        RocksPerCubicMeter = Config.Bind("Leveler", "RocksPerCubicMeter", 0.15f, "Камня за кубический метр подъёма (при включённом ConsumeRocks).");
        // Set after binding so the starting radius comes from config.
        CurrentRadius = Radius.Value;
        // Assigned before patching because every patch reports its errors through Log.
        Log = Logger;
        try
        {
            harmony.PatchAll();
        }
        catch (System.Exception exception)
        {
            Log.LogError($"PatchAll упал: {exception}");
        }
    }

    private void OnDestroy()
    {
        harmony.UnpatchSelf();
    }

    private void OnGUI()
    {
        if (!HasTargetHeight || Player.m_localPlayer == null)
        {
            return;
        }

        var text = ModLoc.Russian
            ? $"Высота: {TargetHeight:F2}   Радиус: {CurrentRadius:F1}\nQ/E — высота (Ctrl — крупно) · Shift+колесо — радиус · R — сброс"
            : $"Height: {TargetHeight:F2}   Radius: {CurrentRadius:F1}\nQ/E — height (Ctrl — large) · Shift+wheel — radius · R — reset";
        var style = new GUIStyle(GUI.skin.label)
        {
            fontSize = 15,
            normal = { textColor = Color.white }
        };
        // Placed 24 px to the right of and 16 px above the screen centre, beside the crosshair.
        GUI.Label(new Rect(Screen.width / 2f + 24, Screen.height / 2f - 16, 560, 48), text, style);
    }
}
