using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Manages player inventory, hotbar, and item handling for Minecraft-like functionality
/// </summary>
public class SurvivalInventory : MonoBehaviour
{
    [Header("UI References")]
    public GameObject inventoryPanel;
    public Transform inventoryGrid;
    public Transform hotbarGrid;
    public GameObject slotPrefab;

    [Header("Inventory Settings")]
    public int rows = 5;
    public int columns = 10;
    public int hotbarSize = 10;

    [Header("Empty Hand Settings")]
    [SerializeField] private float emptyHandAttackPower = 1f;
    [SerializeField] private float emptyHandDestructionPower = 5f;
    public float equippedItemScale = 0.3f;

    [Header("Equipped Item Display")]
    public Transform equippedItemHolder;

    [Header("Selected Item Display")]
    public TextMeshProUGUI selectedItemText;
    public string emptyHandText = ""; // Optional: Text to show when empty hand (leave empty to hide)

    // Inventory data
    private List<InventorySlot> inventorySlots = new List<InventorySlot>();
    private List<InventorySlot> hotbarSlots = new List<InventorySlot>();
    private int selectedHotbarIndex = 0;

    // Equipped item
    private GameObject currentEquippedItem;
    public float CurrentAttackPower { get; private set; }
    public float CurrentDestructionPower { get; private set; }
    public GameObject CurrentEquippedPrefab { get; private set; }

    [Header("Audio")]
    public AudioClip pickupSound;
    public AudioClip equipSound;
    private AudioSource audioSource;

