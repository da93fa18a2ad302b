/*
 * Checks the player in a freshly made world: walking, running, jumping, flying and the three
 * camera views; breaking, dropping, picking up and placing blocks; drops that fly to the player or
 * stay when the inventory is full; and the inventory's opening, hotbar selection, item name,
 * dropping, dragging and splitting. The constructor makes the default world before each test, so
 * every test starts with the player standing on the island. Movement is measured by stepping the
 * engine and reading the player's transform, and HighestOver counts 60 engine steps for each
 * second.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class PlayerTests : GameTest
{
    public PlayerTests() => NewWorld();

    static Transform Player => Get("Player").transform;

    /// <summary>
    /// Steps the engine seconds × 60 times and keeps the greatest height the player reached, so 1.5
    /// seconds means 90 steps.
    /// </summary>
    static float HighestOver(float seconds)
    {
        float top = Player.position.y;
        for (int i = 0; i < seconds * 60; i++)
        {
            Engine.Step();
            top = Mathf.Max(top, Player.position.y);
        }
        return top;
    }

    [Fact]
    public void MovingWalksRunsJumpsFliesAndSwitchesViews()
    {
        Do("hold W 0.1");
        // 0.1 s of walking moves about 0.5 along z, about 5 a second.
        Assert.Equal(0.5f, Player.position.z, 1);
        Do("hold W+LeftShift 0.1");
        // With LeftShift the next 0.1 s adds about 1.0, twice the walking speed.
        Assert.Equal(1.5f, Player.position.z, 1);

        // Clearing the output first means only the sounds of this walk are searched.
        Output();
        Do("hold A 0.6");
        Assert.Contains("[sound] FootstepWalk", Output());

        // A jump rises about jumpHeight; Space again in the air adds nothing.
        Do("press Space", "wait 0.2", "press Space");
        // The highest point lies between 52.5 and 53.6, about one to two above the standing height
        // of 51.5, and the player lands back at 51.5.
        Assert.InRange(HighestOver(1.5f), 52.5f, 53.6f);
        Assert.Equal(51.5f, Player.position.y, 2);

        // After B, half a second of Space climbs 4, from 51.5 to 55.5, and a further second
        // without input keeps that height, so the player no longer falls.
        Do("press B", "hold Space 0.5");
        Assert.Equal(55.5f, Player.position.y, 1);
        Do("wait 1");
        Assert.Equal(55.5f, Player.position.y, 1);

        Transform camera = Get("PlayerCamera").transform;
        // The first V puts the camera more than 3 behind the player, the second more than 3 in
        // front, and the third back at the head's zero: three views in a cycle.
        Do("press V", "wait 0.5");
        Assert.True(camera.localPosition.z < -3f);
        Do("press V", "wait 0.5");
        Assert.True(camera.localPosition.z > 3f);
        Do("press V");
        Assert.Equal(Vector3.zero, camera.localPosition);
    }

    [Fact]
    public void BreakingTakesHitsDropsAndRecordsAndPlacingUsesTheHotbar()
    {
        // Looking 70 degrees down aims at the top of the block in front, at (0, 50, 1).
        WithoutNpcs();
        Do("look 0 -42", "mouse 0 0.1");
        // The block is found by distance, under 0.5 from (0, 50, 1), since positions are floats;
        // after the first click it has 5 health left, and the second click breaks it.
        BlockAttributes target = Object.FindObjectsOfType<BlockAttributes>().Single(b => Vector3.Distance(b.transform.position, new Vector3(0, 50, 1)) < 0.5f);
        Assert.Equal(5f, target.currentHealth);

        Do("mouse 0 0.1");
        // Unity's == for objects makes a destroyed block equal null.
        Assert.True(target == null);
        Assert.Contains(new Vector3(0, 50, 1), Get<SurvivalBlockPlacer>("Player").GetBrokenBlocks());
        Do("wait 1");
        // A second later the drop has flown into the first hotbar slot.
        Assert.Equal(Grass, Slot("HotbarGrid/0").blockPrefab);

        // The aim now meets the block below: the grass goes back on its top face.
        Do("mouse 1 0.1");
        // Terrain blocks are children of the generator, so the parentless block is the one just
        // placed.
        BlockAttributes placed = Object.FindObjectsOfType<BlockAttributes>().Single(b => b.transform.parent == null);
        Assert.Equal(new Vector3(0, 50, 1), placed.transform.position);
        Assert.True(Slot("HotbarGrid/0").IsEmpty());

        // A block the aim passes through still fills the cell above, so nothing is placed there.
        Inventory.AddItem(Grass, 5);
        GameObject hidden = Object.Instantiate(Grass, new Vector3(0, 51, 1), Quaternion.identity);
        hidden.layer = Scenes.PlayerLayer;
        Do("mouse 1 0.1");
        // The hotbar still holds 5 and only the placed grass and the hidden block lack a parent,
        // so the click placed nothing.
        Assert.Equal(5, Slot("HotbarGrid/0").quantity);
        Assert.Equal(2, Object.FindObjectsOfType<BlockAttributes>().Count(b => b.transform.parent == null));

        // With the button held, the aim moves on to another block while the first one shakes:
        // the first stays in its place.
        Input.Hold(new KeyCode[0], 0);
        Engine.Step();
        // Right after the press, the placed block under the aim is still unhurt at 5.
        Assert.Equal(5f, placed.currentHealth);
        // Turning the aim away for half a second with the button held, then releasing, must leave
        // the first block at (0, 50, 1).
        Input.Move(54, 0, 0);
        Engine.Run(0.5f);
        Input.Hold(new KeyCode[0]);
        Engine.Step();
        Assert.Equal(new Vector3(0, 50, 1), placed.transform.position);
    }

    [Fact]
    public void ADropFliesToThePlayerUnlessTheInventoryIsFull()
    {
        GameObject dropPrefab = Grass.GetComponent<BlockAttributes>().dropPrefab;
        ItemDrop.SpawnDrop(dropPrefab, Grass, Player.position + Vector3.up * 4);
        Do("wait 0.2");
        ItemDrop drop = Object.FindObjectOfType<ItemDrop>();
        // Spawned 4 above the player, within 0.2 s the drop is closer than 3.9, so it is moving
        // toward the player.
        Assert.True(Vector3.Distance(drop.transform.position, Player.position) < 3.9f);
        Do("wait 2");
        Assert.True(drop == null);
        Assert.Equal(1, Slot("HotbarGrid/0").quantity);

        // The first pickup left 1 in the inventory, and 3838 more makes 3839 of the 60 × 64 = 3840
        // it takes, so none is left over and room remains for 1; the drop of 3 gives that 1 and
        // keeps 2.
        Assert.Equal(0, Inventory.AddItem(Grass, 60 * 64 - 2));
        ItemDrop.SpawnDrop(dropPrefab, Grass, Player.position + Vector3.up * 4, 3);
        Do("wait 2");
        drop = Object.FindObjectOfType<ItemDrop>();
        Assert.Equal(2, drop.quantity);
        Assert.True(Inventory.HasItem(Grass, 60 * 64));

        // A drop whose only collider is the one it needs rests on the ground out of the player's
        // reach.
        GameObject bare = Engine.Prefab("BareDrop");
        bare.AddComponent<Rigidbody>();
        bare.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
        bare.AddComponent<ItemDrop>();
        // The ray from high above (-7, 0) finds the ground's top there, and the bare drop is
        // spawned half a block above it.
        Assert.True(Physics.Raycast(new Vector3(-7, 70, 0), Vector3.down, out RaycastHit top, 40f));
        ItemDrop.SpawnDrop(bare, Grass, top.point + Vector3.up * 0.5f);
        Do("wait 3");
        ItemDrop resting = Object.FindObjectsOfType<ItemDrop>().Single(d => d.name.StartsWith("BareDrop"));
        // After 3 s the drop rests within 2 above a terrain block instead of being gathered.
        Assert.True(Physics.Raycast(resting.transform.position, Vector3.down, out RaycastHit ground, 2f));
        Assert.True(ground.transform.IsChildOf(Get("TerrainGenerator").transform));
    }

    [Fact]
    public void InventoryOpensSelectsNamesDropsDragsAndSplits()
    {
        var controller = Get<FirstPersonController>("Player");
        // Opening the inventory frees the cursor and turns the controller off; closing it does the
        // reverse.
        Do("press E");
        Assert.True(Get("InventoryPanel").activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.False(controller.enabled);
        Do("press E");
        Assert.False(Get("InventoryPanel").activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.True(controller.enabled);

        // Alpha3 selects index 2; scrolling 1 moves one slot left, 2 to 1, and from 0 wraps to 9,
        // while -1 moves 9 back to 0.
        Do("press Alpha3");
        Assert.True(Slot("HotbarGrid/2").highlightImage.enabled);
        Assert.False(Slot("HotbarGrid/0").highlightImage.enabled);
        Do("scroll 1");
        Assert.True(Slot("HotbarGrid/1").highlightImage.enabled);
        Do("press Alpha1", "scroll 1");
        Assert.True(Slot("HotbarGrid/9").highlightImage.enabled);
        Do("scroll -1");
        Assert.True(Slot("HotbarGrid/0").highlightImage.enabled);

        var text = Get<TMP_Text>("SelectedItemText");
        // The name text stays hidden while the selected slot is empty and shows the block's name
        // once grass fills it.
        Assert.False(text.enabled);
        Inventory.AddItem(Grass, 5);
        Assert.Equal("Grass", text.text);
        Assert.True(text.enabled);

        // Q takes one from the selected stack, 5 to 4, and leaves it in the world as an ItemDrop.
        Do("press Q");
        Assert.Equal(4, Slot("HotbarGrid/0").quantity);
        Assert.NotNull(Object.FindObjectOfType<ItemDrop>());

        GameObject dirt = Resources.Load<GameObject>("Dirt");
        Slot("HotbarGrid/4").SetItem(dirt, 2);
        Slot("HotbarGrid/5").SetItem(Grass, 3);
        // Dragging onto a stack of another block type swaps the two stacks.
        Do("drag HotbarGrid/4 HotbarGrid/5");
        Assert.Equal(dirt, Slot("HotbarGrid/5").blockPrefab);
        Assert.Equal(Grass, Slot("HotbarGrid/4").blockPrefab);
        // A drop of 30 on a stack with 10 free moves 10.
        Slot("HotbarGrid/6").SetItem(Grass, 30);
        Slot("InventoryGrid/3").SetItem(Grass, 54);
        Do("press E", "drag HotbarGrid/6 InventoryGrid/3");
        // 54 + 10 reaches the stack limit of 64, leaving 30 − 10 = 20 behind.
        Assert.Equal(64, Slot("InventoryGrid/3").quantity);
        Assert.Equal(20, Slot("HotbarGrid/6").quantity);

        Slot("HotbarGrid/7").SetItem(Grass, 7);
        // A right click splits 7 into 4 kept and 3, half rounded down, moved to InventoryGrid/0.
        Do("rightclick HotbarGrid/7");
        Assert.Equal(4, Slot("HotbarGrid/7").quantity);
        Assert.Equal(3, Slot("InventoryGrid/0").quantity);

        // A plain left click, with no drag, leaves the slot as it was.
        Do("click HotbarGrid/7");
        var group = Get<CanvasGroup>("HotbarGrid/7");
        // The slot keeps full alpha and still blocks raycasts, and no DraggedIcon is left.
        Assert.Equal((1f, true), (group.alpha, group.blocksRaycasts));
        Assert.Null(GameObject.Find("DraggedIcon"));
    }
}
