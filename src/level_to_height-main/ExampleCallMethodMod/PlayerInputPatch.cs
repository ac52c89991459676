/*
 * Runs after each Update of the local player to drive the leveling mode. It first makes sure the
 * player knows both leveling pieces. Then, while one of them is selected and the piece menu is
 * closed, it reads keys to change the height and radius. Leaving the mode clears the height and
 * the repeat and scroll state. IsActiveMode is also what GhostHeightPatch uses to decide when to
 * pin the ghost.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace ExampleCallMethodMod;

[HarmonyPatch(typeof(Player), "Update")]
public static class PlayerInputPatch
{
    /// <summary>
    /// Scroll amount that counts as one radius step. Smaller wheel movements add up across frames
    /// until they reach it.
    /// </summary>
    private const float ScrollThreshold = 0.05f;

    /// <summary>
    /// Seconds between height steps while Q or E is held, which gives about eight steps per second.
    /// </summary>
    private const float KeyRepeatInterval = 0.12f;

    private static float scrollAccumulator;

    private static float keyRepeatTimer;

    public static bool IsActiveMode(Player player)
    {
        // Only the local player in placement mode can be in the leveling mode.
        if (player == null || player != Player.m_localPlayer || !player.InPlaceMode())
        {
            return false;
        }

        var ghost = GameAccess.Ghost(player);

        // The ghost name is checked first. The selected piece in the table is the fallback, which
        // covers the case where no ghost exists.
        if (ghost != null && ghost.name.StartsWith(Mod.PieceNamePrefix, StringComparison.Ordinal))
        {
            return true;
        }

        var selectedPiece = GameAccess.Pieces(player)?.GetSelectedPiece();
        return selectedPiece != null && selectedPiece.name.StartsWith(Mod.PieceNamePrefix, StringComparison.Ordinal);
    }

    private static void Postfix(Player __instance)
    {
        try
        {
            if (__instance != Player.m_localPlayer)
            {
                return;
            }

            // Runs before the mode checks, so the pieces become known even if the mode has never
            // been entered.
            EnsurePieceKnown(__instance);

            // Nothing to do when the mode is inactive and no height is held.
            if (!Mod.HasTargetHeight && !IsActiveMode(__instance))
            {
                return;
            }

            // While the piece menu is open, input is ignored and the counters are reset but the
            // height is kept. Only leaving the mode drops the height.
            if (!IsActiveMode(__instance) || Hud.IsPieceSelectionVisible())
            {
                scrollAccumulator = 0f;
                keyRepeatTimer = 0f;

                if (!IsActiveMode(__instance))
                {
                    Mod.HasTargetHeight = false;
                }

                return;
            }

            var ctrl = ZInput.GetKey(KeyCode.LeftControl) || ZInput.GetKey(KeyCode.RightControl);
            var step = ctrl ? Mod.HeightStepLarge.Value : Mod.HeightStep.Value;
            // The timer counts down every frame. A held key fires once the timer reaches zero and
            // then waits KeyRepeatInterval. Holding both keys adds and subtracts the step, so the
            // height does not change.
            keyRepeatTimer -= Time.deltaTime;
            var holdUp = ZInput.GetKey(KeyCode.Q);
            var holdDown = ZInput.GetKey(KeyCode.E);

            if ((holdUp || holdDown) && keyRepeatTimer <= 0f)
            {
                keyRepeatTimer = KeyRepeatInterval;

                if (holdUp)
                {
                    Mod.TargetHeight += step;
                }

                if (holdDown)
                {
                    Mod.TargetHeight -= step;
                }

                var shift = ZInput.GetKey(KeyCode.LeftShift) || ZInput.GetKey(KeyCode.RightShift);

                if (shift && step > 0f)
                {
                    // With Shift, the height snaps to the nearest multiple of the step. For
                    // example, 1.3 plus 0.25 is 1.55, which is 6.2 steps, rounded to 6 steps =
                    // 1.5.
                    Mod.TargetHeight = Mathf.Round(Mod.TargetHeight / step) * step;
                }
            }

            if (ZInput.GetKey(KeyCode.LeftShift) || ZInput.GetKey(KeyCode.RightShift))
            {
                scrollAccumulator += ZInput.GetMouseScrollWheel();
                // Ctrl makes each radius step four times larger, so a step of 0.5 becomes 2.
                var radiusStep = ctrl ? Mod.RadiusStep.Value * 4f : Mod.RadiusStep.Value;

                // Applies one radius step for each full threshold of scroll. A scroll of 0.12
                // gives two steps and keeps 0.02 for later frames, and the radius stays within 1
                // to 16.
                while (scrollAccumulator >= ScrollThreshold)
                {
                    scrollAccumulator -= ScrollThreshold;
                    Mod.CurrentRadius = Mathf.Clamp(Mod.CurrentRadius + radiusStep, 1f, 16f);
                }

                while (scrollAccumulator <= -ScrollThreshold)
                {
                    scrollAccumulator += ScrollThreshold;
                    Mod.CurrentRadius = Mathf.Clamp(Mod.CurrentRadius - radiusStep, 1f, 16f);
                }
            }
            else
            {
                // Without Shift the accumulator is cleared, so plain wheel use never builds up
                // pending radius changes.
                scrollAccumulator = 0f;
            }

            if (ZInput.GetButtonDown("Rotate"))
            {
                // Resets the height to the ground under the player, not under the ghost.
                Mod.TargetHeight = ZoneSystem.instance.GetGroundHeight(Player.m_localPlayer.transform.position);
            }
        }
        catch (Exception exception)
        {
            Mod.Log.LogError($"PlayerInputPatch: {exception}");
        }
    }

    private static void EnsurePieceKnown(Player player)
    {
        if (player != Player.m_localPlayer || GameAccess.Recipes(player) == null)
        {
            return;
        }

        // Returns early once both tokens are already known, which skips the table scan on most
        // frames.
        if (GameAccess.Recipes(player).Contains(ModLoc.RoundPieceToken) && GameAccess.Recipes(player).Contains(ModLoc.SquarePieceToken))
        {
            return;
        }

        // Maps each prefab name to the token stored as its piece m_name in ZNetScenePatch. The
        // known set is checked by that token, and only prefabs listed here are learned.
        var pieceTokens = new System.Collections.Generic.Dictionary<string, string>
        {
            { Mod.LevelPieceName, ModLoc.RoundPieceToken },
            { Mod.LevelPieceSquareName, ModLoc.SquarePieceToken }
        };

        var tables = new System.Collections.Generic.List<PieceTable>();
        // Scans every piece table provided by the inventory, so the pieces are learned as soon as
        // a tool carrying them is held.
        player.GetInventory().GetAllPieceTables(tables);
        foreach (var table in tables)
        {
            foreach (var prefab in table.m_pieces)
            {
                if (prefab == null || !pieceTokens.TryGetValue(prefab.name, out var token))
                {
                    continue;
                }

                if (!GameAccess.Recipes(player).Contains(token))
                {
                    GameAccess.LearnPiece(player, prefab.GetComponent<Piece>());
                }
            }
        }
    }
}
