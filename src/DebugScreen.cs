/*
 * Shows an on-screen debug overlay in a TextMeshPro label that the toggle key (F3 by default)
 * hides and shows. Two endless coroutines started in Start sample data in the background. One
 * turns the frame count kept by Update into an FPS figure every half second, and the other reads
 * allocated memory every second. While the label is active, Update rebuilds all of its text each
 * frame from those cached values, the tracked transform and system info. The tracked transform is
 * looked up once at start or set through SetPlayerTransform.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Profiling;
using System.Collections;

public class DebugScreen : MonoBehaviour
{
    [Header("Debug Text Reference")]
    public TextMeshProUGUI debugText;
    
    [Header("Toggle Key")]
    public KeyCode toggleKey = KeyCode.F3;
    
    [Header("Debug Information")]
    public bool showFPS = true;
    public bool showMemory = true;
    public bool showPosition = true;
    public bool showRotation = true;
    public bool showVersion = true;
    
    /// <summary>
    /// Cleared and rebuilt from scratch on every UpdateDebugInfo call, so it never carries text
    /// over between frames.
    /// </summary>
    private string debugInfo = "";
    
    /// <summary>
    /// Incremented once per Update and reset to zero by CalculateFPS after each half-second sample.
    /// </summary>
    private int frames = 0;
    private float fps = 0f;
    private float timer = 0f;
    private float memoryUsage = 0f;
    /// <summary>
    /// Peak of memoryUsage since this component started; it only ever grows.
    /// </summary>
    private float maxMemoryUsage = 0f;
    /// <summary>
    /// Stays null when neither a "Player"-tagged object nor a main camera exists, which silently
    /// drops the position and rotation sections.
    /// </summary>
    private Transform playerTransform;

    private void Start()
    {
        if (debugText != null)
        {
            // The overlay starts hidden, so nothing is built until the first toggle.
            debugText.gameObject.SetActive(false);
        }
        else
        {
            Debug.LogWarning("Debug Text (TMP) not assigned!");
        }

        // Runs only once, so a player spawned later is not picked up unless SetPlayerTransform is
        // called.
        FindPlayerTransform();
        
        // Start FPS counter
        StartCoroutine(CalculateFPS());
        
        // Start memory counter
        StartCoroutine(UpdateMemoryUsage());
    }

    private void Update()
    {
        // Check for toggle key press
        if (Input.GetKeyDown(toggleKey))
        {
            ToggleDebugText();
        }

        // Count frames for FPS
        frames++;

        // Update debug info if text is visible
        if (debugText != null && debugText.gameObject.activeSelf)
        {
            // The null check here is what keeps UpdateDebugInfo safe, since it writes to debugText
            // without checking it.
            UpdateDebugInfo();
        }
    }

    private void ToggleDebugText()
    {
        if (debugText != null)
        {
            bool newState = !debugText.gameObject.activeSelf;
            debugText.gameObject.SetActive(newState);

            Debug.Log("Debug text " + (newState ? "activated" : "deactivated"));
        }
    }

    /// <summary>
    /// Assumes debugText is non-null. The OS, CPU, GPU, RAM and controls sections are added
    /// regardless of the show flags.
    /// </summary>
    private void UpdateDebugInfo()
    {
        // Build debug info string
        debugInfo = "";

        // Version info
        if (showVersion)
        {
            debugInfo += $"<color=#00FF00>Unity {Application.unityVersion}</color>\n";
            debugInfo += $"<color=#00FF00>Platform: {Application.platform}</color>\n\n";
        }

        // FPS info
        if (showFPS)
        {
            debugInfo += $"<color=#FFFF00>FPS: {fps:0.0}</color>\n";
        }

        // Memory info
        if (showMemory)
        {
            debugInfo += $"<color=#FF6B6B>Memory: {memoryUsage:0.0} MB</color>\n";
            debugInfo += $"<color=#FF6B6B>Max Memory: {maxMemoryUsage:0.0} MB</color>\n";
        }

        // Position info
        if (showPosition && playerTransform != null)
        {
            Vector3 pos = playerTransform.position;
            debugInfo += "\n<color=#00FFFF>Position:</color>\n";
            debugInfo += $"<color=#00FFFF>X: {pos.x:0.00}</color>\n";
            debugInfo += $"<color=#00FFFF>Y: {pos.y:0.00}</color>\n";
            debugInfo += $"<color=#00FFFF>Z: {pos.z:0.00}</color>\n";
        }

        // Rotation info
        if (showRotation && playerTransform != null)
        {
            // Unity reports Euler angles in the 0 to 360 range, so a small negative tilt shows as,
            // for example, 355.00.
            Vector3 rot = playerTransform.eulerAngles;
            debugInfo += "\n<color=#FF00FF>Rotation:</color>\n";
            debugInfo += $"<color=#FF00FF>X: {rot.x:0.00}</color>\n";
            debugInfo += $"<color=#FF00FF>Y: {rot.y:0.00}</color>\n";
            debugInfo += $"<color=#FF00FF>Z: {rot.z:0.00}</color>\n";
        }

        // System info
        debugInfo += $"\n<color=#FFA500>OS: {SystemInfo.operatingSystem}</color>\n";
        debugInfo += $"<color=#FFA500>CPU: {SystemInfo.processorType}</color>\n";
        debugInfo += $"<color=#FFA500>GPU: {SystemInfo.graphicsDeviceName}</color>\n";
        debugInfo += $"<color=#FFA500>RAM: {SystemInfo.systemMemorySize} MB</color>\n";
        
        debugInfo += $"\n<color=#FFFFFF>=== CONTROLS ===</color>\n";
        debugInfo += $"<color=#FFFFFF>WASD - Move</color>\n";
        debugInfo += $"<color=#FFFFFF>Spacebar - Jump</color>\n";
        debugInfo += $"<color=#FFFFFF>Shift - Run</color>\n";
        debugInfo += $"<color=#FFFFFF>Tab - Inventory</color>\n";
        debugInfo += $"<color=#FFFFFF>Left Mouse Button - Destroy Block</color>\n";
        debugInfo += $"<color=#FFFFFF>Right Mouse Button - Place Block</color>\n";
        debugInfo += $"<color=#FFFFFF>R - Rotate Block</color>\n";
        debugInfo += $"<color=#FFFFFF>V - Switch Perspectives</color>\n";
        debugInfo += $"<color=#FFFFFF>B - Toggle Fly</color>\n";
        debugInfo += $"<color=#FFFFFF>I - Skins Inventory</color>\n";
        debugInfo += $"<color=#FFFFFF>F2 - Screenshot</color>\n";
        debugInfo += $"<color=#FFFFFF>F3 - Toggle Debug Screen</color>\n";
        
        // Update the text component
        debugText.text = debugInfo;
    }

    private IEnumerator CalculateFPS()
    {
        while (true)
        {
            // Calculate FPS every 0.5 seconds
            yield return new WaitForSeconds(0.5f);
            
            // Converts a half-second count to a per-second rate. For example, 30 frames counted in
            // 0.5 s gives 60.0 FPS. Until the first sample completes, the overlay shows 0.0.
            fps = frames / 0.5f;
            frames = 0;
        }
    }

    private IEnumerator UpdateMemoryUsage()
    {
        while (true)
        {
            // Update memory usage every second
            memoryUsage = Profiler.GetTotalAllocatedMemoryLong() / (1048576f); // Convert to MB
            // The allocated byte total is divided by 1048576 (1024 × 1024) to get MB. For example,
            // 524288000 bytes gives 500.0 MB.
            maxMemoryUsage = Mathf.Max(maxMemoryUsage, memoryUsage);
            
            // Sampling happens before the wait, so a memory value exists from the first frame,
            // unlike FPS.
            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// Prefers an object tagged "Player" and falls back to the main camera, stopping at the first
    /// match.
    /// </summary>
    private void FindPlayerTransform()
    {
        // Try to find player
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        if (player != null)
        {
            playerTransform = player.transform;
            return;
        }
        
        // Try to find main camera
        Camera mainCamera = Camera.main;
        if (mainCamera != null)
        {
            playerTransform = mainCamera.transform;
            return;
        }
        
        Debug.LogWarning("No player transform found! Position/Rotation data will not be available.");
    }

    // Method to manually set player transform
    public void SetPlayerTransform(Transform newTransform)
    {
        // Replaces whatever FindPlayerTransform chose; passing null hides position and rotation.
        playerTransform = newTransform;
    }
    
    // Method to add custom debug information
    public void AddCustomDebugInfo(string info)
    {
        if (debugText != null && debugText.gameObject.activeSelf)
        {
            // The appended line lasts only until the next UpdateDebugInfo, which rewrites the text
            // every frame while the label is visible.
            debugText.text += "\n" + info;
        }
    }
    
    // Method to show debug text
    public void ShowDebugText()
    {
        if (debugText != null)
        {
            debugText.gameObject.SetActive(true);
        }
    }
    
    // Method to hide debug text
    public void HideDebugText()
    {
        if (debugText != null)
        {
            debugText.gameObject.SetActive(false);
        }
    }
    
    // Method to check if debug text is visible
    public bool IsDebugTextVisible()
    {
        // Reports false when no label is assigned, matching the checks used by Update.
        return debugText != null && debugText.gameObject.activeSelf;
    }
}
