using System.IO;
using System.Linq;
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
        byte[] png = File.ReadAllBytes(file);
        Assert.Equal(new byte[] { 137, 80, 78, 71 }, png.Take(4));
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
        File.Delete(SaveFile("Paused"));
        Do("click SaveButton", "wait 0.5");
        Assert.Equal("Game saved successfully!", Get<TMP_Text>("StatusText").text);
        Assert.True(File.Exists(SaveFile("Paused")));

        File.Delete(SaveFile("Paused"));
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

        Do("call Player PlayerHealth TestTakeDamage");
        Assert.Equal(9, FullHearts());
        health.TakeDamage(3);
        Assert.Equal(6, FullHearts());
        Assert.Equal((2, 6), (damaged, changed));

        health.Heal(2);
        Assert.Equal(8, FullHearts());
        Assert.Equal((1, 8), (healed, changed));

        health.SetHealth(2);
        Assert.Equal(2, FullHearts());
        Assert.Equal("HeartEmpty", Get<Image>("Hearts/9").sprite.name);
        Assert.Equal(2, changed);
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
        Assert.Equal("Close Door", Get<Door>("Door").GetInteractionText());
        Do("press E", "wait 1");
        Assert.Equal(0f, door.eulerAngles.y, 1);
    }

    [Fact]
    public void NpcsStandOnTheIslandWithinTheCapAndWander()
    {
        // Some walk off the island's edge later: the AI picks a new heading on every physics
        // step while its ledge rays miss, and its turns cancel out.
        Do("click NewWorldButton", "type WorldNameInput Walkers", "click CreateWorldButton", "wait 0.5");
        // They arrive as soon as the island is built, before the spawner's own first round.
        Assert.NotEmpty(Object.FindObjectsOfType<NPCAI>());
        Do("wait 1.5");
        NPCAI[] npcs = Object.FindObjectsOfType<NPCAI>();
        Assert.InRange(npcs.Length, 1, 5);
        foreach (NPCAI npc in npcs)
        {
            // Standing, or in a hop over a step: the island is under its feet.
            Assert.True(Physics.Raycast(npc.transform.position + Vector3.up * 0.5f, Vector3.down, out RaycastHit hit, 2f));
            Assert.True(hit.transform.IsChildOf(Get("TerrainGenerator").transform));
        }
        Vector3[] before = npcs.Select(n => n.transform.position).ToArray();
        Do("wait 1");
        Assert.Contains(npcs, n => Vector3.Distance(n.transform.position, before[System.Array.IndexOf(npcs, n)]) > 1f);
    }

    [Fact]
    public void F3ShowsAndHidesTheDebugOverlay()
    {
        NewWorld();
        Do("press F3");
        string text = Get<TMP_Text>("DebugText").text;
        Assert.True(Get("DebugText").activeSelf);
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
        string shot = Directory.GetFiles(Path.Combine(Root, "Screenshots")).Single();
        Assert.Matches($@"^Terra_v{Version}_\d{{4}}-\d\d-\d\d_\d\d-\d\d-\d\d\.png$", Path.GetFileName(shot));
        Assert.Equal((1920, 1080), PngSize(shot));

        Do("call ScreenshotCamera CameraScreenshot TakeScreenshot");
        shot = Directory.GetFiles(Path.Combine(Root, "Game_Data", "Screenshots")).Single();
        Assert.StartsWith("Screenshot_", Path.GetFileName(shot));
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
    }

    [Fact]
    public void TheRotatorTurnsSwingsAndObeysItsCalls()
    {
        NewWorld();
        Transform rotator = Get("Rotator").transform;
        Quaternion start = rotator.rotation;
        Do("wait 0.5");
        Assert.InRange(Quaternion.Angle(start, rotator.rotation), 44f, 47f);

        Do("call Rotator AdvancedRotator StopRotation");
        start = rotator.rotation;
        Do("wait 0.5");
        Assert.Equal(start, rotator.rotation);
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
            float y = rotator.localEulerAngles.y > 180 ? rotator.localEulerAngles.y - 360 : rotator.localEulerAngles.y;
            low = Mathf.Min(low, y);
            high = Mathf.Max(high, y);
        }
        Assert.Equal(30f, high, 1);
        Assert.Equal(-30f, low, 1);
    }

    [Fact]
    public void AlphaKeysToggleTheEffectsThatStartOff()
    {
        NewWorld();
        VolumeProfile profile = Get<Volume>("PostProcessVolume").profile;
        profile.TryGet(out ScreenSpaceReflection reflections);
        VolumeComponent illumination = profile.components.OfType<ScreenSpaceGlobalIllumination>().Single();
        Assert.False(reflections.active);
        Assert.False(illumination.active);
        Do("press Alpha1");
        Assert.True(reflections.active);
        Do("press Alpha2");
        Assert.True(illumination.active);
        Do("press Alpha1");
        Assert.False(reflections.active);
    }
}
