/*
 * Checks what loading and the scene's wake do to the game: the settings bound with their defaults,
 * the patches made and removed, and the two level pieces added to the hoe's table and the scene.
 * It also checks their names in two languages and that the player learns them.
 */
using System.Linq;
using ExampleCallMethodMod;
using HarmonyLib;
using Xunit;

namespace Tests;

public class PieceTests : GameTest
{
    [Fact]
    public void LoadBindsTheSettingsAndPatchesTheGameUntilUnloaded()
    {
        Assert.Equal((4f, 0.25f, 2f, 0.5f, false, 0.15f), (Mod.Radius.Value, Mod.HeightStep.Value, Mod.HeightStepLarge.Value, Mod.RadiusStep.Value, Mod.ConsumeRocks.Value, Mod.RocksPerCubicMeter.Value));
        Assert.Equal(4f, Mod.CurrentRadius);
        Assert.Contains(AccessTools.Method(typeof(Player), "Update"), Harmony.GetAllPatchedMethods());

        // Destroying the plug-in object removes every patch registered under its GUID.
        UnityEngine.Object.Destroy(World.Mod);

        Assert.False(Harmony.HasAnyPatches(Mod.PluginGuid));
    }

    [Fact]
    public void WakeAddsBothLevelPiecesOnceAndDropsNullEntries()
    {
        // The null entry added here is gone after the wake, and the second wake adds no
        // duplicates, so the table ends with exactly three pieces.
        World.Table.m_pieces.Add(null);

        World.WakeScene();
        var scene = World.Scene;
        World.WakeScene();

        Assert.Equal(new[] { "mud_road", Mod.LevelPieceName, Mod.LevelPieceSquareName }, World.Table.m_pieces.Select(piece => piece.name));
        // Both added pieces, and not the game's own, are also registered as scene prefabs.
        Assert.Equal(World.Table.m_pieces.Skip(1), scene.m_prefabs);
        foreach (var (prefab, square) in new[] { (World.Table.m_pieces[1], false), (World.Table.m_pieces[2], true) })
        {
            var settings = prefab.GetComponent<TerrainOp>().m_settings;
            // Each clone levels flat to the chosen height, with no offset, raise or smoothing, at
            // the default radius of 4. Only the square one sets m_square, and it keeps the Visual
            // child where the round one gets TerrainerVisual.
            Assert.Equal((true, 0f, false, false, square, 4f, 4f), (settings.m_level, settings.m_levelOffset, settings.m_raise, settings.m_smooth, settings.m_square, settings.m_levelRadius, settings.m_paintRadius));
            Assert.Equal(ModLoc.DescToken, prefab.GetComponent<Piece>().m_description);
            Assert.Equal(!square, prefab.transform.Find("TerrainerVisual") != null);
            Assert.Equal(square, prefab.transform.Find("Visual").gameObject.activeSelf);
        }

        // The source piece keeps its own settings (offset 0.5, smoothing and radius 2), so the
        // clones are changed without touching it.
        var source = World.Source.GetComponent<TerrainOp>().m_settings;
        Assert.Equal((0.5f, true, 2f, false), (source.m_levelOffset, source.m_smooth, source.m_levelRadius, source.m_square));
        Assert.True(World.Source.transform.Find("Visual").gameObject.activeSelf);
    }

    [Fact]
    public void WakeWarnsAndAddsNothingWithoutAHoeOrATerrainPiece()
    {
        var hoe = ObjectDB.instance.m_items[0];
        ObjectDB.instance.m_items.Clear();
        World.WakeScene();

        ObjectDB.instance.m_items.Add(hoe);
        UnityEngine.Object.Destroy(World.Source.GetComponent<TerrainOp>());
        World.WakeScene();

        // Each failed wake logs one warning: first without the hoe, then with a hoe whose terrain
        // piece has no TerrainOp. Neither wake adds a piece.
        Assert.Equal(2, Output.Split("[Warning: Terrainer]").Length - 1);
        Assert.Single(World.Table.m_pieces);
    }

    [Fact]
    public void PiecesAreNamedInTheSelectedLanguage()
    {
        World.WakeScene();
        var localization = Localization.instance;
        Assert.Equal(("Level to height", "Level to height (square)"), (localization.Localize(ModLoc.RoundPieceToken), localization.Localize(ModLoc.SquarePieceToken)));
        Assert.StartsWith("Q/E picks the height", localization.Localize(ModLoc.DescToken));

        localization.SetLanguage("Russian");

        Assert.Equal(("Выровнять по высоте", "Выровнять по высоте (квадрат)"), (localization.Localize(ModLoc.RoundPieceToken), localization.Localize(ModLoc.SquarePieceToken)));
        Assert.StartsWith("Q/E выбирает высоту", localization.Localize(ModLoc.DescToken));
    }

    [Fact]
    public void ThePlayerWithTheHoeLearnsBothPiecesOnce()
    {
        Start();
        World.Frame();

        // The learned set holds exactly the two piece tokens and nothing else.
        Assert.True(Player.m_knownRecipes.SetEquals(new[] { ModLoc.RoundPieceToken, ModLoc.SquarePieceToken }));
        Assert.Equal(2, Output.Split("Known pieces:").Length - 1);
    }
}
