using System;
using System.IO;
using Example;
using UnityEngine;
using Xunit;

// Harmony patches are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

// Each test loads the plug-in into the example's world, reads what the host prints, and unloads it.
public abstract class GameTest : IDisposable
{
    private readonly TextWriter console = Console.Out;

    private readonly StringWriter output = new();

    protected GameTest()
    {
        // Captured before the World is built, so everything the host prints lands in Output.
        Console.SetOut(output);
        World = new World();
    }

    protected World World { get; }

    protected string Output => output.ToString();

    protected Player Player => World.Player;

    protected GameObject Ghost => Player.m_placementGhost;

    // The net scene wakes, the player enters with the round piece and plays its first frame.
    protected void Start(int stones = 20)
    {
        World.WakeScene();
        World.Enter(stones);
        World.Frame();
    }

    public void Dispose()
    {
        // Leaving the mode forgets the height, as between two games.
        if (Player != null)
        {
            Player.m_buildPieces = null;
            World.Frame();
        }

        // Destroying the plug-in removes its Harmony patches, so the next test starts on an
        // unpatched game.
        UnityEngine.Object.Destroy(World.Mod);
        Console.SetOut(console);
    }
}
