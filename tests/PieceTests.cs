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

        UnityEngine.Object.Destroy(World.Mod);

        Assert.False(Harmony.HasAnyPatches(Mod.PluginGuid));
    }
}
