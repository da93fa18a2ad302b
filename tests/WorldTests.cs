/*
 * Drives the game through scenes, menu clicks and key presses, and checks what the player sees and
 * what lands on disk. Tests build worlds with NewWorld or the menu buttons, advance time with Do
 * waits or Engine.Step, and then read scene objects, UI text, files under Root, and the private
 * NPCAI members they reach by reflection. Version feeds both the version label check and the
 * screenshot file name pattern, and PngSize reads image dimensions straight from the written
 * files.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class WorldTests : GameTest
{
    static string Version => typeof(MainMenuManager).Assembly.GetName().Version.ToString(3);

    static (int width, int height) PngSize(string file)
    {
        // Checks the first four bytes against the expected header, then reads width and height
        // from the fixed offsets 16 and 20.
        byte[] png = File.ReadAllBytes(file);
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));
        // At joins four bytes with the most significant first: bytes 0, 0, 7, 128 give 7 * 256 +
        // 128 = 1920.
        int At(int i) => png[i] << 24 | png[i + 1] << 16 | png[i + 2] << 8 | png[i + 3];
        return (At(16), At(20));
    }

    [Fact]
    public void VersionTextShowsTheBuildsVersion()
    {
        Assert.Equal("Version " + Version, Get<TMP_Text>("VersionText").text);
    }

    [Fact]
    public void PauseStopsTimeAndItsButtonsResumeSaveAndQuit()
    {
        NewWorld("Paused");
        var controller = Get<FirstPersonController>("Player");
        Do("press Escape");
        // Time.time is captured after the pause, so the one-second wait shows that it does not
        // advance.
        float time = Time.time;
        Do("wait 1");
        Assert.Equal(time, Time.time);
        Assert.True(Get("PauseMenuPanel").activeSelf);
        Assert.False(controller.enabled);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        Do("click ResumeButton");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Get("PauseMenuPanel").activeSelf);
        Assert.True(controller.enabled);

        Do("wait 3", "press Escape");
        // The save file is deleted first, so its presence afterwards proves this click wrote it.
        File.Delete(SaveFile("Paused"));
        Do("click SaveButton", "wait 0.5");
        Assert.Equal("Game saved successfully!", Get<TMP_Text>("StatusText").text);
        Assert.True(File.Exists(SaveFile("Paused")));

        // A save that cannot be written says so, and Save and Quit then stays in the game.
        File.Delete(SaveFile("Paused"));
        // A directory at the save file's path makes the write fail.
        Directory.CreateDirectory(SaveFile("Paused"));
        Do("wait 1", "click SaveButton", "wait 0.5");
        Assert.Equal("Failed to save game!", Get<TMP_Text>("StatusText").text);
        Do("wait 1", "click SaveAndQuitButton", "wait 1.5");
        Assert.Equal("Failed to save game!", Get<TMP_Text>("StatusText").text);
        Assert.Equal("OutdoorsScene", SceneManager.GetActiveScene().name);
        // With the directory gone, the next Save and Quit can write the file and reach MainMenu.
        Directory.Delete(SaveFile("Paused"));

        Do("wait 1", "click SaveAndQuitButton", "wait 1.5");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.True(File.Exists(SaveFile("Paused")));

        NewWorld("Unsaved");
        Do("press Escape", "click QuitWithoutSaveButton", "wait 5");
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Assert.False(File.Exists(SaveFile("Unsaved")));
    }

    [Fact]
    public void HealthChangesTheHeartsAndFiresItsEvents()
    {
        NewWorld();
        var health = Get<PlayerHealth>("Player");
        int damaged = 0, healed = 0, changed = 0;
        health.OnDamageTaken += () => damaged++;
        health.OnHealed += () => healed++;
        health.OnHealthChanged += (current, max) => changed = current;
        int FullHearts() => Get("Hearts").GetComponentsInChildrenOf<Image>().Count(i => i.sprite.name == "HeartFull");

        // The test hook takes one point off, which leaves 9 full hearts and counts as the first
        // damage event.
        Do("call Player PlayerHealth TestTakeDamage");
        Assert.Equal(9, FullHearts());
        health.TakeDamage(3);
        Assert.Equal(6, FullHearts());
        // The hook plus TakeDamage(3) make two damage events, and OnHealthChanged last reported 6.
        Assert.Equal((2, 6), (damaged, changed));

        health.Heal(2);
        Assert.Equal(8, FullHearts());
        // Healing 2 from 6 gives 8 and a single OnHealed.
        Assert.Equal((1, 8), (healed, changed));

        health.SetHealth(2);
        Assert.Equal(2, FullHearts());
        Assert.Equal("HeartEmpty", Get<Image>("Hearts/9").sprite.name);
        // SetHealth also reports through OnHealthChanged, and the last heart, Hearts/9, now shows
        // empty.
        Assert.Equal(2, changed);

        // Hearts 6 and 7 changed twice within a pulse; once it ends, no heart is left larger.
        Do("wait 1");
        Assert.All(Get("Hearts").GetComponentsInChildrenOf<Transform>(), heart => Assert.Equal(Vector3.one, heart.localScale));
    }

    [Fact]
    public void EOpensTheDoorInReachAndClosesItAgain()
    {
        NewWorld();
        WithoutNpcs();
        Transform door = Get("Door").transform;
        // Turning 90 degrees right faces the door, two blocks away.
        Do("look 54 0", "press E", "wait 1");
        Assert.Equal(90f, door.eulerAngles.y, 1);
        // Once the door is open, the prompt offers to close it, so the second E swings it back to
        // 0.
        Assert.Equal("Close Door", Get<Door>("Door").GetInteractionText());
        Do("press E", "wait 1");
        Assert.Equal(0f, door.eulerAngles.y, 1);
    }

    [Fact]
    public void NpcsStandOnTheIslandWithinTheCapAndWander()
    {
        // Some walk off the island's edge later: a jump near the edge skips the ledge checks, and
        // a turn's arc can reach farther than the ledge rays look ahead.
        Do("click NewWorldButton", "type WorldNameInput Walkers", "click CreateWorldButton", "wait 0.5");
        // They arrive as soon as the island is built, before the spawner's own first round.
        Assert.NotEmpty(Object.FindObjectsOfType<NPCAI>());
        Do("wait 1.5");
        NPCAI[] npcs = Object.FindObjectsOfType<NPCAI>();
        // After 2 seconds there is at least one NPC and no more than five.
        Assert.InRange(npcs.Length, 1, 5);
        foreach (NPCAI npc in npcs)
        {
            // Standing, or in a hop over a step: the island is under its feet.
            Assert.True(Physics.Raycast(npc.transform.position + Vector3.up * 0.5f, Vector3.down, out RaycastHit hit, 2f));
            Assert.True(hit.transform.IsChildOf(Get("TerrainGenerator").transform));
        }
        Vector3[] before = npcs.Select(n => n.transform.position).ToArray();
        Do("wait 1");
        // IndexOf pairs each NPC with its earlier position, and at least one must have moved more
        // than one unit in the second.
        Assert.Contains(npcs, n => Vector3.Distance(n.transform.position, before[System.Array.IndexOf(npcs, n)]) > 1f);

        // A new heading that points behind the NPC is kept by the checks that follow, so it turns
        // one way.
        NPCAI ai = npcs[0];
        // Private methods and fields of the first NPC are reached by reflection.
        object Call(string method) => typeof(NPCAI).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ai, null);
        FieldInfo heading = typeof(NPCAI).GetField("movementDirection", BindingFlags.NonPublic | BindingFlags.Instance);
        Call("ChangeDirection");
        Vector3 turn = (Vector3)heading.GetValue(ai);
        Call("ChangeDirection");
        Assert.Equal(turn, heading.GetValue(ai));

        // An obstacle is measured to its top: one under the high ray but taller than a jump is not
        // jumped, a one-block step is.
        ai.transform.position = new Vector3(0, 50.5f, -2.5f);
        ai.transform.rotation = Quaternion.identity;
        var wall = new GameObject("Wall").AddComponent<BoxCollider>();
        // The NPC stands at z -2.5 facing +z, so each 1-deep wall centred at z -1.5 spans -2 to
        // -1. This wall, 1.8 tall at y 51.4, runs from 50.5 to 52.3, while the later one, 1 tall
        // at y 51, reaches only 51.5.
        wall.size = new Vector3(1, 1.8f, 1);
        wall.transform.position = new Vector3(0, 51.4f, -1.5f);
        Assert.False((bool)Call("IsObstacleJumpable"));
        wall.size = Vector3.one;
        wall.transform.position = new Vector3(0, 51f, -1.5f);
        Assert.True((bool)Call("IsObstacleJumpable"));

        // The spawner's rounds, one each 5 seconds, replace NPCs that are gone, again and again.
        for (int round = 0; round < 3; round++)
        {
            foreach (NPCAI npc in Object.FindObjectsOfType<NPCAI>()) Object.Destroy(npc.gameObject);
            // 5.5 seconds covers at least one 5-second spawner round after every NPC is destroyed.
            Do("wait 5.5");
            Assert.NotEmpty(Object.FindObjectsOfType<NPCAI>());
        }
    }

    [Fact]
    public void F3ShowsAndHidesTheDebugOverlay()
    {
        NewWorld();
        Do("press F3");
        string text = Get<TMP_Text>("DebugText").text;
        Assert.True(Get("DebugText").activeSelf);
        // The first press shows the overlay with the frame rate, the position and a controls list.
        Assert.Contains("FPS: 60.0", text);
        Assert.Contains("X: 0.00", text);
        Assert.Contains("=== CONTROLS ===", text);
        Do("press F3");
        Assert.False(Get("DebugText").activeSelf);
    }

    [Fact]
    public void ScreenshotsAreWrittenBesideAndInsideTheDataFolder()
    {
        NewWorld();
        Do("press F2");
        // Single() requires exactly one file in each screenshot folder.
        string shot = Directory.GetFiles(Path.Combine(Root, "Screenshots")).Single();
        // {{4}} is an escaped brace in the interpolated string and gives the regex \d{4}; the
        // remaining digit groups are the date and time fields.
        Assert.Matches($@"^Terra_v{Version}_\d{{4}}-\d\d-\d\d_\d\d-\d\d-\d\d\.png$", Path.GetFileName(shot));
        Assert.Equal((1920, 1080), PngSize(shot));

        Do("call ScreenshotCamera CameraScreenshot TakeScreenshot");
        shot = Directory.GetFiles(Path.Combine(Root, "Game_Data", "Screenshots")).Single();
        Assert.StartsWith("Screenshot_", Path.GetFileName(shot));
        // The camera's own capture is 256 by 256 and is written under Game_Data instead.
        Assert.Equal((256, 256), PngSize(shot));
    }

    [Fact]
    public void TheSunTurnsAndDimsAndTheDiscoLightChangesColour()
    {
        NewWorld();
        Transform sun = Get("Sun").transform;
        Quaternion start = sun.rotation;
        Do("wait 10");
        // 360 degrees in the day's 120 seconds.
        Assert.InRange(Quaternion.Angle(start, sun.rotation), 29f, 31f);

        var light = Get<Light>("Sun");
        sun.rotation = Quaternion.Euler(90, 0, 0);
        Engine.Step();
        // A rotation of 90 on X gives nearly full intensity and -90 gives zero, each read after
        // one frame.
        Assert.True(light.intensity > 0.99f);
        sun.rotation = Quaternion.Euler(-90, 0, 0);
        Engine.Step();
        Assert.Equal(0f, light.intensity);

        Color colour = Get<Light>("DiscoLight").color;
        Do("wait 1");
        Assert.NotEqual(colour, Get<Light>("DiscoLight").color);
    }

    [Fact]
    public void ISkinButtonsDressThePlayer()
    {
        NewWorld();
        Do("press I");
        Assert.True(Get("SkinPanel").activeSelf);
        // The skin panel disables the player's controller while it is open.
        Assert.False(Get<FirstPersonController>("Player").enabled);
        Do("click SkinButton_Red");
        Assert.Equal("RedSkin", Get<SkinnedMeshRenderer>("Model").material.name);
    }

    [Fact]
    public void F1HidesAndShowsTheHud()
    {
        NewWorld();
        Do("press F1");
        Assert.False(Get("HUD").activeSelf);
        Do("press F1");
        Assert.True(Get("HUD").activeSelf);

        // A toggle on the canvas's own object switches the canvas and stays on to switch it back.
        var own = new GameObject("OwnCanvas");
        var canvas = own.AddComponent<Canvas>();
        own.AddComponent<CanvasToggle>().toggleKey = KeyCode.F4;
        Do("press F4");
        Assert.False(canvas.enabled);
        Do("press F4");
        Assert.True(canvas.enabled);
    }

    [Fact]
    public void TheRotatorTurnsSwingsAndObeysItsCalls()
    {
        NewWorld();
        Transform rotator = Get("Rotator").transform;
        Quaternion start = rotator.rotation;
        Do("wait 0.5");
        // Turning 44 to 47 degrees in half a second is about 90 degrees per second.
        Assert.InRange(Quaternion.Angle(start, rotator.rotation), 44f, 47f);

        Do("call Rotator AdvancedRotator StopRotation");
        start = rotator.rotation;
        Do("wait 0.5");
        Assert.Equal(start, rotator.rotation);
        // Toggling on, waiting and toggling off again leaves the rotator turned away from where it
        // stopped.
        Do("call Rotator AdvancedRotator ToggleRotation", "wait 0.5", "call Rotator AdvancedRotator ToggleRotation");
        Assert.NotEqual(start, rotator.rotation);
        start = rotator.rotation;
        Do("call Rotator AdvancedRotator StartRotation");
        Assert.NotEqual(start, rotator.rotation);

        var swing = Get<AdvancedRotator>("Rotator");
        swing.rotationMode = AdvancedRotator.RotationMode.PingPong;
        swing.maxAngle = 30f;
        float low = 0, high = 0;
        for (int i = 0; i < 120; i++)
        {
            Engine.Step();
            // localEulerAngles.y runs from 0 to 360, so values above 180 are shifted down: 330
            // becomes -30.
            float y = rotator.localEulerAngles.y > 180 ? rotator.localEulerAngles.y - 360 : rotator.localEulerAngles.y;
            low = Mathf.Min(low, y);
            high = Mathf.Max(high, y);
        }
        // Precision 1 compares to one decimal place, so within 120 steps the swing reaches both
        // ends of the 30-degree limit.
        Assert.Equal(30f, high, 1);
        Assert.Equal(-30f, low, 1);
    }

    [Fact]
    public void AlphaKeysToggleTheEffectsThatStartOff()
    {
        NewWorld();
        VolumeProfile profile = Get<Volume>("PostProcessVolume").profile;
        profile.TryGet(out ScreenSpaceReflection reflections);
        // Global illumination is found by type among the profile's components, and Single requires
        // exactly one.
        VolumeComponent illumination = profile.components.OfType<ScreenSpaceGlobalIllumination>().Single();
        Assert.False(reflections.active);
        Assert.False(illumination.active);
        Do("press Alpha1");
        Assert.True(reflections.active);
        Do("press Alpha2");
        Assert.True(illumination.active);
        // A second Alpha1 switches reflections back off.
        Do("press Alpha1");
        Assert.False(reflections.active);
    }
}
