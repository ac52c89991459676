/*
 * Chooses Russian or English text from the game's selected language and writes the mod's piece
 * names and description into the game's word table. Register runs after each of the three
 * language-setting methods and after ZNetScenePatch adds the pieces. The words are therefore
 * present whichever step comes first, and they are rewritten on every language switch.
 */
using HarmonyLib;

namespace ExampleCallMethodMod;

public static class ModLoc
{
    /// <summary>
    /// Pieces keep these tokens with the dollar sign; they are registered without it through
    /// TrimToken.
    /// </summary>
    public const string RoundPieceToken = "$terainer_level_round";

    public const string SquarePieceToken = "$terainer_level_square";

    public const string DescToken = "$terainer_level_desc";

    public static bool Russian { get; private set; }

    private static string TrimToken(string token)
    {
        return token.TrimStart('$');
    }

    public static string RoundPieceName
    {
        get
        {
            return !Russian ? "Level to height" : "Выровнять по высоте";
        }
    }

    public static string SquarePieceName
    {
        get
        {
            return !Russian ? "Level to height (square)" : "Выровнять по высоте (квадрат)";
        }
    }

    public static string Register()
    {
        var localization = GameAccess.ExistingLocalization;

        if (localization == null)
        {
            // With no Localization instance yet, nothing is registered and Russian keeps its
            // previous value.
            return null;
        }

        // Only the exact name "Russian" selects Russian; every other language gets English.
        Russian = localization.GetSelectedLanguage() == "Russian";

        localization.AddWord(TrimToken(RoundPieceToken), RoundPieceName);
        localization.AddWord(TrimToken(SquarePieceToken), SquarePieceName);
        localization.AddWord(TrimToken(DescToken), Russian ? "Q/E выбирает высоту, ЛКМ выравнивает terrain в области до неё." : "Q/E picks the height, LMB levels the terrain in the area to it.");
        return localization.GetSelectedLanguage();
    }
}

[HarmonyPatch(typeof(Localization), "SetStartupLanguage")]
public static class LocalizationStartupPatch
{
    private static void Postfix() => ModLoc.Register();
}

[HarmonyPatch(typeof(Localization), "SetLanguageFromLocale")]
public static class LocalizationLocalePatch
{
    private static void Postfix() => ModLoc.Register();
}

[HarmonyPatch(typeof(Localization), "SetLanguage")]
public static class LocalizationSetLanguagePatch
{
    private static void Postfix() => ModLoc.Register();
}
