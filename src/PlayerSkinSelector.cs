using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PlayerSkinSelector : MonoBehaviour
{
    [System.Serializable]
    public class Skin
    {
        public string skinName;
        public Material material;
        public Button button;
    }

    [Header("Skin Settings")]
    public SkinnedMeshRenderer targetRenderer; // The mesh renderer on the player model
    public List<Skin> skins = new List<Skin>();

    [Header("UI Settings")]
    public GameObject skinPanel; // The panel toggled by the player
    
    private FirstPersonController playerController;
    private bool isInventoryOpen = false;

    private void Start()
    {
        playerController = GetComponent<FirstPersonController>();

        // Hook up buttons
        for (int i = 0; i < skins.Count; i++)
        {
            // A for loop's variable is shared across iterations, so capturing i directly would
            // give every listener the final value, skins.Count.
            int skinIndex = i; // Local copy for closure
            skins[i].button.onClick.AddListener(() => SelectSkin(skinIndex));
        }

        // Hide panel by default
        if (skinPanel != null)
        {
            skinPanel.SetActive(false);
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.I))
        {
            ToggleInventory();
        }
    }

    public void SelectSkin(int skinIndex)
    {
        // Out-of-range indices and a missing renderer are ignored without any message.
        if (skinIndex >= 0 && skinIndex < skins.Count && targetRenderer != null)
        {
            // Swap out the material.
            targetRenderer.material = skins[skinIndex].material;
            Debug.Log($"Applied skin: {skins[skinIndex].skinName}");
        }
    }

    public void ToggleInventory()
    {
        isInventoryOpen = !isInventoryOpen;

        if (skinPanel != null)
        {
            skinPanel.SetActive(isInventoryOpen);
        }

        // Handle cursor state and player movement
        if (isInventoryOpen)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            
            if (playerController != null)
            {
                playerController.enabled = false; // Stop movement while inventory is open
            }
        }
        else
        {
            // Closing always locks and hides the cursor, whatever its state was before the panel
            // opened.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            
            if (playerController != null)
            {
                playerController.enabled = true;
            }
        }
    }

    public bool IsInventoryOpen()
    {
        return isInventoryOpen;
    }
}
