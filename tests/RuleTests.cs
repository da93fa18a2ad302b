/*
 * Checks game rules directly in a fresh world: filling and emptying the hotbar and backpack grids,
 * splitting and swapping stacks, the cost of breaking a block, health limits, door toggling and
 * seeded terrain. Every test but the block test starts with NewWorld, while the block test
 * instantiates its stone prefab on its own. Each test then checks slot quantities, return values,
 * transforms or event counters after direct calls or input commands passed to Do.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class RuleTests : GameTest
{
    [Fact]
    public void AddItemFillsInOrderAndReturnsTheLeftover()
    {
        NewWorld();
        GameObject dirt = Resources.Load<GameObject>("Dirt"), stone = Resources.Load<GameObject>("Stone");
        // The comment's example: 70 items, stacks of 64, a hotbar stack of 60 give 4, 64 and 2.
        Inventory.AddItem(Grass, 60);
        Assert.Equal(0, Inventory.AddItem(Grass, 70));
        // Slot 3 stays at 0, so filling stops once the 70 are placed.
        Assert.Equal(new[] { 64, 64, 2, 0 }, Enumerable.Range(0, 4).Select(i => Slot($"HotbarGrid/{i}").quantity));

        // A backpack stack is topped up before an empty hotbar slot is used.
        Slot("InventoryGrid/0").SetItem(dirt, 60);
        // The 10 dirt split as 4 to top up InventoryGrid/0 and 6 into HotbarGrid/3, the first
        // hotbar slot still empty after the grass.
        Inventory.AddItem(dirt, 10);
        Assert.Equal(64, Slot("InventoryGrid/0").quantity);
        Assert.Equal(6, Slot("HotbarGrid/3").quantity);

        // 55 empty slots hold 3520; the rest is left over.
        Assert.Equal(80, Inventory.AddItem(stone, 3600));
    }

    [Fact]
    public void RemoveAndHasItemCountBothContainersHotbarFirst()
    {
        NewWorld();
        GameObject dirt = Resources.Load<GameObject>("Dirt");
        Slot("InventoryGrid/0").SetItem(dirt, 64);
        Slot("HotbarGrid/3").SetItem(dirt, 6);
        Assert.True(Inventory.HasItem(dirt, 70));
        Assert.False(Inventory.HasItem(dirt, 71));

        // Hotbar first: the 6 in HotbarGrid/3 go, then 60 of the 64 in InventoryGrid/0, which
        // leaves 4.
        Assert.True(Inventory.RemoveItem(dirt, 66));
        Assert.True(Slot("HotbarGrid/3").IsEmpty());
        Assert.Equal(4, Slot("InventoryGrid/0").quantity);

        // Too few: what there is goes, and the answer is false.
        Assert.False(Inventory.RemoveItem(dirt, 5));
        // The 4 that remained were taken even though RemoveItem returned false.
        Assert.False(Inventory.HasItem(dirt, 1));
    }

    [Fact]
    public void OneNeverSplitsAndAFullStackSwapsOnDrop()
    {
        NewWorld();
        Slot("HotbarGrid/2").SetItem(Grass, 1);
        // Right-clicking a stack of 1 leaves it whole and puts nothing in the backpack.
        Do("rightclick HotbarGrid/2");
        Assert.Equal(1, Slot("HotbarGrid/2").quantity);
        Assert.True(Slot("InventoryGrid/0").IsEmpty());

        Slot("HotbarGrid/0").SetItem(Grass, 64);
        Slot("HotbarGrid/2").SetItem(Grass, 5);
        // Dropping 5 onto a full 64 of the same item swaps the two stacks instead of merging them.
        Do("drag HotbarGrid/2 HotbarGrid/0");
        Assert.Equal(5, Slot("HotbarGrid/0").quantity);
        Assert.Equal(64, Slot("HotbarGrid/2").quantity);
    }

    [Fact]
    public void HitsNeededRoundUpAndNoPowerNeverBreaks()
    {
        var stone = Object.Instantiate(Resources.Load<GameObject>("Stone")).GetComponent<BlockAttributes>();
        // The two TakeDamage calls below add up to 30 before the block breaks, and at power 4 that
        // is 7.5 hits, counted as 8.
        Assert.Equal(8, stone.GetHitsRequired(4f));
        // Zero power yields int.MaxValue hits and an infinite break time.
        Assert.Equal(int.MaxValue, stone.GetHitsRequired(0f));
        Assert.Equal(float.PositiveInfinity, stone.GetBreakTime(0f));
        Assert.False(stone.TakeDamage(29.5f));
        Assert.True(stone.TakeDamage(0.5f));
    }

    [Fact]
    public void HealthStopsAtZeroAndAtTheMaximum()
    {
        NewWorld();
        var health = Get<PlayerHealth>("Player");
        int damaged = 0, healed = 0;
        health.OnDamageTaken += () => damaged++;
        health.OnHealed += () => healed++;

        health.TakeDamage(20);
        // The second hit lands at 0, so health stays there and OnDamageTaken does not fire again.
        health.TakeDamage(1);
        Assert.Equal(0, health.CurrentHealth);
        Assert.Equal(1, damaged);

        health.Heal(20);
        // Health caps at 10, and the heal at the maximum fires no second OnHealed.
        health.Heal(1);
        Assert.Equal(10, health.CurrentHealth);
        Assert.Equal(1, healed);
    }

    [Fact]
    public void ADoorIgnoresAToggleWhileItSwings()
    {
        NewWorld();
        var door = Get<Door>("Door");
        door.Interact();
        Engine.Step();
        // This toggle arrives one frame into the opening swing and is ignored, so the door still
        // ends open at 90 degrees.
        door.Interact();
        Do("wait 1");
        Assert.Equal(90f, door.transform.eulerAngles.y, 1);
    }

    [Fact]
    public void AnotherSeedBuildsAnotherIslandAndClearTerrainRemovesIt()
    {
        NewWorld(seed: 1);
        var generator = Get<TerrainGenerator>("TerrainGenerator");
        Vector3[] first = Island();
        generator.ClearTerrain();
        // One frame passes before the island is read again.
        Engine.Step();
        Assert.Empty(Island());

        generator.GenerateTerrainWithSeed(2);
        // Both position lists are sorted by their text, so only the set of blocks is compared and
        // not the order they were found in.
        Assert.NotEqual(first.OrderBy(p => p.ToString()), Island().OrderBy(p => p.ToString()));
    }
}
