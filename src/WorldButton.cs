/*
 * One selectable entry in a list of worlds. Setup stores a name and a callback, shows the name and
 * wires the button, and a click passes the stored name back through the callback. Awake fills
 * missing references from children or from this object. Unity runs Awake as soon as an active
 * instance is created, so it finishes before a caller's Setup.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class WorldButton : MonoBehaviour
{
    [Header("UI References")]
    public TextMeshProUGUI worldNameText;
    public Button selectButton;
    
    private string worldName;
    private Action<string> onWorldSelected;

    private void Awake()
    {
        // Try to find components if not assigned
        if (worldNameText == null)
        {
            worldNameText = GetComponentInChildren<TextMeshProUGUI>();
        }

        if (selectButton == null)
        {
            selectButton = GetComponent<Button>();
        }

        // Validate components
        if (worldNameText == null)
        {
            Debug.LogError("WorldButton: TextMeshProUGUI component not found!");
        }

        if (selectButton == null)
        {
            Debug.LogError("WorldButton: Button component not found!");
        }
    }

    public void Setup(string name, Action<string> callback)
    {
        worldName = name;
        onWorldSelected = callback;

        if (worldNameText != null)
        {
            worldNameText.text = worldName;
        }

        if (selectButton != null)
        {
            // RemoveAllListeners drops only listeners added from code, so calling Setup again
            // replaces the callback instead of stacking a second one; persistent listeners set in
            // the inspector stay.
            selectButton.onClick.RemoveAllListeners(); // Clear any existing listeners
            selectButton.onClick.AddListener(OnButtonClicked);
        }

        gameObject.name = "WorldButton_" + worldName; // For easier debugging
    }

    private void OnButtonClicked()
    {
        // An empty name blocks the callback just as a missing callback does, and both cases only
        // log a warning.
        if (onWorldSelected != null && !string.IsNullOrEmpty(worldName))
        {
            Debug.Log($"World button clicked: {worldName}");
            onWorldSelected(worldName);
        }
        else
        {
            Debug.LogWarning("WorldButton: Cannot invoke callback - callback or world name is null/empty");
        }
    }
}
