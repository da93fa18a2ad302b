using UnityEngine;

/// <summary>
/// Controls day/night cycle by rotating the sun/directional light.
/// Attach this to a Directional Light in your scene.
/// </summary>
public class DayNightCycle : MonoBehaviour
{
    [Header("Cycle Settings")]
    [Tooltip("How many real-time seconds one full day lasts.")]
    public float dayLengthInSeconds = 120f;
    
    [Tooltip("Start time of day in degrees (0 = midnight, 90 = sunrise, 180 = noon, 270 = sunset).")]
    [Range(0f, 360f)]
    public float startRotation = 0f;

    [Header("Lighting Settings (Optional)")]
    [Tooltip("Automatically adjust light intensity based on angle.")]
    public bool adjustLightIntensity = true;
    
    [Tooltip("Maximum light intensity at noon.")]
    public float maxIntensity = 1f;
    
    [Tooltip("Minimum light intensity at midnight.")]
    public float minIntensity = 0f;

    /// <summary>
    /// Degrees per second, e.g. 360 / 120 = 3. It is computed once in Start, so later changes to
    /// dayLengthInSeconds have no effect.
    /// </summary>
    private float rotationSpeed;

    void Start()
    {
        // Calculate rotation speed based on day length
        rotationSpeed = 360f / dayLengthInSeconds;
        
        // Set initial rotation
        transform.rotation = Quaternion.Euler(startRotation, 0f, 0f);
    }

    void Update()
    {
        // Rotate around X-axis (simulates sun rising/setting)
        transform.Rotate(Vector3.right, rotationSpeed * Time.deltaTime);

        // Adjust intensity based on whether light is above horizon
        if (adjustLightIntensity && TryGetComponent(out Light light))
        {
            // Calculate how much light is "on" based on the angle
            float lightHeight = Mathf.Clamp01(Vector3.Dot(transform.forward, Vector3.down));
            light.intensity = Mathf.Lerp(minIntensity, maxIntensity, lightHeight);
        }
    }
}
