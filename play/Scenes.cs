// The start: plays the part of Unity's scene files (MainMenu, OutdoorsScene) and prefab assets,
// building the objects in code. Art is blank placeholders with names.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Holds the scene builders and the prefabs they share. Boot makes the prefabs once into static
/// fields and registers MainMenu and Outdoors by scene name, so every load of OutdoorsScene reuses
/// the same prefab objects.
/// </summary>
public static class Scenes
{
    /// <summary>The player's own layer, left out of its ground, camera, aim and reach masks.</summary>
    public const int PlayerLayer = 8;
    /// <summary>
    /// The mask has every bit set except bit 8: 1 &lt;&lt; 8 is 256, and ~256 is -257. Handing it
    /// to the ground, camera, placement and interaction checks keeps rays and ground tests from
    /// hitting the player's own body.
    /// </summary>
    const int AllButPlayer = ~(1 << PlayerLayer);

    /// <summary>
    /// These are null until MakePrefabs runs, and Outdoors reads them when it builds its objects.
    /// </summary>
    static GameObject grass, dirt, stone, drop, slot, heart, npc;

    /// <summary>Boots an empty world: the prefabs, the scenes, then MainMenu.</summary>
    public static void Boot()
    {
        Engine.Reset();
        // MakePrefabs must run before any scene builder, because Outdoors wires these prefab
        // fields into its components.
        MakePrefabs();
        // Each key has to equal the name passed to SceneManager.LoadScene, whether here or in game
        // code, or that load finds no builder.
        Engine.Scenes["MainMenu"] = MainMenu;
        Engine.Scenes["OutdoorsScene"] = Outdoors;
        SceneManager.LoadScene("MainMenu");
        // One frame is run so the MainMenu load requested above takes place before the first typed
        // command is read.
        Engine.Step();
    }

    /// <summary>
    /// Passing false keeps the new object's local position at zero under its parent. With true, the
    /// child would keep its world position at the origin instead, which under a moved parent means
    /// a non-zero local offset.
    /// </summary>
    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// Returns the component rather than the new child, so callers reach the object through
    /// .gameObject.
    /// </summary>
    static T Add<T>(GameObject parent, string name) where T : Component => Child(parent, name).AddComponent<T>();
    /// <summary>
    /// Sprites and clips carry only a name, which is what Show prints for an image.
    /// </summary>
    static Sprite Art(string name) => new Sprite { name = name };
    static AudioClip Clip(string name) => new AudioClip { name = name };

    /// <summary>
    /// The Button sits on the same object as the Image and is given the button's name, so "click
    /// NAME" finds it. The label goes on a child called Text.
    /// </summary>
    static Button MakeButton(GameObject parent, string name, string label)
    {
        var image = Add<Image>(parent, name);
        Add<TextMeshProUGUI>(image.gameObject, "Text").text = label;
        return image.gameObject.AddComponent<Button>();
    }

    /// <summary>
    /// The input field goes on the image object itself, so "type NAME" finds it under the given
    /// name.
    /// </summary>
    static TMP_InputField MakeInput(GameObject parent, string name)
    {
        var image = Add<Image>(parent, name);
        return image.gameObject.AddComponent<TMP_InputField>();
    }

