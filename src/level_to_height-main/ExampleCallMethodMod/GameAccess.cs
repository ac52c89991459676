/*
 * Gives the rest of the mod reach into private game members through Harmony. Field-ref delegates
 * read three things from a player: the placement ghost, the build piece table and the set of known
 * recipe names. Cached MethodInfo objects call private methods that add a localization word and
 * teach the player a piece. Every lookup is resolved once, when the class is first used, and then
 * reused on each call.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ExampleCallMethodMod;

/// <summary>
/// Доступ к закрытым участкам кода игры.
/// </summary>
internal static class GameAccess
{
    private static readonly AccessTools.FieldRef<Player, GameObject> GhostField = AccessTools.FieldRefAccess<Player, GameObject>("m_placementGhost");
    private static readonly AccessTools.FieldRef<Player, PieceTable> PiecesField = AccessTools.FieldRefAccess<Player, PieceTable>("m_buildPieces");
    private static readonly AccessTools.FieldRef<Player, HashSet<string>> RecipesField = AccessTools.FieldRefAccess<Player, HashSet<string>>("m_knownRecipes");
    private static readonly FieldInfo LocalizationField = AccessTools.Field(typeof(Localization), "m_instance");
    private static readonly MethodInfo AddKnownPieceMethod = AccessTools.Method(typeof(Player), "AddKnownPiece", new[] { typeof(Piece) });
    private static readonly MethodInfo UpdatePiecesMethod = AccessTools.Method(typeof(Player), "UpdateAvailablePiecesList", System.Type.EmptyTypes);
    private static readonly MethodInfo AddWordMethod = AccessTools.Method(typeof(Localization), "AddWord", new[] { typeof(string), typeof(string) });

    internal static GameObject Ghost(Player player)
    {
        return GhostField.Invoke(player);
    }

    internal static PieceTable Pieces(Player player)
    {
        return PiecesField.Invoke(player);
    }

    internal static HashSet<string> Recipes(Player player)
    {
        return RecipesField.Invoke(player);
    }

    /// <summary>
    /// Reads a static field, so the target is null. The result is null when no instance exists yet,
    /// and ModLoc.Register checks for that case.
    /// </summary>
    internal static Localization ExistingLocalization => (Localization)LocalizationField.GetValue(null);

    /// <summary>
    /// Written as an extension so callers can use localization.AddWord(key, value). ModLoc passes
    /// the key without its leading dollar sign.
    /// </summary>
    internal static void AddWord(this Localization localization, string key, string value)
    {
        AddWordMethod.Invoke(localization, new object[] { key, value });
    }

    /// <summary>
    /// Adds the piece to the player's known pieces and then rebuilds the available-pieces list, so
    /// the list includes the new piece straight away.
    /// </summary>
    internal static void LearnPiece(Player player, Piece piece)
    {
        AddKnownPieceMethod.Invoke(player, new object[] { piece });
        UpdatePiecesMethod.Invoke(player, null);
    }
}
