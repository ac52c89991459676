/*
 * Drives the height and radius controls through frames of simulated keys and wheel input, then
 * checks the target height, the radius and how the ghost follows them. Each test starts from the
 * ground height of 30 and the default radius of 4.
 */
using ExampleCallMethodMod;
using UnityEngine;
using Xunit;

namespace Tests;

public class HeightTests : GameTest
{
    [Fact]
    public void QRaisesTheGhostFromItsGroundRepeatingWhileHeld()
    {
        Start();
        Assert.Equal(30f, Mod.TargetHeight);

        // Four frames with Q held, then one without it, end at 30.5: two steps of the default 0.25
        // HeightStep, so holding the key repeats the step.
        for (var frame = 0; frame < 4; frame++)
        {
            World.Frame(null, 0f, KeyCode.Q);
        }

        World.Frame();
        Assert.Equal((30.5f, 30.5f), (Mod.TargetHeight, Ghost.transform.position.y));
    }

    [Fact]
    public void NothingMovesInTheBuildMenuCtrlStepsLargeShiftSnaps()
    {
        Start();
        // While the build menu is open, neither the wheel nor Shift with Q changes the height or
        // the radius.
        Hud.m_pieceSelectionVisible = true;
        World.Frame(null, 0.5f, KeyCode.Q, KeyCode.LeftShift);
        Hud.m_pieceSelectionVisible = false;
        Assert.Equal((30f, 4f), (Mod.TargetHeight, Mod.CurrentRadius));

        World.Frame(null, 0f, KeyCode.LeftControl, KeyCode.E);
        Assert.Equal(28f, Mod.TargetHeight);

        Mod.HeightStep.Value = 0.3f;
        World.Frame();
        World.Frame();
        // Shift snaps instead of stepping. From 28 with a step of 0.3, the next multiple above is
        // 94 × 0.3 = 28.2, where a plain step would give 28.3.
        World.Frame(null, 0f, KeyCode.LeftShift, KeyCode.Q);
        Assert.Equal(28.2f, Mod.TargetHeight, 4);
    }

    [Fact]
    public void RResetsToTheGroundAndLeavingTheModeForgetsTheHeight()
    {
        Start();
        World.Frame(null, 0f, KeyCode.Q);
        World.Frame("Rotate");
        Assert.Equal(30f, Mod.TargetHeight);

        Player.m_buildPieces = null;
        World.Frame();
        Assert.False(Mod.HasTargetHeight);
    }

    [Fact]
    public void ShiftWheelSetsTheRadiusClampedAndScalesTheGhost()
    {
        Start();
        // A wheel amount of 0.05 moves the radius by 0.5, or by 2 with Ctrl. Larger amounts stop
        // at the bounds of 16 and 1.
        World.Frame(null, 0.05f, KeyCode.LeftShift);
        World.Frame();
        Assert.Equal((4.5f, 4.5f, 4.5f, 4.5f), (Mod.CurrentRadius, Ghost.GetComponent<TerrainOp>().m_settings.m_levelRadius, Ghost.GetComponent<TerrainOp>().m_settings.m_paintRadius, World.Table.GetSelectedPiece().GetComponent<TerrainOp>().m_settings.m_levelRadius));
        Assert.Equal(new Vector3(4.5f, 1f, 4.5f), Ghost.transform.Find("TerrainerVisual").localScale);

        World.Frame(null, 0.05f, KeyCode.LeftShift, KeyCode.LeftControl);
        Assert.Equal(6.5f, Mod.CurrentRadius);
        World.Frame(null, 2f, KeyCode.LeftShift);
        Assert.Equal(16f, Mod.CurrentRadius);
        World.Frame(null, -1f, KeyCode.LeftShift, KeyCode.LeftControl);
        Assert.Equal(1f, Mod.CurrentRadius);

        // The square piece scales its Visual child instead, here to 1 on each axis at radius 1.
        World.Select(Mod.LevelPieceSquareName);
        World.Frame();
        Assert.Equal(new Vector3(1f, 1f, 1f), Ghost.transform.Find("Visual").localScale);
    }

    [Fact]
    public void TheOverlayShowsOnlyWithATargetHeightInTheSelectedLanguage()
    {
        World.WakeScene();
        World.Enter();
        World.DrawOverlay();
        Assert.DoesNotContain("[GUI]", Output);

        World.Frame();
        World.DrawOverlay();
        Localization.instance.SetLanguage("Russian");
        World.DrawOverlay();

        Assert.Contains("[GUI] Height: 30.00   Radius: 4.0\nQ/E — height", Output);
        Assert.Contains("[GUI] Высота: 30.00   Радиус: 4.0\nQ/E — высота", Output);
    }
}
