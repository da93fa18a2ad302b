// Boots the game as play/ does, into a temporary data folder, and drives it with typed commands.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine is one world: tests never run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    protected readonly string Root = Path.Combine(Path.GetTempPath(), "skyisland-" + Guid.NewGuid().ToString("N"));
    protected readonly StringWriter Log = new StringWriter();
    readonly TextWriter console = Console.Out;

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(Root, "Game_Data"));
        Console.SetOut(Log);
        Scenes.Boot();
        UnityEngine.Random.InitState(7);
    }

    public void Dispose()
    {
        Engine.Reset();
        Console.SetOut(console);
        Directory.Delete(Root, true);
    }

    protected string SaveFile(string world) => Path.Combine(Root, "Saves", world + ".save");

    protected static void Do(params string[] commands)
    {
        foreach (string command in commands) Commands.Run(command);
    }

    protected static GameObject Get(string path) => Commands.Find(path, false);
    protected static T Get<T>(string path) => Get(path).GetComponent<T>();

    /// <summary>Creates a world from the menu and waits until the player stands on its island.</summary>
    protected static void NewWorld(string name = "Test", int seed = 4242) =>
        Do("click NewWorldButton", $"type WorldNameInput {name}", $"type SeedInput {seed}", "click CreateWorldButton", "wait 4");

    /// <summary>The NPCs, children of their spawner, leave the world, so no one walks into the aim.</summary>
    protected static void WithoutNpcs() => Get("NPCSpawner").SetActive(false);

    /// <summary>The terrain blocks' grid positions.</summary>
    protected static Vector3[] Island() =>
        Get("TerrainGenerator").transform.Cast<Transform>().Select(t => t.position).ToArray();

    protected static GameObject Grass => Resources.Load<GameObject>("Grass");
    protected static SurvivalInventory Inventory => Get<SurvivalInventory>("Player");
    protected static InventorySlot Slot(string path) => Get<InventorySlot>(path);

    /// <summary>What was printed since the last call.</summary>
    protected string Output()
    {
        string text = Log.ToString();
        Log.GetStringBuilder().Clear();
        return text;
    }
}

static class Children
{
    /// <summary>The components of an object's children, in order.</summary>
    public static T[] GetComponentsInChildrenOf<T>(this GameObject go) =>
        go.transform.Cast<Transform>().Select(t => t.GetComponent<T>()).ToArray();
}