    static void MakePrefabs()
    {
        // The drop prefab is made first because Block stores it in every block's dropPrefab. Made
        // later, every block would drop nothing.
        drop = Engine.Prefab("ItemDrop");
        drop.AddComponent<Rigidbody>();
        drop.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
        drop.AddComponent<ItemDrop>();
        // A small solid child lets the drop rest on the ground; its own collider is a trigger.
        Add<BoxCollider>(drop, "Mesh").size = Vector3.one * 0.25f;

        // The attack power is half the destruction power: grass 10 health and 5 power gives 2.5
        // attack, and stone 30 health and 15 power gives 7.5.
        grass = Block("Grass", 10f, 5f);
        dirt = Block("Dirt", 15f, 8f);
        stone = Block("Stone", 30f, 15f);

        // An InventorySlot takes its icon, highlight and quantity text from three named children
        // of the slot.
        slot = Engine.Prefab("InventorySlot");
        slot.AddComponent<Image>();
        var inventorySlot = slot.AddComponent<InventorySlot>();
        inventorySlot.iconImage = Add<Image>(slot, "Icon");
        inventorySlot.highlightImage = Add<Image>(slot, "Highlight");
        inventorySlot.highlightImage.sprite = Art("SlotHighlight");
        inventorySlot.quantityText = Add<TextMeshProUGUI>(slot, "Quantity");

        heart = Engine.Prefab("Heart");
        var heartUI = heart.AddComponent<HeartUI>();
        // HeartUI's fields are private, so they are set by name through Engine.SetField, and each
        // string must match the field's name in HeartUI.
        Engine.SetField(heartUI, "heartImage", heart.AddComponent<Image>());
        Engine.SetField(heartUI, "fullHeartSprite", Art("HeartFull"));
        Engine.SetField(heartUI, "emptyHeartSprite", Art("HeartEmpty"));

        npc = Engine.Prefab("NPC");
        npc.AddComponent<Rigidbody>();
        // The origin is at the NPC's feet.
        var body = npc.AddComponent<BoxCollider>();
        // With a height of 1.8 and its centre at 0.9, the box spans y 0 to 1.8, so its bottom is
        // at the origin.
        body.center = new Vector3(0, 0.9f, 0);
        body.size = new Vector3(0.8f, 1.8f, 0.8f);
        npc.AddComponent<Animator>();
        npc.AddComponent<NPCAI>();
    }

    static GameObject Block(string name, float health, float power)
    {
        var block = Engine.Prefab(name);
        block.AddComponent<BoxCollider>().size = Vector3.one;
        var attributes = block.AddComponent<BlockAttributes>();
        attributes.blockName = name;
        attributes.itemIcon = Art(name + "Icon");
        attributes.maxHealth = health;
        attributes.destructionPower = power;
        attributes.attackPower = power / 2f;
        attributes.dropPrefab = drop;
        attributes.dropCount = 1;
        attributes.maxStackSize = 64;
        // The prefab is registered under the same string as blockName, so a lookup by a block's
        // name finds its prefab.
        Resources.Add(name, block);
        return block;
    }

    static void MainMenu()
    {
        // The first one lives on through every scene load.
        var manager = new GameObject("SaveLoadManager").AddComponent<SaveLoadManager>();
        // The panel is a child of the manager, so it stays with the manager across scene loads.
        manager.loadingPanel = Child(manager.gameObject, "LoadingPanel");
        manager.loadingPanel.AddComponent<Image>();

        var canvas = new GameObject("Canvas");
        canvas.AddComponent<Canvas>();
        var menu = canvas.AddComponent<MainMenuManager>();

        menu.mainMenuPanel = Add<Image>(canvas, "MainMenuPanel").gameObject;
        menu.newWorldButton = MakeButton(menu.mainMenuPanel, "NewWorldButton", "New World");
        menu.loadWorldButton = MakeButton(menu.mainMenuPanel, "LoadWorldButton", "Load World");
        menu.quitButton = MakeButton(menu.mainMenuPanel, "QuitButton", "Quit");

        menu.newWorldPanel = Add<Image>(canvas, "NewWorldPanel").gameObject;
        menu.worldNameInput = MakeInput(menu.newWorldPanel, "WorldNameInput");
        menu.seedInput = MakeInput(menu.newWorldPanel, "SeedInput");
        menu.createWorldButton = MakeButton(menu.newWorldPanel, "CreateWorldButton", "Create World");
        menu.backFromNewButton = MakeButton(menu.newWorldPanel, "BackFromNewButton", "Back");

        menu.loadWorldPanel = Add<Image>(canvas, "LoadWorldPanel").gameObject;
        // A bare transform with no image, used as the parent under which the load-world list is
        // filled.
        menu.loadWorldContent = Child(menu.loadWorldPanel, "LoadWorldContent").transform;
        menu.backFromLoadButton = MakeButton(menu.loadWorldPanel, "BackFromLoadButton", "Back");

        Add<TextMeshProUGUI>(canvas, "VersionText").gameObject.AddComponent<AutoSetVersionTMP>();
    }

