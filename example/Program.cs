// Starts the plug-in and plays the game's part, printing each job's result.
using System;
using System.Linq;
using Example;
using ExampleCallMethodMod;
using HarmonyLib;
using UnityEngine;

// Constructing World adds the plug-in before anything else exists, so this first line shows its
// state with no scene, terrain, hoe lookup or player in place.
var world = new World();
Console.WriteLine($"1. Loaded: Radius {Mod.Radius.Value}, HeightStep {Mod.HeightStep.Value}, HeightStepLarge {Mod.HeightStepLarge.Value}, RadiusStep {Mod.RadiusStep.Value}, ConsumeRocks {Mod.ConsumeRocks.Value}, RocksPerCubicMeter {Mod.RocksPerCubicMeter.Value}; CurrentRadius {Mod.CurrentRadius}");

// The network scene wakes before the hoe's pieces are listed. Each piece prints as its GameObject
// name and its Piece's m_name passed through Localize, which returns the text unchanged unless the
// word is known.
world.WakeScene();
Console.WriteLine("2-3. The hoe's pieces: " + string.Join(", ", world.Table.m_pieces.Select(piece => $"{piece.name} \"{Localization.instance.Localize(piece.GetComponent<Piece>().m_name)}\"")));

// Enter builds the zone, terrain and player and selects the piece named Mod.LevelPieceName. The
// empty Frame after it runs Player.Update once, and that call makes the placement ghost from that
// piece.
world.Enter();
world.Frame();
Console.WriteLine($"4. Known pieces: {string.Join(", ", world.Player.m_knownRecipes)}; ground {World.GroundHeight}, target height {Mod.TargetHeight}");

// World.Frame fixes deltaTime at 0.05 s, so six frames stand for 0.3 s of game time. The key set
// is replaced each frame, so Q must be passed every time to count as held throughout.
for (var frame = 0; frame < 6; frame++)
{
    world.Frame(null, 0f, KeyCode.Q);
}

Console.WriteLine($"5. Q held 6 frames (0.3 s): target height {Mod.TargetHeight}");
world.Frame(null, 0f, KeyCode.LeftControl, KeyCode.E);
Console.WriteLine($"5. Ctrl+E: target height {Mod.TargetHeight}");

world.Frame(null, 0.1f, KeyCode.LeftShift);
world.Frame(null, -0.05f, KeyCode.LeftShift, KeyCode.LeftControl);
// Each wheel value lasts one frame only, because Frame overwrites ZInput.m_scroll. This empty
// frame refreshes the ghost before its op radius and the scale of its TerrainerVisual child are
// read.
world.Frame();
// Player keeps the same ghost GameObject while the selected piece keeps its name, so centre below
// can be read from this reference. Once the square piece is selected a new ghost is made, which is
// why that later line looks the ghost up again.
var ghost = world.Player.m_placementGhost;
Console.WriteLine($"6. Shift+wheel up 2 steps, then Ctrl down 1: radius {Mod.CurrentRadius}, ghost's op {ghost.GetComponent<TerrainOp>().m_settings.m_levelRadius}, visual scale {ghost.transform.Find("TerrainerVisual").localScale}");

Console.Write("10. ");
world.DrawOverlay();

world.Frame("Attack");
var centre = ghost.transform.position;
// Update moves the ghost before it places, so centre is the placed spot. The ground is sampled
// there, 0.5 m inside the radius and 1 m outside it. A grid point no operation set falls back to
// World.GroundHeight.
Console.WriteLine($"7-8. Placed at {centre}: ground at the centre {World.Ground(centre)}, {Mod.CurrentRadius - 0.5f} m off {World.Ground(centre + new Vector3(Mod.CurrentRadius - 0.5f, 0f, 0f))}, {Mod.CurrentRadius + 1f} m off {World.Ground(centre + new Vector3(Mod.CurrentRadius + 1f, 0f, 0f))}");

world.Frame("Rotate");
Console.WriteLine($"5. R: target height {Mod.TargetHeight} (the ground under the player)");

// The config entry's Value is set directly, as a changed setting would be. Enter gave the player
// 20 stones, so the counts printed below start from that number.
Mod.ConsumeRocks.Value = true;
world.Frame(null, 0f, KeyCode.LeftControl, KeyCode.Q);
world.Frame(null, 0.05f, KeyCode.LeftShift, KeyCode.LeftControl);
world.Frame("Attack");
Console.WriteLine($"9. Radius {Mod.CurrentRadius}, height {Mod.TargetHeight}: stones left {world.Player.GetInventory().CountItems("$item_stone")}, ground at the centre {World.Ground(centre)}");
world.Frame(null, -0.05f, KeyCode.LeftShift, KeyCode.LeftControl);
world.Frame("Attack");
Console.WriteLine($"9. Radius {Mod.CurrentRadius}, height {Mod.TargetHeight}: stones left {world.Player.GetInventory().CountItems("$item_stone")}, ground at the centre {World.Ground(centre)}");

Mod.ConsumeRocks.Value = false;
// Select finds the piece by name and leaves nothing selected if none matches. The new name makes
// Player instantiate a fresh ghost.
world.Select(Mod.LevelPieceSquareName);
world.Frame(null, 0f, KeyCode.Q);
world.Frame("Attack");
// The corner lies 0.5 m in on both axes, so its distance from the centre is (r − 0.5)·√2. That
// exceeds r once r > 1.71; for example, r = 3 gives 3.54 m.
var corner = centre + new Vector3(Mod.CurrentRadius - 0.5f, 0f, Mod.CurrentRadius - 0.5f);
Console.WriteLine($"8. Square: ground at a corner {World.Ground(corner)}, visual scale {world.Player.m_placementGhost.transform.Find("Visual").localScale}");

// The language is switched on the shared Localization instance, so the second overlay draw runs
// under Russian with everything else unchanged.
Localization.instance.SetLanguage("Russian");
Console.Write("10. ");
world.DrawOverlay();

// Destroying the component rather than its GameObject removes only the plug-in and calls its
// OnDestroy. The next line asks Harmony whether anything is still patched under the plug-in's
// GUID.
UnityEngine.Object.Destroy(world.Mod);
Console.WriteLine($"1. Unloaded: patches left {Harmony.HasAnyPatches(Mod.PluginGuid)}");