    // Player components
    private FirstPersonController playerController;
    private bool isInventoryOpen = false;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        playerController = GetComponent<FirstPersonController>();
    }

    void Start()
    {
        InitializeInventory();
        if (inventoryPanel != null)
        {
            inventoryPanel.SetActive(false);
        }
        UpdateEquippedItem();
        UpdateSelectedItemDisplay();
    }

    void Update()
    {
        HandleInput();
    }

    /// <summary>
    /// Handle keyboard input for inventory operations
    /// </summary>
    private void HandleInput()
    {
        // Toggle inventory with 'E'
        if (Input.GetKeyDown(KeyCode.E))
        {
            // The E toggle is checked even while the inventory is open, so the same key both opens
            // and closes it.
            ToggleInventory();
        }

        // Drop equipped item with 'Q'
        if (Input.GetKeyDown(KeyCode.Q) && !isInventoryOpen)
        {
            DropEquippedItem();
        }

        // Hotbar selection (keys 1-9, then 0 for the tenth slot)
        for (int i = 0; i < Mathf.Min(hotbarSize, 10); i++)
        {
            if (Input.GetKeyDown(i < 9 ? KeyCode.Alpha1 + i : KeyCode.Alpha0))
            {
                SelectHotbarSlot(i);
            }
        }

        // Mouse wheel for hotbar scrolling
        if (!isInventoryOpen)
        {
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            if (scroll > 0f)
            {
                // Scrolling up moves one slot left. Adding hotbarSize before the modulo keeps the
                // result non-negative, e.g. index 0 with size 10 gives (0 - 1 + 10) % 10 = 9.
                SelectHotbarSlot((selectedHotbarIndex - 1 + hotbarSize) % hotbarSize);
            }
            else if (scroll < 0f)
            {
                // Scrolling down moves one slot right and wraps, e.g. 9 becomes 0 with size 10.
                SelectHotbarSlot((selectedHotbarIndex + 1) % hotbarSize);
            }
        }
    }

    /// <summary>
    /// Initialize inventory slots and UI
    /// </summary>
    private void InitializeInventory()
    {
        // Clearing first keeps the lists matched to the slots created below if this runs again.
        inventorySlots.Clear();
        hotbarSlots.Clear();

        // Create main inventory slots
        int totalSlots = rows * columns;
        for (int i = 0; i < totalSlots; i++)
        {
            // Slots whose prefab has no InventorySlot are left out of the list, so the list can
            // hold fewer than rows * columns entries. Every other method checks indices against
            // the list count, not against the settings.
            InventorySlot slot = Instantiate(slotPrefab, inventoryGrid).GetComponent<InventorySlot>();
            if (slot != null)
            {
                slot.Initialize(this, i, false);
                inventorySlots.Add(slot);
            }
        }

        // Create hotbar slots
        for (int i = 0; i < hotbarSize; i++)
        {
            InventorySlot slot = Instantiate(slotPrefab, hotbarGrid).GetComponent<InventorySlot>();
            if (slot != null)
            {
                // Hotbar slots take the combined index SplitStack and SwapSlots read, after the
                // backpack slots.
                slot.Initialize(this, inventorySlots.Count + i, true);
                hotbarSlots.Add(slot);
            }
        }

        // Highlight default hotbar slot
        SelectHotbarSlot(0);
    }

    /// <summary>
    /// Toggle inventory visibility and cursor lock
    /// </summary>
    public void ToggleInventory()
    {
        // Opening frees the cursor and disables the controller so mouse movement drives the UI
        // instead of the camera; closing reverses both.
        isInventoryOpen = !isInventoryOpen;

        if (inventoryPanel != null)
        {
            inventoryPanel.SetActive(isInventoryOpen);
        }

        if (isInventoryOpen)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            if (playerController != null)
            {
                playerController.enabled = false;
            }
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            if (playerController != null)
            {
                playerController.enabled = true;
            }
        }
    }

    /// <summary>
    /// Check if inventory is currently open
    /// </summary>
    public bool IsInventoryOpen()
    {
        return isInventoryOpen;
    }

    /// <summary>
    /// Select a hotbar slot and update equipped item
    /// </summary>
    public void SelectHotbarSlot(int index)
    {
        // This guard uses the configured size, while the highlight and equip code below check the
        // real list count, which can be smaller.
        if (index < 0 || index >= hotbarSize)
            return;

        // Remove highlight from old slot
        if (selectedHotbarIndex >= 0 && selectedHotbarIndex < hotbarSlots.Count)
        {
            hotbarSlots[selectedHotbarIndex].SetHighlight(false);
        }

        // Update selection
        selectedHotbarIndex = index;

        // Highlight new slot
        if (selectedHotbarIndex >= 0 && selectedHotbarIndex < hotbarSlots.Count)
        {
            hotbarSlots[selectedHotbarIndex].SetHighlight(true);
        }

        UpdateEquippedItem();

        // Play equip sound
        if (equipSound != null && audioSource != null)
        {
            audioSource.PlayOneShot(equipSound, 0.5f);
        }
    }

    /// <summary>
    /// Update equipped item display and attack/destruction stats
    /// </summary>
    private void UpdateEquippedItem()
    {
        // Remove old equipped item
        if (currentEquippedItem != null)
        {
            // Destroy takes effect at the end of the frame, so the old visual can still exist
            // while the new one is created.
            Destroy(currentEquippedItem);
        }

        // Reset to empty hand stats
        CurrentAttackPower = emptyHandAttackPower;
        CurrentDestructionPower = emptyHandDestructionPower;
        CurrentEquippedPrefab = null;

        if (selectedHotbarIndex >= 0 && selectedHotbarIndex < hotbarSlots.Count)
        {
            InventorySlot slot = hotbarSlots[selectedHotbarIndex];
            
            if (!slot.IsEmpty() && slot.blockPrefab != null)
            {
                // Instantiate visual representation
                if (equippedItemHolder != null)
                {
                    // The visual is parented to the holder, so it follows the camera or hand. Its
                    // pose is reset and its size scaled, e.g. 0.3 makes a one-unit block 0.3 units
                    // wide.
                    currentEquippedItem = Instantiate(slot.blockPrefab, equippedItemHolder);
                    currentEquippedItem.transform.localPosition = Vector3.zero;
                    currentEquippedItem.transform.localRotation = Quaternion.identity;
                    currentEquippedItem.transform.localScale = Vector3.one * equippedItemScale;

                    // Remove colliders from equipped item visual
                    Collider[] colliders = currentEquippedItem.GetComponents<Collider>();
                    foreach (Collider col in colliders)
                    {
                        Destroy(col);
                    }
                    // The visual is not a block of the world, so saving and clearing player blocks
                    // must not find it.
                    Destroy(currentEquippedItem.GetComponent<BlockAttributes>());
                }

                // Get block attributes (from prefab, not from slot - works for both player and NPCs)
                BlockAttributes blockProps = slot.blockPrefab.GetComponent<BlockAttributes>();
                if (blockProps != null)
                {
                    CurrentAttackPower = blockProps.attackPower;
                    CurrentDestructionPower = blockProps.destructionPower;
                    // CurrentEquippedPrefab is set only when BlockAttributes exists. The name
                    // display relies on this, so a prefab without attributes shows as an empty
                    // hand.
                    CurrentEquippedPrefab = slot.blockPrefab;
                }
            }
        }

        // Every equip change refreshes the name text, so callers never need to refresh it
        // separately.
        UpdateSelectedItemDisplay();
    }

    /// <summary>
    /// Update the floating text display with the selected item's name
    /// </summary>
    private void UpdateSelectedItemDisplay()
    {
        if (selectedItemText == null)
            return;

        // Check if we have an equipped item from hotbar
        if (CurrentEquippedPrefab != null)
        {
            BlockAttributes attributes = CurrentEquippedPrefab.GetComponent<BlockAttributes>();
            if (attributes != null)
            {
                selectedItemText.text = attributes.blockName;
                selectedItemText.enabled = true;
                return;
            }
        }

        // Empty hand or no valid item
        if (!string.IsNullOrEmpty(emptyHandText))
        {
            selectedItemText.text = emptyHandText;
            selectedItemText.enabled = true;
        }
        else
        {
            selectedItemText.enabled = false;
        }
    }

    /// <summary>
    /// Drop the equipped item from hotbar (spawns drop prefab with correct mesh)
    /// </summary>
    public void DropEquippedItem()
    {
        if (selectedHotbarIndex < 0 || selectedHotbarIndex >= hotbarSlots.Count)
            return;

        InventorySlot slot = hotbarSlots[selectedHotbarIndex];
        if (slot.IsEmpty() || slot.blockPrefab == null)
            return;

        // Get block attributes to access drop prefab
        BlockAttributes attributes = slot.blockPrefab.GetComponent<BlockAttributes>();
        if (attributes == null || attributes.dropPrefab == null)
        {
            Debug.LogError($"Cannot drop {slot.blockPrefab.name} - no drop prefab assigned in BlockAttributes!");
            return;
        }

        // Drop position in front of player
        Vector3 dropPosition = transform.position + transform.forward * 2f + Vector3.up;

        // Instantiate the drop prefab (contains GameObject child with mesh and ItemDrop component)
        GameObject droppedItem = Instantiate(attributes.dropPrefab, dropPosition, Quaternion.identity);
        
        ItemDrop itemDrop = droppedItem.GetComponent<ItemDrop>();
        if (itemDrop != null)
        {
            itemDrop.blockPrefab = slot.blockPrefab;
            itemDrop.quantity = 1;
            
            // Add toss force on the root object (which has the Rigidbody)
            Rigidbody rb = droppedItem.GetComponent<Rigidbody>();
            if (rb != null)
            {
                // The impulse tosses the drop forward and upward. It is skipped if the drop
                // prefab's root has no Rigidbody.
                rb.AddForce(transform.forward * 5f + Vector3.up * 3f, ForceMode.Impulse);
            }

            // Remove from inventory
            slot.RemoveQuantity(1);
            UpdateEquippedItem();

            Debug.Log($"Dropped {slot.blockPrefab.name} from inventory");
        }
        else
        {
            Debug.LogError($"Drop prefab {attributes.dropPrefab.name} is missing ItemDrop component!");
            Destroy(droppedItem);
        }
    }

    /// <summary>
    /// Add item to inventory (picks up items)
    /// </summary>
    public int AddItem(GameObject blockPrefab, int quantity)
    {
        // Invalid input adds nothing and returns the full quantity as leftover.
        if (blockPrefab == null || quantity <= 0)
            return quantity;

        BlockAttributes attributes = blockPrefab.GetComponent<BlockAttributes>();
        if (attributes == null)
            return quantity;

        int maxStackSize = attributes.maxStackSize;
        // Fill order is: existing hotbar stacks, existing backpack stacks, empty hotbar slots,
        // empty backpack slots. For example, 70 items with a max stack of 64 and one hotbar stack
        // of 60 puts 4 there, 64 in the first empty slot and 2 in the next.
        int remainingQuantity = quantity;

        // Try to stack with existing slots in hotbar
        foreach (var slot in hotbarSlots)
        {
            // Empty slots are skipped here so partial stacks are always topped up before new
            // stacks are started.
            if (slot.CanStackWith(blockPrefab) && !slot.IsEmpty())
            {
                int spaceInSlot = slot.GetAvailableSpace();
                int amountToAdd = Mathf.Min(remainingQuantity, spaceInSlot);
                
                if (amountToAdd > 0)
                {
                    slot.AddQuantity(amountToAdd);
                    remainingQuantity -= amountToAdd;
                }

                if (remainingQuantity <= 0)
                    break;
            }
        }

        // Try to stack with existing slots in main inventory
        if (remainingQuantity > 0)
        {
            foreach (var slot in inventorySlots)
            {
                if (slot.CanStackWith(blockPrefab) && !slot.IsEmpty())
                {
                    int spaceInSlot = slot.GetAvailableSpace();
                    int amountToAdd = Mathf.Min(remainingQuantity, spaceInSlot);
                    
                    if (amountToAdd > 0)
                    {
                        slot.AddQuantity(amountToAdd);
                        remainingQuantity -= amountToAdd;
                    }

                    if (remainingQuantity <= 0)
                        break;
                }
            }
        }

        // Find empty slot in hotbar
        if (remainingQuantity > 0)
        {
            foreach (var slot in hotbarSlots)
            {
                if (slot.IsEmpty())
                {
                    // A new stack never holds more than maxStackSize; the rest carries on to the
                    // next empty slot.
                    int amountToAdd = Mathf.Min(remainingQuantity, maxStackSize);
                    slot.SetItem(blockPrefab, amountToAdd);
                    remainingQuantity -= amountToAdd;
                    
                    if (remainingQuantity <= 0)
                        break;
                }
            }
        }

        // Find empty slot in main inventory
        if (remainingQuantity > 0)
        {
            foreach (var slot in inventorySlots)
            {
                if (slot.IsEmpty())
                {
                    int amountToAdd = Mathf.Min(remainingQuantity, maxStackSize);
                    slot.SetItem(blockPrefab, amountToAdd);
                    remainingQuantity -= amountToAdd;
                    
                    if (remainingQuantity <= 0)
                        break;
                }
            }
        }

        // Play pickup sound if any items were added
        if (remainingQuantity < quantity && pickupSound != null && audioSource != null)
        {
            audioSource.PlayOneShot(pickupSound, 0.7f);
        }

        UpdateEquippedItem();
        // A return value of 0 means everything was stored; anything more did not fit and is still
        // the caller's.
        return remainingQuantity; // Return leftover quantity
    }

    /// <summary>
    /// Remove item from inventory
    /// </summary>
    public bool RemoveItem(GameObject blockPrefab, int quantity)
    {
        if (blockPrefab == null || quantity <= 0)
            return false;

        // Hotbar stacks are emptied before backpack stacks.
        int remainingToRemove = quantity;

        // Remove from hotbar first
        foreach (var slot in hotbarSlots)
        {
            if (slot.blockPrefab == blockPrefab)
            {
                int amountToRemove = Mathf.Min(remainingToRemove, slot.quantity);
                slot.RemoveQuantity(amountToRemove);
                remainingToRemove -= amountToRemove;

                if (remainingToRemove <= 0)
                    break;
            }
        }

        // Remove from main inventory if needed
        if (remainingToRemove > 0)
        {
            foreach (var slot in inventorySlots)
            {
                if (slot.blockPrefab == blockPrefab)
                {
                    int amountToRemove = Mathf.Min(remainingToRemove, slot.quantity);
                    slot.RemoveQuantity(amountToRemove);
                    remainingToRemove -= amountToRemove;

                    if (remainingToRemove <= 0)
                        break;
                }
            }
        }

        UpdateEquippedItem();
        // When there are too few items, the ones found are still removed and the result is false.
        // Call HasItem first to avoid a partial removal.
        return remainingToRemove == 0;
    }

    /// <summary>
    /// Check if inventory has enough of an item
    /// </summary>
    public bool HasItem(GameObject blockPrefab, int quantity)
    {
        // Counts across both containers. A quantity of zero or less always returns true.
        int totalQuantity = 0;

        foreach (var slot in hotbarSlots)
        {
            if (slot.blockPrefab == blockPrefab)
            {
                totalQuantity += slot.quantity;
            }
        }

        foreach (var slot in inventorySlots)
        {
            if (slot.blockPrefab == blockPrefab)
            {
                totalQuantity += slot.quantity;
            }
        }

        return totalQuantity >= quantity;
    }

    /// <summary>
    /// Swap two slots (for drag & drop)
    /// </summary>
    public void SwapSlots(int slotA, int slotB)
    {
        // Combined index space: backpack slots first from 0, then hotbar slots follow. With 50
        // backpack slots, hotbar slot 0 is index 50.
        List<InventorySlot> allSlots = new List<InventorySlot>();
        allSlots.AddRange(inventorySlots);
        allSlots.AddRange(hotbarSlots);

        // Out-of-range indices leave both slots untouched.
        if (slotA < 0 || slotA >= allSlots.Count || slotB < 0 || slotB >= allSlots.Count)
            return;

        InventorySlot slot1 = allSlots[slotA];
        InventorySlot slot2 = allSlots[slotB];

        // Store temp data
        GameObject tempPrefab = slot1.blockPrefab;
        int tempQuantity = slot1.quantity;

        // Swap
        slot1.SetItem(slot2.blockPrefab, slot2.quantity);
        slot2.SetItem(tempPrefab, tempQuantity);

        UpdateEquippedItem();
    }

    /// <summary>
    /// Split a stack of items (right-click functionality)
    /// </summary>
    public void SplitStack(int slotIndex)
    {
        List<InventorySlot> allSlots = new List<InventorySlot>();
        allSlots.AddRange(inventorySlots);
        allSlots.AddRange(hotbarSlots);

        if (slotIndex < 0 || slotIndex >= allSlots.Count)
            return;

        InventorySlot sourceSlot = allSlots[slotIndex];
        if (sourceSlot.IsEmpty() || sourceSlot.quantity <= 1)
            return;

        // Half the stack, rounded down, moves to the new slot. For example, 7 moves 3 and keeps 4.
        // Stacks of one are never split.
        int splitAmount = sourceSlot.quantity / 2;

        // Find empty slot to place split stack
        foreach (var slot in allSlots)
        {
            if (slot.IsEmpty())
            {
                slot.SetItem(sourceSlot.blockPrefab, splitAmount);
                sourceSlot.RemoveQuantity(splitAmount);
                break;
            }
        }

        UpdateEquippedItem();
    }

    /// <summary>
    /// Swap slots between different containers (inventory <-> hotbar)
    /// </summary>
    public void SwapSlotsBetweenContainers(InventorySlot slotA, InventorySlot slotB)
    {
        // Store temp data
        GameObject tempPrefab = slotA.blockPrefab;
        int tempQuantity = slotA.quantity;

        // Swap directly
        slotA.SetItem(slotB.blockPrefab, slotB.quantity);
        slotB.SetItem(tempPrefab, tempQuantity);

        // Refreshing afterwards matters because either slot may be the selected hotbar slot.
        UpdateEquippedItem();
    }

    /// <summary>
    /// Use currently equipped item (consume it)
    /// </summary>
    public bool UseEquippedItem()
    {
        // Returns false when nothing was consumed, so callers can skip placing or using an item.
        if (selectedHotbarIndex < 0 || selectedHotbarIndex >= hotbarSlots.Count)
            return false;

        InventorySlot slot = hotbarSlots[selectedHotbarIndex];
        if (slot.IsEmpty())
            return false;

        // Remove one from stack
        slot.RemoveQuantity(1);
        UpdateEquippedItem();
        return true;
    }

    /// <summary>
    /// Get equipped block prefab (for placing)
    /// </summary>
    public GameObject GetEquippedBlockPrefab()
    {
        if (selectedHotbarIndex < 0 || selectedHotbarIndex >= hotbarSlots.Count)
            return null;

        // The slot's prefab is returned even if it has no BlockAttributes, unlike
        // CurrentEquippedPrefab.
        return hotbarSlots[selectedHotbarIndex].blockPrefab;
    }

    /// <summary>
    /// Check if player has an item equipped
    /// </summary>
    public bool HasEquippedItem()
    {
        if (selectedHotbarIndex < 0 || selectedHotbarIndex >= hotbarSlots.Count)
            return false;

        return !hotbarSlots[selectedHotbarIndex].IsEmpty();
    }
}