    static void Outdoors()
    {
        // generateOnStart is left on, but TerrainGenerator waits a frame before reading it. In
        // that frame SaveLoadManager can turn it off and build the island from a saved seed
        // instead.
        var terrain = new GameObject("TerrainGenerator").AddComponent<TerrainGenerator>();
        terrain.grassBlock = grass;
        terrain.dirtBlock = dirt;
        terrain.stoneBlock = stone;
        terrain.generateOnStart = true;

        var hud = new GameObject("HUD");
        var hudCanvas = hud.AddComponent<Canvas>();
        var hotbar = Child(hud, "HotbarGrid");
        var inventoryPanel = Add<Image>(hud, "InventoryPanel").gameObject;
        var inventoryGrid = Child(inventoryPanel, "InventoryGrid");
        var selectedItemText = Add<TextMeshProUGUI>(hud, "SelectedItemText");
        var hearts = Child(hud, "Hearts");
        var debugText = Add<TextMeshProUGUI>(hud, "DebugText");
        var skinPanel = Add<Image>(hud, "SkinPanel").gameObject;
        var pausePanel = Add<Image>(hud, "PauseMenuPanel").gameObject;

        // At (5, 70, 5) the player starts above any block: that column lies about 7.07 from the
        // centre, so its top is 50 plus a rounded sum of a sine and a cosine, at most 52.
        var player = new GameObject("Player") { tag = "Player", layer = PlayerLayer };
        player.transform.position = new Vector3(5, 70, 5);
        var camera = Add<Camera>(player, "PlayerCamera");
        // MainCamera is the tag Unity's Camera.main looks for.
        camera.gameObject.tag = "MainCamera";
        var holder = Child(camera.gameObject, "EquippedItemHolder");
        // The held item sits to the right of, below and in front of the camera, and it turns with
        // the camera.
        holder.transform.localPosition = new Vector3(0.6f, -0.5f, 1f);

        var controller = player.AddComponent<FirstPersonController>();
        controller.playerCamera = camera.transform;
        controller.groundMask = AllButPlayer;
        controller.cameraCollisionMask = AllButPlayer;
        // Each array holds one clip, so every walk, run or jump step plays the same sound.
        controller.defaultFootstepSounds = ScriptableObject.CreateInstance<FootstepSoundCollection>();
        controller.defaultFootstepSounds.walkSounds = new[] { Clip("FootstepWalk") };
        controller.defaultFootstepSounds.runSounds = new[] { Clip("FootstepRun") };
        controller.defaultFootstepSounds.jumpSounds = new[] { Clip("JumpLand") };

        var inventory = player.AddComponent<SurvivalInventory>();
        inventory.inventoryPanel = inventoryPanel;
        inventory.inventoryGrid = inventoryGrid.transform;
        inventory.hotbarGrid = hotbar.transform;
        inventory.slotPrefab = slot;
        inventory.equippedItemHolder = holder.transform;
        inventory.selectedItemText = selectedItemText;
        inventory.pickupSound = Clip("Pickup");
        inventory.equipSound = Clip("Equip");

        var placer = player.AddComponent<SurvivalBlockPlacer>();
        Engine.SetField(placer, "playerCamera", camera);
        Engine.SetField(placer, "inventory", inventory);
        Engine.SetField(placer, "placementLayerMask", (LayerMask)AllButPlayer);
        Engine.SetField(placer, "placeSound", Clip("BlockPlace"));
        Engine.SetField(placer, "breakSound", Clip("BlockBreak"));
        Engine.SetField(placer, "hitSound", Clip("BlockHit"));

        var health = player.AddComponent<PlayerHealth>();
        Engine.SetField(health, "heartsContainer", hearts.transform);
        Engine.SetField(health, "heartPrefab", heart);

        var interaction = player.AddComponent<PlayerInteraction>();
        interaction.playerCamera = camera;
        interaction.interactionLayerMask = AllButPlayer;

        var skins = player.AddComponent<PlayerSkinSelector>();
        skins.targetRenderer = Add<SkinnedMeshRenderer>(player, "Model");
        skins.targetRenderer.material = new Material { name = "DefaultSkin" };
        skins.skinPanel = skinPanel;
        foreach (string skin in new[] { "Default", "Red", "Blue" })
        {
            // Each skin gets its own button, named SkinButton_ plus the skin name, for the click
            // command.
            skins.skins.Add(new PlayerSkinSelector.Skin
            {
                skinName = skin,
                material = new Material { name = skin + "Skin" },
                button = MakeButton(skinPanel, "SkinButton_" + skin, skin)
            });
        }

        new GameObject("Sun").AddComponent<Light>().gameObject.AddComponent<DayNightCycle>();
        new GameObject("DiscoLight").AddComponent<DiscoLight>();

        // TerrainGenerator calls OnTerrainGenerated on the NPCSpawner it finds after building, so
        // the spawner must be in the scene by then. The one-frame wait lets this spawner, built
        // after the terrain object, be found.
        var spawner = new GameObject("NPCSpawner").AddComponent<NPCSpawner>();
        Engine.SetField(spawner, "npcTypes", new List<NPCSpawner.NPCData>
        {
            new NPCSpawner.NPCData { npcPrefab = npc, minCount = 1, maxCount = 3 }
        });

        // The door stands on the flat centre of the island, two blocks from the spawn.
        var door = new GameObject("Door");
        // The column at x 2, z 0 is 2 from the centre, inside the plateau of radius 3, so its top
        // block is at y 50 and reaches 50.5. The door's box, 3 tall and centred at 52, spans 50.5
        // to 53.5 and so rests exactly on that block.
        door.transform.position = new Vector3(2f, 52f, 0f);
        var doorCollider = door.AddComponent<BoxCollider>();
        doorCollider.size = new Vector3(0.2f, 3f, 1f);
        var doorScript = door.AddComponent<Door>();
        Engine.SetField(doorScript, "audioSource", door.AddComponent<AudioSource>());
        Engine.SetField(doorScript, "openSound", Clip("DoorOpen"));
        Engine.SetField(doorScript, "closeSound", Clip("DoorClose"));

        var rotator = new GameObject("Rotator");
        rotator.transform.position = new Vector3(0, 58f, 8f);
        rotator.AddComponent<AdvancedRotator>();

        // The profile holds the two effects the toggle switches, and the toggle is pointed at this
        // same volume.
        var volume = new GameObject("PostProcessVolume").AddComponent<Volume>();
        volume.profile = ScriptableObject.CreateInstance<VolumeProfile>();
        volume.profile.Add<ScreenSpaceReflection>();
        volume.profile.Add<ScreenSpaceGlobalIllumination>();
        volume.gameObject.AddComponent<TogglePostProcessingEffects>().targetVolume = volume;

        new GameObject("DebugScreen").AddComponent<DebugScreen>().debugText = debugText;

        // Each button gets its own name under PauseMenuPanel, so "click" can reach it.
        var pause = new GameObject("PauseMenu").AddComponent<PauseMenuManager>();
        pause.pauseMenuPanel = pausePanel;
        pause.resumeButton = MakeButton(pausePanel, "ResumeButton", "Resume");
        pause.saveButton = MakeButton(pausePanel, "SaveButton", "Save");
        pause.saveAndQuitButton = MakeButton(pausePanel, "SaveAndQuitButton", "Save and Quit");
        pause.quitWithoutSaveButton = MakeButton(pausePanel, "QuitWithoutSaveButton", "Quit without Saving");
        pause.statusText = Add<TextMeshProUGUI>(pausePanel, "StatusText");

        // On HUD itself it would switch itself off for good.
        new GameObject("CanvasToggle").AddComponent<CanvasToggle>().targetCanvas = hudCanvas;
        // Each of these objects stands alone at the scene root and holds only its one component.
        new GameObject("ScreenshotTaker").AddComponent<ScreenshotTaker>().screenshotSound = Clip("Shutter");
        new GameObject("ScreenshotCamera").AddComponent<CameraScreenshot>();
    }
}
