using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Individual inventory slot UI component with drag-and-drop support.
/// Handles displaying items and managing slot interactions.
/// </summary>
public class InventorySlot : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
{
    [Header("UI References")]
    public Image iconImage;
    public TextMeshProUGUI quantityText;
    public Image highlightImage;
    
    [Header("Slot Data")]
    public GameObject blockPrefab;
    public int quantity = 0;
    public int slotIndex;
    public bool isHotbarSlot = false;

    private SurvivalInventory inventory;
    private Canvas canvas;
    private CanvasGroup canvasGroup;
    private RectTransform rectTransform;
    private GameObject draggedIcon;
    private BlockAttributes blockAttributes;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        canvas = GetComponentInParent<Canvas>();
        // The CanvasGroup is added at runtime so the slot can fade and stop blocking raycasts
        // while dragged.
        canvasGroup = gameObject.AddComponent<CanvasGroup>();
        
        // Initialize highlight as hidden
        if (highlightImage != null)
        {
            highlightImage.enabled = false;
        }
    }

    /// <summary>
    /// Initializes the slot with reference to the parent inventory.
    /// </summary>
    public void Initialize(SurvivalInventory inv, int index, bool isHotbar = false)
    {
        inventory = inv;
        slotIndex = index;
        isHotbarSlot = isHotbar;
        UpdateDisplay();
    }

    /// <summary>
    /// Sets the item stored in this slot.
    /// </summary>
    public void SetItem(GameObject prefab, int count)
    {
        blockPrefab = prefab;
        quantity = count;
        
        if (prefab != null)
        {
            // Attributes are cached from the prefab so stack size and icon lookups need no further
            // component search.
            blockAttributes = prefab.GetComponent<BlockAttributes>();
        }
        else
        {
            blockAttributes = null;
        }
        
        UpdateDisplay();
    }

    /// <summary>
    /// Adds an amount to the current quantity.
    /// </summary>
    public void AddQuantity(int amount)
    {
        quantity += amount;
        UpdateDisplay();
    }

    /// <summary>
    /// Removes an amount from the current quantity.
    /// </summary>
    public void RemoveQuantity(int amount)
    {
        // Dropping to zero or below clears the prefab too, so an empty slot never keeps a stale
        // item type.
        quantity -= amount;
        if (quantity <= 0)
        {
            Clear();
        }
        else
        {
            UpdateDisplay();
        }
    }

    /// <summary>
    /// Completely clears the slot.
    /// </summary>
    public void Clear()
    {
        blockPrefab = null;
        blockAttributes = null;
        quantity = 0;
        UpdateDisplay();
    }

    /// <summary>
    /// Checks if the slot is empty.
    /// </summary>
    public bool IsEmpty()
    {
        // A slot counts as empty if either the prefab is missing or the count is not positive.
        return blockPrefab == null || quantity <= 0;
    }

    /// <summary>
    /// Checks if this slot can stack with another prefab type.
    /// </summary>
    public bool CanStackWith(GameObject otherPrefab)
    {
        // An empty slot accepts any item type.
        if (blockPrefab == null)
            return true;
        return blockPrefab == otherPrefab;
    }

    /// <summary>
    /// Gets the max stack size for the item in this slot.
    /// </summary>
    public int GetMaxStackSize()
    {
        if (blockAttributes != null)
            return blockAttributes.maxStackSize;
        // Without BlockAttributes the stack limit falls back to 100.
        return 100;
    }

    /// <summary>
    /// Gets the remaining space available in this slot.
    /// </summary>
    public int GetAvailableSpace()
    {
        if (IsEmpty())
            return GetMaxStackSize();
        // With maxStackSize 64 and 50 held, 14 more fit; can go negative if quantity already
        // exceeds the limit.
        return GetMaxStackSize() - quantity;
    }

    private void UpdateDisplay()
    {
        // Update icon
        if (iconImage != null)
        {
            if (blockPrefab != null && blockAttributes != null && blockAttributes.itemIcon != null)
            {
                iconImage.sprite = blockAttributes.itemIcon;
                iconImage.enabled = true;
            }
            else
            {
                iconImage.sprite = null;
                iconImage.enabled = false;
            }
        }

        // Update quantity text
        if (quantityText != null)
        {
            // A single item shows no number, only the icon.
            if (quantity > 1)
            {
                quantityText.text = quantity.ToString();
                quantityText.enabled = true;

                // Adjust font size to match inventory system
                if (isHotbarSlot)
                {
                    quantityText.fontSize = 16;
                    quantityText.alignment = TextAlignmentOptions.BottomRight;
                }
                else
                {
                    quantityText.fontSize = 14;
                    quantityText.alignment = TextAlignmentOptions.BottomRight;
                }
            }
            else
            {
                quantityText.enabled = false;
            }
        }
    }

    /// <summary>
    /// Sets whether this slot should be highlighted (for hotbar/selected slot).
    /// </summary>
    public void SetHighlight(bool enabled)
    {
        if (highlightImage != null)
        {
            highlightImage.enabled = enabled;
        }
    }

    #region Drag and Drop

    public void OnPointerClick(PointerEventData eventData)
    {
        if (inventory == null)
            return;

        if (eventData.button == PointerEventData.InputButton.Right)
        {
            // Right-click to split stack
            if (!IsEmpty() && quantity > 1)
            {
                inventory.SplitStack(slotIndex);
            }
        }
        else if (eventData.button == PointerEventData.InputButton.Left)
        {
            // A left click is no drag, and no end event would follow one begun here: it clears
            // any drag visuals instead, so the slot never stays faded and deaf to the pointer.
            if (!IsEmpty())
            {
                OnEndDrag(eventData);
            }
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (IsEmpty() || inventory == null)
            return;

        // Make the original slot semi-transparent during drag
        canvasGroup.alpha = 0.6f;
        // Letting raycasts pass through the source slot lets the slot underneath the pointer
        // receive OnDrop.
        canvasGroup.blocksRaycasts = false;

        // Create dragged icon
        draggedIcon = new GameObject("DraggedIcon");
        draggedIcon.transform.SetParent(canvas.transform, false);
        // Last sibling draws the icon above all other canvas elements.
        draggedIcon.transform.SetAsLastSibling();

        Image dragIconImage = draggedIcon.AddComponent<Image>();
        
        if (blockAttributes != null && blockAttributes.itemIcon != null)
        {
            dragIconImage.sprite = blockAttributes.itemIcon;
        }
        
        // The icon must not catch raycasts, or it would sit between the pointer and the drop
        // target.
        dragIconImage.raycastTarget = false;

        RectTransform dragRect = draggedIcon.GetComponent<RectTransform>();
        dragRect.sizeDelta = new Vector2(50, 50);
        dragRect.pivot = new Vector2(0.5f, 0.5f);

        // Position at pointer
        draggedIcon.transform.position = eventData.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Update dragged icon position
        if (draggedIcon != null)
        {
            // Converts the pointer into world space for the canvas camera, so the icon follows on
            // camera-space or world-space canvases.
            RectTransformUtility.ScreenPointToWorldPointInRectangle(
                draggedIcon.GetComponent<RectTransform>(),
                eventData.position,
                canvas.worldCamera,
                out Vector3 worldPos
            );
            draggedIcon.transform.position = worldPos;
        }
    }

    /// <summary>
    /// Runs after OnDrop on the target, so the source slot is restored only after the item move is
    /// resolved.
    /// </summary>
    public void OnEndDrag(PointerEventData eventData)
    {
        // Restore original slot
        canvasGroup.alpha = 1f;
        canvasGroup.blocksRaycasts = true;

        // Destroy dragged icon
        if (draggedIcon != null)
        {
            Destroy(draggedIcon);
            draggedIcon = null;
        }
    }

    /// <summary>
    /// Dropping onto the same slot does nothing; only another InventorySlot as drag source is
    /// handled.
    /// </summary>
    public void OnDrop(PointerEventData eventData)
    {
        if (inventory == null)
            return;

        // Get the dragged slot
        InventorySlot draggedSlot = eventData.pointerDrag?.GetComponent<InventorySlot>();
        
        if (draggedSlot != null && draggedSlot != this)
        {
            // Try to stack with existing items first
            if (!IsEmpty() && CanStackWith(draggedSlot.blockPrefab))
            {
                // Moves as much as fits, e.g. 30 dragged into a slot with 10 free moves 10 and
                // leaves 20 behind.
                int space = GetAvailableSpace();
                if (space > 0)
                {
                    // Add goes before remove so the source still holds its count while the amount
                    // is computed.
                    int amountToMove = Mathf.Min(draggedSlot.quantity, space);
                    AddQuantity(amountToMove);
                    draggedSlot.RemoveQuantity(amountToMove);
                }
                else
                {
                    // Stack is full, swap positions
                    inventory.SwapSlotsBetweenContainers(draggedSlot, this);
                }
            }
            else
            {
                // Different items, swap positions
                inventory.SwapSlotsBetweenContainers(draggedSlot, this);
            }
        }
    }

    #endregion
}
