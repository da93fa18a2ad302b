using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using System.Collections.Generic;
using System.IO;

public class MainMenuManager : MonoBehaviour {
    [Header("UI Panels")]
    public GameObject mainMenuPanel;
    public GameObject newWorldPanel;
    public GameObject loadWorldPanel;

    [Header("Main Menu UI")]
    public Button newWorldButton;
    public Button loadWorldButton;
    public Button quitButton;

    [Header("New World UI")]
    public TMP_InputField worldNameInput;
    public TMP_InputField seedInput;
    public Button createWorldButton;
    public Button backFromNewButton;

    [Header("Load World UI")]
    public Transform loadWorldContent;
    public GameObject worldButtonPrefab;
    public Button backFromLoadButton;

    private SaveLoadManager saveLoadManager;

    void Start() {
        saveLoadManager = FindObjectOfType<SaveLoadManager>();

        if (saveLoadManager == null) {
            Debug.LogError("SaveLoadManager not found! Make sure it exists in the scene.");
            return;
        }

        // Setup button listeners
        if (newWorldButton != null) {
            newWorldButton.onClick.AddListener(ShowNewWorldPanel);
        }

        if (loadWorldButton != null) {
            loadWorldButton.onClick.AddListener(ShowLoadWorldPanel);
        }

        if (quitButton != null) {
            quitButton.onClick.AddListener(QuitGame);
        }

        if (createWorldButton != null) {
            createWorldButton.onClick.AddListener(CreateNewWorld);
        }

        if (backFromNewButton != null) {
            backFromNewButton.onClick.AddListener(ShowMainMenu);
        }

        if (backFromLoadButton != null) {
            backFromLoadButton.onClick.AddListener(ShowMainMenu);
        }

        // Generate random seed by default
        if (seedInput != null) {
            seedInput.text = Random.Range(100000, 999999).ToString();
        }

        // Create world button prefab if it doesn't exist
        if (worldButtonPrefab == null) {
            CreateWorldButtonPrefab();
        }

        ShowMainMenu();

        // Unlock cursor for menu
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    void CreateWorldButtonPrefab() {
        GameObject buttonObj = new GameObject("WorldButtonPrefab");

        // Add Image component for button background
        Image bgImage = buttonObj.AddComponent<Image>();
        bgImage.color = new Color(0.25f, 0.25f, 0.35f, 1f);

        // Add Button component
        Button btn = buttonObj.AddComponent<Button>();

        // Configure button colors for better UX
        ColorBlock colors = btn.colors;
        colors.normalColor = new Color(0.25f, 0.25f, 0.35f, 1f);
        colors.highlightedColor = new Color(0.35f, 0.35f, 0.45f, 1f);
        colors.pressedColor = new Color(0.15f, 0.15f, 0.25f, 1f);
        colors.selectedColor = new Color(0.3f, 0.5f, 0.7f, 1f);
        btn.colors = colors;

        // Add WorldButton script
        buttonObj.AddComponent<WorldButton>();

        // Create text as child
        GameObject textObj = new GameObject("Text");
        textObj.transform.SetParent(buttonObj.transform, false);

        TextMeshProUGUI textComp = textObj.AddComponent<TextMeshProUGUI>();
        textComp.text = "World Name";
        textComp.fontSize = 22;
        textComp.color = Color.white;
        textComp.alignment = TextAlignmentOptions.Center;
        textComp.fontStyle = FontStyles.Bold;

        // Setup text rect transform
        RectTransform textRect = textObj.GetComponent<RectTransform>();
        textRect.anchorMin = Vector2.zero;
        textRect.anchorMax = Vector2.one;
        textRect.sizeDelta = new Vector2(-20, 0);
        textRect.anchoredPosition = Vector2.zero;

        // Setup button rect transform
        RectTransform rect = buttonObj.GetComponent<RectTransform>();
        rect.sizeDelta = new Vector2(0, 50);

        worldButtonPrefab = buttonObj;
    }

    void ShowMainMenu() {
        if (mainMenuPanel != null) {
            mainMenuPanel.SetActive(true);
        }

        if (newWorldPanel != null) {
            newWorldPanel.SetActive(false);
        }

        if (loadWorldPanel != null) {
            loadWorldPanel.SetActive(false);
        }
    }

    void ShowNewWorldPanel() {
        if (mainMenuPanel != null) {
            mainMenuPanel.SetActive(false);
        }

        if (newWorldPanel != null) {
            newWorldPanel.SetActive(true);
        }

        if (loadWorldPanel != null) {
            loadWorldPanel.SetActive(false);
        }

        // Focus on name input
        if (worldNameInput != null) {
            worldNameInput.Select();
            worldNameInput.ActivateInputField();
        }

        // Generate new random seed
        if (seedInput != null) {
            seedInput.text = Random.Range(100000, 999999).ToString();
        }
    }

    void ShowLoadWorldPanel() {
        if (mainMenuPanel != null) {
            mainMenuPanel.SetActive(false);
        }

        if (newWorldPanel != null) {
            newWorldPanel.SetActive(false);
        }

        if (loadWorldPanel != null) {
            loadWorldPanel.SetActive(true);
        }

        RefreshSavedWorldsList();
    }

    void RefreshSavedWorldsList() {
        if (loadWorldContent == null) {
            Debug.LogError("Load World Content is not assigned!");
            return;
        }

        // Clear existing buttons
        foreach (Transform child in loadWorldContent) {
            Destroy(child.gameObject);
        }

        // Get saved worlds
        List<string> savedWorlds = saveLoadManager.GetSavedWorlds();

        if (savedWorlds == null || savedWorlds.Count == 0) {
            // Show "No saved worlds" message
            GameObject noWorldsObj = new GameObject("NoWorldsText");
            noWorldsObj.transform.SetParent(loadWorldContent, false);

            TextMeshProUGUI noWorldsText = noWorldsObj.AddComponent<TextMeshProUGUI>();
            noWorldsText.text = "No saved worlds found.\nCreate a new world to get started!";
            noWorldsText.alignment = TextAlignmentOptions.Center;
            noWorldsText.color = new Color(0.7f, 0.7f, 0.7f, 1f);
            noWorldsText.fontSize = 20;

            RectTransform rect = noWorldsObj.GetComponent<RectTransform>();
            rect.sizeDelta = new Vector2(0, 100);
            return;
        }

        // Create buttons for each saved world
        foreach (string worldName in savedWorlds) {
            GameObject buttonObj = Instantiate(worldButtonPrefab, loadWorldContent);
            WorldButton worldButton = buttonObj.GetComponent<WorldButton>();

            if (worldButton != null) {
                worldButton.Setup(worldName, OnWorldSelected);
            }
            else {
                Debug.LogError("WorldButton component not found on world button prefab!");
            }
        }
    }

    void CreateNewWorld() {
        if (worldNameInput == null || seedInput == null) {
            Debug.LogError("World name or seed input is not assigned!");
            return;
        }

        string worldName = worldNameInput.text.Trim();
        string seedText = seedInput.text.Trim();

        if (string.IsNullOrEmpty(worldName)) {
            ShowError("Please enter a world name!");
            return;
        }

        // Validate world name (no special characters that would cause issues in file names)
        if (worldName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0) {
            ShowError("World name contains invalid characters!");
            return;
        }

        // Check if world already exists
        if (saveLoadManager.WorldExists(worldName)) {
            ShowError("A world with this name already exists!");
            return;
        }

        // Parse seed
        int seed;

        if (string.IsNullOrEmpty(seedText)) {
            seed = Random.Range(100000, 999999);
        }
        else if (!int.TryParse(seedText, out seed)) {
            seed = seedText.GetHashCode();
        }

        // Create new world
        saveLoadManager.CreateNewWorld(worldName, seed);

        // Load the game scene
        LoadGameScene();

        Debug.Log($"Starting new world: {worldName} with seed: {seed}");
    }

    void OnWorldSelected(string worldName) {
        if (string.IsNullOrEmpty(worldName)) {
            Debug.LogError("World name is empty!");
            return;
        }

        saveLoadManager.LoadGame(worldName);
        LoadGameScene();
        Debug.Log("Loading world: " + worldName);
    }

    void LoadGameScene() {
        SceneManager.LoadScene("OutdoorsScene");
    }

    void QuitGame() {
        Debug.Log("Quitting game...");
        Application.Quit();

        #if UNITY_EDITOR
        UnityEditor.EditorApplication.isPlaying = false;
        #endif
    }

    void ShowError(string message) {
        Debug.LogError(message);
    }
}
