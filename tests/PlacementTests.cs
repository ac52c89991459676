/*
 * Places the level pieces and checks the ground and the stones afterwards, reading terrain height
 * through the example world's Ground at a given x and z.
 */
using System;
using ExampleCallMethodMod;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Tests;

public class PlacementTests : GameTest
{
    private static float Ground(float x, float z) => Example.World.Ground(new Vector3(x, 0f, z));

    private int Stones => Player.GetInventory().CountItems("$item_stone");

    [Fact]
    public void AModPieceIsPlacedAtTheTargetHeight()
    {
        Start();
        World.Frame(null, 0f, KeyCode.Q);

        // PlacePiece is called through AccessTools reflection. The piece asked for at height 30
        // lands at the target height of 30.25.
        AccessTools.Method(typeof(Player), "PlacePiece").Invoke(Player, new object[] { World.Table.GetSelectedPiece(), new Vector3(0f, 30f, 5f), Quaternion.identity, true });

        Assert.Contains("Placed Terrainer_LevelToHeight at (0.00, 30.25, 5.00)", Output);
    }

    [Fact]
    public void PlacingLevelsTheGroundInTheRadiusToTheTargetHeight()
    {
        Start();
        World.Frame(null, 0f, KeyCode.Q);
        World.Frame("Attack");

        // Centred on x 0, z 5 with radius 4, points 0, 3.5 and 4 from the centre are levelled,
        // while (5, 5), 5 away, stays at 30.
        Assert.Equal((30.25f, 30.25f, 30.25f, 30f), (Ground(0f, 5f), Ground(3.5f, 5f), Ground(0f, 1f), Ground(5f, 5f)));
        Assert.Contains("Applied Terrainer_LevelToHeight: height=30.25, radius=4.00", Output);
    }

    [Fact]
    public void ATerrainWithoutANetViewRefusesModPiecesButNotTheGamesOwn()
    {
        Start();
        UnityEngine.Object.Destroy(World.Terrain.GetComponent<ZNetView>());

        // Without the terrain's ZNetView, the mod's operation throws, yet mud_road still raises
        // the ground at its point by 0.5.
        Assert.Throws<InvalidOperationException>(() => World.Terrain.ApplyOperation(World.Table.GetSelectedPiece().GetComponent<TerrainOp>()));

        World.Select("mud_road");
        World.Frame("Attack");
        Assert.Equal((30.5f, 30f), (Ground(0f, 5f), Ground(0f, 7.5f)));
    }

    [Fact]
    public void ARoundPieceTakesTheStonesForTheVolumeRaised()
    {
        Start();
        Mod.ConsumeRocks.Value = true;
        World.Frame(null, 0f, KeyCode.LeftControl, KeyCode.Q);
        World.Frame("Attack");

        // Ctrl+Q raises the target by 2 to 32. A circle of radius 4 that is 2 high holds about
        // 100.5 m³, and at 0.15 stones per m³ that is about 15 stones, leaving 5 of 20.
        Assert.Equal((5, 32f), (Stones, Ground(0f, 5f)));
    }

    [Fact]
    public void ASquarePieceWithTooFewStonesIsRefusedAndFreeWithoutConsumeRocks()
    {
        Start();
        Mod.ConsumeRocks.Value = true;
        World.Select(Mod.LevelPieceSquareName);
        World.Frame(null, 0f, KeyCode.LeftControl, KeyCode.Q);
        World.Frame("Attack");

        Assert.Contains("[Message Center] Stone: need 22, have 20", Output);
        Assert.DoesNotContain("Placed", Output);
        // The corner point (3.5, 8.5) lies about 4.95 from the centre, outside the round area, so
        // only the square piece changes it.
        Assert.Equal((20, 30f), (Stones, Ground(3.5f, 8.5f)));

        Mod.ConsumeRocks.Value = false;
        World.Frame("Attack");
        Assert.Equal((20, 32f), (Stones, Ground(3.5f, 8.5f)));
    }
}
