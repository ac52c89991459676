/*
 * When ConsumeRocks is on, charges stone for the fill that the leveling pieces add. The prefix
 * estimates the volume to fill under the ghost. If the inventory holds too few stones, it shows a
 * message and cancels the placement. The postfix removes the stones only when placement succeeded.
 * pendingCost carries the figure from prefix to postfix and is reset at the start and end of each
 * call.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace ExampleCallMethodMod;

[HarmonyPatch(typeof(Player), "TryPlacePiece")]
public static class RockCostPatch
{
    private static int pendingCost;

    private static bool Prefix(Player __instance, Piece piece, ref bool __result)
    {
        pendingCost = 0;

        // Other pieces, or a disabled cost setting, leave the placement to the game unchanged.
        if (piece == null || !piece.name.StartsWith(Mod.PieceNamePrefix, StringComparison.Ordinal) || !Mod.ConsumeRocks.Value)
        {
            return true;
        }

        var ghost = GameAccess.Ghost(__instance);

        if (ghost == null)
        {
            return true;
        }

        try
        {
            var position = ghost.transform.position;
            var square = piece.name == Mod.LevelPieceSquareName;
            pendingCost = ComputeStoneCost(position, square);
        }
        catch (Exception exception)
        {
            Mod.Log.LogError($"RockCostPatch: {exception}");
        }

        // If the estimate throws, pendingCost stays 0 and the placement goes ahead with no charge.
        if (pendingCost <= 0)
        {
            return true;
        }

        var stones = __instance.GetInventory().CountItems("$item_stone", -1, true);

        if (stones < pendingCost)
        {
            var text = ModLoc.Russian ? $"Камень: нужно {pendingCost}, есть {stones}" : $"Stone: need {pendingCost}, have {stones}";

            __instance.Message(MessageHud.MessageType.Center, text);
            // Setting __result and returning false skips the game's method and reports the
            // placement as failed.
            __result = false;
            return false;
        }

        return true;
    }

    private static void Postfix(Player __instance, bool __result)
    {
        if (__result && pendingCost > 0)
        {
            __instance.GetInventory().RemoveItem("$item_stone", pendingCost, -1, true);
        }

        pendingCost = 0;
    }

    // Сначала объём (по сетке 0.5 м), потом цена за куб, потом округление вверх.
    private static int ComputeStoneCost(Vector3 pos, bool square)
    {
        var radius = Mod.CurrentRadius;
        var target = Mod.TargetHeight;
        var volume = 0f;
        var radiusSq = radius * radius;

        // Samples every 0.5 m across the square from -radius to +radius; the 0.01 slack keeps the
        // far edge. The round piece drops samples outside the circle. For example, radius 1 keeps
        // 13 samples.
        for (var dx = -radius; dx <= radius + 0.01f; dx += 0.5f)
        {
            for (var dz = -radius; dz <= radius + 0.01f; dz += 0.5f)
            {
                if (!square && dx * dx + dz * dz > radiusSq)
                {
                    continue;
                }

                var ground = ZoneSystem.instance.GetGroundHeight(pos + new Vector3(dx, 0f, dz));

                if (target > ground)
                {
                    // Each sample stands for a 0.5 × 0.5 m cell, hence the 0.25 factor. Only fill
                    // below the target counts, so cutting terrain down costs nothing.
                    volume += (target - ground) * 0.25f;
                }
            }
        }

        // For example, 13 cells each 1 m below the target give 3.25 m³; times 0.15 that is 0.4875,
        // which rounds up to 1 stone.
        return Mathf.CeilToInt(volume * Mod.RocksPerCubicMeter.Value);
    }
}
