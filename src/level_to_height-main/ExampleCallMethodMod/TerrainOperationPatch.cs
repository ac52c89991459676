/*
 * Takes over the game's terrain operation for the two leveling pieces. The prefix claims network
 * ownership of the terrain component and makes sure its data is loaded. It then calls the private
 * DoOperation with the piece's position and settings and skips the game's method. Any other
 * TerrainOp goes through the game's own code.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ExampleCallMethodMod;

[HarmonyPatch(typeof(TerrainComp), "ApplyOperation")]
internal static class TerrainOperationPatch
{
    private static readonly MethodInfo CheckLoad = AccessTools.Method(typeof(TerrainComp), "CheckLoad", Type.EmptyTypes);

    private static readonly MethodInfo DoOperation = AccessTools.Method(typeof(TerrainComp), "DoOperation", new[] { typeof(Vector3), typeof(Vector3), typeof(TerrainOp.Settings) });

    private static bool Prefix(TerrainComp __instance, TerrainOp modifier)
    {
        if (modifier == null)
        {
            return true;
        }

        // Matches by the prefab name derived from the placed object's name, which is then compared
        // with the clone names.
        var prefab = global::Utils.GetPrefabName(modifier.gameObject.name);

        if (prefab != Mod.LevelPieceName && prefab != Mod.LevelPieceSquareName)
        {
            return true;
        }

        var zNetView = __instance.GetComponent<ZNetView>();

        if (zNetView == null || !zNetView.IsValid())
        {
            // Throwing stops the operation, so no terrain is edited without a valid network view.
            throw new InvalidOperationException("Terrainer: terrain network view is not ready.");
        }

        zNetView.ClaimOwnership();

        // Ownership is claimed first and then checked. If it was not obtained, the edit is
        // refused.
        if (!zNetView.IsOwner())
        {
            throw new InvalidOperationException("Terrainer: could not acquire terrain ownership.");
        }

        CheckLoad.Invoke(__instance, null);

        var position = modifier.transform.position;
        // A forward direction is passed only when the settings ask for rotation; otherwise the
        // zero vector is passed.
        var forward = modifier.m_settings.m_rotation ? modifier.transform.forward : Vector3.zero;
        DoOperation.Invoke(__instance, new object[] { position, forward, modifier.m_settings });

        Mod.Log.LogInfo($"Applied {prefab}: height={position.y:F2}, radius={modifier.m_settings.m_levelRadius:F2}");

        return false;
    }
}
