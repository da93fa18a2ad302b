using UnityEngine;

[RequireComponent(typeof(Light))]
public class DiscoLight : MonoBehaviour
{
    [Header("Disco Settings")]
    [Tooltip("How fast the light changes color (seconds between color changes).")]
    public float colorChangeSpeed = 0.5f;

    [Tooltip("How smoothly the color transitions (0 = instant, 1 = very smooth).")]
    [Range(0f, 1f)]
    public float transitionSmoothness = 0.3f;

    [Tooltip("Brightness multiplier for the light intensity.")]
    public float intensityMultiplier = 1.5f;

    private Light discoLight;
    private Color targetColor;

    /// <summary>
    /// Start assigns discoLight, which Update uses without a check; RequireComponent keeps the
    /// Light present.
    /// </summary>
    void Start()
    {
        discoLight = GetComponent<Light>();
        targetColor = Random.ColorHSV(0f, 1f, 0.6f, 1f, 0.8f, 1f);

        // Start the color-changing coroutine
        StartCoroutine(ChangeColorRoutine());
    }

    void Update()
    {
        // Smoothly interpolate between current color and target color
        discoLight.color = Color.Lerp(discoLight.color, targetColor, transitionSmoothness);
    }

    private System.Collections.IEnumerator ChangeColorRoutine()
    {
        while (true)
        {
            // Pick a new random target color
            targetColor = Random.ColorHSV(0f, 1f, 0.7f, 1f, 0.8f, 1f);

            // Randomize intensity slightly for flickering effect
            discoLight.intensity = Random.Range(0.8f, 1.2f) * intensityMultiplier;

            // Wait before changing again
            yield return new WaitForSeconds(colorChangeSpeed);
        }
    }
}
