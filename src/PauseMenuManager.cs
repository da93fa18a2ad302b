using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Drives the in-game pause menu. While paused, time is frozen and the player controller is off.
/// isSaving blocks Escape and the menu buttons until a save finishes.
/// </summary>
public class PauseMenuManager : MonoBehaviour
{
    [Header("UI References")]
    public GameObject pauseMenuPanel;
    public Button resumeButton;
    public Button saveButton;
    public Button saveAndQuitButton;
    public Button quitWithoutSaveButton;
    public TextMeshProUGUI statusText;

    [Header("References")]
    private SaveLoadManager saveLoadManager;
    private FirstPersonController playerController;

    private bool isPaused = false;
    /// <summary>
    /// Set for the whole save coroutine, including its closing message wait, so a second save or an
    /// Escape toggle cannot overlap it.
    /// </summary>
    private bool isSaving = false;

    void Start()
    {
        saveLoadManager = FindObjectOfType<SaveLoadManager>();
        playerController = FindObjectOfType<FirstPersonController>();

        if (saveLoadManager == null)
        {
            Debug.LogError("SaveLoadManager not found!");
        }

        // Create pause menu if not assigned
        if (pauseMenuPanel == null)
        {
            CreatePauseMenu();
        }

        // Setup button listeners
        if (resumeButton != null)
            resumeButton.onClick.AddListener(ResumeGame);

        if (saveButton != null)
            saveButton.onClick.AddListener(SaveGame);

        if (saveAndQuitButton != null)
            saveAndQuitButton.onClick.AddListener(SaveAndQuit);

        if (quitWithoutSaveButton != null)
            quitWithoutSaveButton.onClick.AddListener(QuitWithoutSave);

        // Hide pause menu initially
        if (pauseMenuPanel != null)
            pauseMenuPanel.SetActive(false);
    }

    void Update()
    {
        // Toggle pause with Escape key
        if (Input.GetKeyDown(KeyCode.Escape) && !isSaving)
        {
            if (isPaused)
                ResumeGame();
            else
                PauseGame();
        }
    }

    void PauseGame()
    {
        isPaused = true;

        // Show pause menu
        if (pauseMenuPanel != null)
            pauseMenuPanel.SetActive(true);

        // Pause game time
        Time.timeScale = 0f;

        // Unlock cursor for menu
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // Disable player controls
        if (playerController != null)
            playerController.enabled = false;

        // Clear status
        if (statusText != null)
            statusText.text = "";

        Debug.Log("Game paused");
    }

    void ResumeGame()
    {
        // This method also runs from the resume button. The cursor is re-locked here because
        // PauseGame unlocked it for the menu.
        isPaused = false;

        // Hide pause menu
        if (pauseMenuPanel != null)
            pauseMenuPanel.SetActive(false);

        // Resume game time
        Time.timeScale = 1f;

        // Lock cursor for gameplay
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        // Enable player controls
        if (playerController != null)
            playerController.enabled = true;

        Debug.Log("Game resumed");
    }

    void SaveGame()
    {
        if (isSaving)
            return;

        if (saveLoadManager == null)
        {
            ShowStatus("Error: SaveLoadManager not found!", Color.red);
            return;
        }

        if (string.IsNullOrEmpty(saveLoadManager.currentWorldName))
        {
            ShowStatus("Error: No world loaded!", Color.red);
            return;
        }

        // The coroutine runs on this component. A scene load that destroys this object stops it
        // partway.
        StartCoroutine(SaveGameCoroutine());
    }

    System.Collections.IEnumerator SaveGameCoroutine()
    {
        isSaving = true;

        // The waits use real time because timeScale is 0 while paused. A scaled wait would never
        // finish.
        ShowStatus("Saving game...", Color.yellow);

        // Wait briefly to update UI
        yield return new WaitForSecondsRealtime(0.1f);

        // Save the game
        if (saveLoadManager.SaveGame())
            ShowStatus("Game saved successfully!", Color.green);
        else
            ShowStatus("Failed to save game!", Color.red);

        // Wait to show success message
        yield return new WaitForSecondsRealtime(1f);

        // Cleared only after the one-second message, so Escape and the buttons stay blocked for
        // about 1.1 seconds per save.
        isSaving = false;
    }

    void SaveAndQuit()
    {
        if (isSaving)
            return;

        StartCoroutine(SaveAndQuitCoroutine());
    }

    System.Collections.IEnumerator SaveAndQuitCoroutine()
    {
        // Set before the checks and cleared only when the save fails. Every other path ends in a
        // scene load, and this keeps further clicks out until then.
        isSaving = true;

        if (saveLoadManager == null)
        {
            Debug.LogError("SaveLoadManager not found! Quitting without save...");
            // With no manager or no world name, the game leaves without saving instead of staying
            // paused.
            QuitToMainMenu();
            yield break;
        }

        if (string.IsNullOrEmpty(saveLoadManager.currentWorldName))
        {
            Debug.LogError("No world loaded! Quitting without save...");
            QuitToMainMenu();
            yield break;
        }

        ShowStatus("Saving game...", Color.yellow);

        // Wait briefly to update UI
        yield return new WaitForSecondsRealtime(0.1f);

        // Save the game; a failed save stays in the pause menu, so the world is not left unsaved
        if (!saveLoadManager.SaveGame())
        {
            ShowStatus("Failed to save game!", Color.red);
            isSaving = false;
            yield break;
        }

        ShowStatus("Game saved! Returning to main menu...", Color.green);

        // Wait to show success message
        yield return new WaitForSecondsRealtime(1f);

        Debug.Log("Game saved, returning to main menu");

        // Return to main menu
        QuitToMainMenu();
    }

    void QuitWithoutSave()
    {
        if (isSaving)
            return;

        ShowStatus("Quitting without saving...", Color.yellow);

        Debug.Log("Quitting without save");
        QuitToMainMenu();
    }

    /// <summary>
    /// timeScale and cursor state outlive scene loads. Without this reset, the next scene would
    /// start frozen, because the game is paused when this runs.
    /// </summary>
    void QuitToMainMenu()
    {
        // Make sure time scale is reset
        Time.timeScale = 1f;

        // Unlock cursor
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // Load main menu scene
        SceneManager.LoadScene("MainMenu");
    }

    void ShowStatus(string message, Color color)
    {
        if (statusText != null)
        {
            statusText.text = message;
            statusText.color = color;
        }

        Debug.Log(message);
    }

    void CreatePauseMenu()
    {
        Debug.LogWarning("Pause menu panel not assigned! Please assign it in the inspector or use the Pause Menu Generator tool.");
    }

    // Auto-save when quitting the application
    void OnApplicationQuit()
    {
        // Unity also calls this when Play mode stops in the editor. It saves even if the game is
        // paused, and skips saving when no world is loaded.
        if (saveLoadManager != null && !string.IsNullOrEmpty(saveLoadManager.currentWorldName))
        {
            Debug.Log("Application quitting - auto-saving...");
            saveLoadManager.SaveGame();
        }
    }
}
