using UnityEngine;
using System.IO;

public class ScreenshotTaker : MonoBehaviour
{
    [Header("Screenshot Settings")]
    [Tooltip("Key to take a screenshot")]
    public KeyCode screenshotKey = KeyCode.F2;

    [Tooltip("Image file format (e.g., png, jpg)")]
    public string fileExtension = "png";

    [Header("Game Info")]
    [Tooltip("Name of the game (will appear in screenshot filename)")]
    public string gameName = "Terra";

    [Header("Sound Settings")]
    [Tooltip("Sound to play when a screenshot is taken")]
    public AudioClip screenshotSound;

    [Tooltip("Audio source to play the sound (optional)")]
    public AudioSource audioSource;

    void Start()
    {
        // If no audioSource is assigned, add one to the GameObject
        if (audioSource == null)
        {
            // Ensures a source exists so the sound plays without setup.
            audioSource = gameObject.AddComponent<AudioSource>();
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(screenshotKey))
        {
            TakeScreenshot();
        }
    }

    private void TakeScreenshot()
    {
        // Get the parent directory of the Data folder
        string parentDir = Directory.GetParent(Application.dataPath.Replace("_Data", "")).FullName;

        // Define the Screenshots folder path
        string screenshotDir = Path.Combine(parentDir, "Screenshots");

        // Create the folder if it doesn't exist
        if (!Directory.Exists(screenshotDir))
        {
            Directory.CreateDirectory(screenshotDir);
        }

        // Get the version from Unity Player Settings
        string version = Application.version;

        // Generate a unique filename with timestamp and version
        string timeStamp = System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
        string fileName = $"{gameName}_v{version}_{timeStamp}.{fileExtension}";

        // Define the full path for saving the screenshot
        string screenshotPath = Path.Combine(screenshotDir, fileName);

        // Capture the screenshot
        ScreenCapture.CaptureScreenshot(screenshotPath);

        Debug.Log($"📸 Screenshot saved to: {screenshotPath}");

        // Play sound if assigned
        if (screenshotSound != null && audioSource != null)
        {
            audioSource.PlayOneShot(screenshotSound);
        }
    }
}
