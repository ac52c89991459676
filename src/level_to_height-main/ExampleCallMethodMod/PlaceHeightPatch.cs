/*
 * Before the game places a piece, this sets the placement height of the leveling pieces to
 * Mod.TargetHeight, so the terrain is flattened at the chosen level. Other pieces, and every piece
 * while no height is set, keep the position they were given.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace ExampleCallMethodMod;

[HarmonyPatch(typeof(Player), "PlacePiece")]
public static class PlaceHeightPatch
{
    private static void Prefix(Player __instance, Piece piece, ref Vector3 pos)
    {
        try
        {
            if (Mod.HasTargetHeight && piece != null && piece.name.StartsWith(Mod.PieceNamePrefix, StringComparison.Ordinal))
            {
                pos.y = Mod.TargetHeight;
            }
        }
        catch (Exception exception)
        {
            Mod.Log.LogError($"PlaceHeightPatch: {exception}");
        }
    }
}
