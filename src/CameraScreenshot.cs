/*
 * Renders the attached camera once into an off-screen texture of the set size, copies it into CPU
 * memory and saves it as a timestamped PNG under the project's data folder. The camera is cached
 * only by OnValidate, so TakeScreenshot logs an error and returns until that has run.
 */
using UnityEngine;
using System.IO;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class CameraScreenshot : MonoBehaviour
{
    [Header("Screenshot Settings")]
    public int resolutionWidth = 256;
    public int resolutionHeight = 256;

    [Tooltip("Folder where screenshots will be saved. Leave empty to use 'Screenshots' inside the project folder.")]
    public string saveFolder = "Screenshots";

    private Camera cam;

    void OnValidate()
    {
        if (cam == null)
            cam = GetComponent<Camera>();
    }

    public void TakeScreenshot()
    {
        if (cam == null)
        {
            Debug.LogError("No camera found on this GameObject!");
            return;
        }

        // Determine save path
        string folderPath = string.IsNullOrEmpty(saveFolder)
            ? Path.Combine(Application.dataPath, "Screenshots")
            : Path.Combine(Application.dataPath, saveFolder);

        if (!Directory.Exists(folderPath))
            Directory.CreateDirectory(folderPath);

        // Create render texture
        RenderTexture renderTexture = new RenderTexture(resolutionWidth, resolutionHeight, 24);
        // The camera draws into the render texture only while it is the camera's target, and
        // ReadPixels reads from whichever texture is active, so both assignments must come before
        // the copy.
        cam.targetTexture = renderTexture;
        Texture2D screenshot = new Texture2D(resolutionWidth, resolutionHeight, TextureFormat.RGB24, false);

        // Render manually (in editor)
        cam.Render();

        RenderTexture.active = renderTexture;
        screenshot.ReadPixels(new Rect(0, 0, resolutionWidth, resolutionHeight), 0, 0);
        screenshot.Apply();

        // Clearing both hands the camera back to the screen before the texture it was using is
        // destroyed.
        cam.targetTexture = null;
        RenderTexture.active = null;

        DestroyImmediate(renderTexture);

        // Generate filename
        string timestamp = System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss");
        string filePath = Path.Combine(folderPath, $"Screenshot_{timestamp}.png");

        // Save PNG
        File.WriteAllBytes(filePath, screenshot.EncodeToPNG());
        DestroyImmediate(screenshot);
        Debug.Log($"📸 Screenshot saved to: {filePath}");
    }
}
