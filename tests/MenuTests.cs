/*
 * Drives the main menu and the save system end to end through typed commands. The tests cover the
 * menu buttons switching panels and ending the run, and a new world whose island is rebuilt the
 * same from its seed and saved under its name. They also cover a listed world loaded back with its
 * blocks, player and sun, quick save, quick load and saving on quit, and bad names or missing
 * saves being refused. Each test starts from the menu that GameTest's constructor boots in a fresh
 * temporary data folder, so saves from one test never reach another.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void MainMenuButtonsShowTheirPanelsAndQuitEndsTheRun()
    {
        Do("click NewWorldButton");
        Assert.True(Get("NewWorldPanel").activeSelf);
        Assert.False(Get("MainMenuPanel").activeSelf);
        // The seed field already holds six digits when the new world panel opens.
        Assert.Matches("^[0-9]{6}$", Get<TMP_InputField>("SeedInput").text);

        Do("click BackFromNewButton");
        Assert.True(Get("MainMenuPanel").activeSelf);
        Assert.False(Get("NewWorldPanel").activeSelf);

        Do("click LoadWorldButton");
        Assert.True(Get("LoadWorldPanel").activeSelf);
        // The fresh data folder has no saves, so the list's first child is a text saying so rather
        // than a world button.
        Assert.StartsWith("No saved worlds", Get<TMP_Text>("LoadWorldContent/0").text);

        Do("click BackFromLoadButton", "click QuitButton");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void NewWorldBuildsTheSeedsIslandUnderThePlayerAndSavesIt()
    {
        NewWorld("Alpha", 777);

        Assert.Equal("OutdoorsScene", SceneManager.GetActiveScene().name);
        Vector3[] island = Island();
        Transform player = Get("Player").transform;
        // ResetPlayerPosition moved the player from the scene's spawn above the island's centre.
        Assert.Equal(0f, player.position.x, 3);
        Assert.Equal(0f, player.position.z, 3);
        Assert.Contains(new Vector3(0, 50, 0), island);
        // The centre block sits at y 50 and the player stands 1.5 above it.
        Assert.Equal(51.5f, player.position.y, 2);

        var generator = Get<TerrainGenerator>("TerrainGenerator");
        generator.ClearTerrain();
        Engine.Step();
        generator.GenerateTerrainWithSeed(777);
        // Sorting both sides by their text makes the comparison ignore the order in which the
        // blocks were created, so only the set of positions must match.
        Assert.Equal(island.OrderBy(p => p.ToString()), Island().OrderBy(p => p.ToString()));

        // The test waits again before reading the file written under the world's name.
        Do("wait 4");
        GameData save = JsonUtility.FromJson<GameData>(File.ReadAllText(SaveFile("Alpha")));
        Assert.Equal("Alpha", save.worldName);
        Assert.Equal(777, save.worldSeed);

        // Installed where the user cannot write beside it, the game saves in the user's own data.
        System.Environment.SetEnvironmentVariable("GAME_DATA_PATH", "/sys/kernel");
        // With XDG_DATA_HOME pointed at the test's root, the fallback save is looked for at
        // Root/Game/Saves, which Dispose deletes with the rest of the root.
        System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", Root);
        try
        {
            // Booting again returns to the main menu so a second world can be made under the
            // changed paths.
            Scenes.Boot();
            NewWorld("Beta", 5);
            Do("wait 4");
            Assert.True(File.Exists(Path.Combine(Root, "Game", "Saves", "Beta.save")));
        }
        finally
        {
            // Only XDG_DATA_HOME is cleared, since GameTest's constructor sets GAME_DATA_PATH
            // afresh for every test.
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        }
    }

    [Fact]
    public void LoadingAWorldFromTheListRestoresItsIslandBlocksPlayerAndSun()
    {
        // The save holds one placed stone block, one broken cell at (0, 50, 1) and a sun at 120
        // degrees, each checked after loading; the W components of 1 make the player's and
        // camera's rotations the identity.
        var data = new GameData
        {
            worldName = "Saved",
            worldSeed = 31,
            playerData = new PlayerData { positionX = 1, positionY = 51.5f, positionZ = -1, rotationW = 1, cameraRotationW = 1 },
            placedBlocks = new System.Collections.Generic.List<BlockData>
            {
                new BlockData { positionX = 3, positionY = 55, positionZ = 3, blockType = "Stone" }
            },
            brokenBlocks = new System.Collections.Generic.List<SerializableVector3> { new SerializableVector3(new Vector3(0, 50, 1)) },
            sunData = new SunData { rotationX = 120 },
        };
        // A fresh root has no Saves folder, so it is made before the file is written.
        Directory.CreateDirectory(Path.GetDirectoryName(SaveFile("Saved")));
        File.WriteAllText(SaveFile("Saved"), JsonUtility.ToJson(data, true));

        Do("click LoadWorldButton");
        Assert.NotNull(Get("LoadWorldContent/WorldButton_Saved"));
        Do("click WorldButton_Saved", "wait 6");

        Assert.Equal("OutdoorsScene", SceneManager.GetActiveScene().name);
        Vector3[] island = Island();
        // The broken cell stays empty while its neighbour at (0, 50, 2) is still built, so only
        // the recorded block was removed.
        Assert.DoesNotContain(new Vector3(0, 50, 1), island);
        Assert.Contains(new Vector3(0, 50, 2), island);
        // Terrain blocks are children of the generator, so the one block without a parent is the
        // placed stone.
        BlockAttributes placed = Object.FindObjectsOfType<BlockAttributes>().Single(b => b.transform.parent == null);
        Assert.Equal("Stone", placed.blockName);
        Assert.Equal(new Vector3(3, 55, 3), placed.transform.position);
        Assert.True(Vector3.Distance(new Vector3(1, 51.5f, -1), Get("Player").transform.position) < 0.01f);
        // The sun turns on after loading, 3 degrees a second.
        Assert.InRange(Quaternion.Angle(Quaternion.Euler(120, 0, 0), Get("Sun").transform.rotation), 0f, 10f);
    }

    [Fact]
    public void QuickSaveQuickLoadAndQuittingSave()
    {
        NewWorld("Quick");
        WithoutNpcs();
        // The block in front is broken and its grass, picked up, is held in the hand; the new
        // world's own first save is done.
        Do("look 0 -42", "mouse 0 0.1", "mouse 0 0.1", "wait 4");
        // Deleting the file first makes sure the file read next is the one F5 writes.
        File.Delete(SaveFile("Quick"));
        Do("press F5");
        GameData save = JsonUtility.FromJson<GameData>(File.ReadAllText(SaveFile("Quick")));
        // The broken grass is only held, not placed, so the save has no placed blocks and exactly
        // one broken cell.
        Assert.Empty(save.placedBlocks);
        Assert.Equal(new Vector3(0, 50, 1), save.brokenBlocks.Single().ToVector3());

        // The dirt under it takes three hits.
        Do("mouse 0 0.1", "mouse 0 0.1", "mouse 0 0.1");
        // The dirt at (0, 49, 1) was broken after the quick save, so only loading that save can
        // bring it back, while (0, 50, 1) stays broken as saved.
        Assert.DoesNotContain(new Vector3(0, 49, 1), Island());
        Do("press F9", "wait 6");
        Assert.Contains(new Vector3(0, 49, 1), Island());
        Assert.DoesNotContain(new Vector3(0, 50, 1), Island());

        // The file is deleted again so only the save made on quitting can make it exist.
        File.Delete(SaveFile("Quick"));
        Do("quit");
        Assert.True(File.Exists(SaveFile("Quick")));
    }

    [Fact]
    public void NewWorldIsRefusedForAnEmptyInvalidOrTakenName()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(SaveFile("Taken")));
        // A file named Taken makes that name taken; its content is never loaded here.
        File.WriteAllText(SaveFile("Taken"), "{}");
        Do("click NewWorldButton");
        foreach (string name in new[] { "", "a/b", "Taken" })
        {
            // The text is set directly, so the empty name is tried as well as the two bad ones.
            Get<TMP_InputField>("WorldNameInput").text = name;
            Do("click CreateWorldButton", "wait 1");
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        }
        // The Taken file is the only one in Saves, so none of the refused names wrote a save.
        Assert.Single(Directory.GetFiles(Path.GetDirectoryName(SaveFile("Taken"))));
    }

    [Fact]
    public void ASeedThatIsNoNumberIsHashedAndAnEmptyOneDrawn()
    {
        var manager = Object.FindObjectOfType<SaveLoadManager>();
        Do("click NewWorldButton", "type WorldNameInput Words", "type SeedInput stone island", "click CreateWorldButton");
        // The words are no number, so the seed is string.GetHashCode of the text; that hash is
        // only stable within one process, which is why the test computes it in the same run.
        Assert.Equal("stone island".GetHashCode(), manager.currentWorldSeed);

        // The menu scene's own manager leaves again: one runs the game.
        Do("press Escape", "click QuitWithoutSaveButton", "wait 0.1");
        // The manager found before leaving the world is the same object after returning, and it is
        // the only one.
        Assert.Same(manager, Object.FindObjectsOfType<SaveLoadManager>().Single());
        Do("click NewWorldButton", "type WorldNameInput Empty");
        // Emptying the prefilled seed makes the manager draw one, which must lie between 100000
        // and 999999.
        Get<TMP_InputField>("SeedInput").text = "";
        Do("click CreateWorldButton");
        Assert.Equal("Empty", manager.currentWorldName);
        Assert.InRange(manager.currentWorldSeed, 100000, 999999);
    }

    [Fact]
    public void LoadingAWorldWithoutASaveFileLeavesTheGameWhereItWas()
    {
        var manager = Object.FindObjectOfType<SaveLoadManager>();
        // No file for "Missing" exists, so the load fails without leaving the menu, setting a
        // world name or leaving the loading panel shown.
        manager.LoadGame("Missing");
        Do("wait 1");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.Equal("", manager.currentWorldName);
        Assert.False(Get("LoadingPanel").activeSelf);
    }
}
