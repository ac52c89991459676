/*
 * Runs after the game positions the placement ghost. While a leveling piece is selected, it pins
 * the ghost to the target height and sizes it to the current radius. On the first active frame
 * with no height set, the ghost's own height seeds Mod.TargetHeight, so leveling starts at the
 * ground under the cursor. The radius goes into the TerrainOp of both the ghost and the selected
 * prefab, and the ghost's visual is then rescaled to match.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace ExampleCallMethodMod;

[HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
public static class GhostHeightPatch
{
    private static void Postfix(Player __instance)
    {
        try
        {
            if (!PlayerInputPatch.IsActiveMode(__instance) || GameAccess.Ghost(__instance) == null)
            {
                return;
            }

            var ghostTransform = GameAccess.Ghost(__instance).transform;

            if (!Mod.HasTargetHeight)
            {
                Mod.TargetHeight = ghostTransform.position.y;
                Mod.HasTargetHeight = true;
            }

            var position = ghostTransform.position;
            position.y = Mod.TargetHeight;
            ghostTransform.position = position;

            ApplyRadius(GameAccess.Ghost(__instance).GetComponent<TerrainOp>());

            // Also updates the selected prefab's TerrainOp, so the prefab carries the same radius
            // as the ghost.
            ApplyRadius(GameAccess.Pieces(__instance).GetSelectedPiece()?.GetComponent<TerrainOp>());

            ApplyGhostVisualScale(GameAccess.Ghost(__instance));
        }
        catch (Exception exception)
        {
            Mod.Log.LogError($"GhostHeightPatch: {exception}");
        }
    }

    public static void ApplyRadius(TerrainOp op)
    {
        if (op == null)
        {
            return;
        }

        // Level radius and paint radius always receive the same value.
        op.m_settings.m_levelRadius = Mod.CurrentRadius;
        op.m_settings.m_paintRadius = Mod.CurrentRadius;
    }

    public static void ApplyGhostVisualScale(GameObject ghost)
    {
        if (ghost == null || !Mod.GhostVisuals.TryGetValue(ghost.name, out var info) || info == null)
        {
            return;
        }

        // A base radius near zero would blow up the division below, so the visual is left alone.
        if (info.BaseRadius <= 0.01f)
        {
            return;
        }

        var visual = ghost.transform.Find(info.VisualPath);

        if (visual == null)
        {
            return;
        }

        // Only X and Z follow the radius. For example, base radius 1 and current radius 4 give a
        // factor of 4, so a base X scale of 1 becomes 4 while the height scale stays the same.
        var factor = Mod.CurrentRadius / info.BaseRadius;
        visual.localScale = new Vector3(
            info.BaseScale.x * factor,
            info.BaseScale.y,
            info.BaseScale.z * factor);
    }
}
