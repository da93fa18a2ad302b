/*
 * Lets keys 1 and 2 switch the Screen Space Reflection and Screen Space Global Illumination
 * overrides of one HDRP Volume on and off at runtime. Start finds both overrides in the volume's
 * profile and switches each one it finds off, so both effects begin disabled. Update then flips an
 * override's active flag on each key press.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;

public class TogglePostProcessingEffects : MonoBehaviour
{
    [Header("Assign the Volume that contains the effects")]
    public Volume targetVolume;

    private ScreenSpaceReflection ssr;
    private VolumeComponent ssgiComponent;

    void Start()
    {
        if (targetVolume == null)
        {
            Debug.LogError("Please assign the Volume that contains the SSR and SSGI overrides.");
            // Disabling the component stops Update, so the key handlers never run against a
            // missing volume.
            enabled = false;
            return;
        }

        // Try to get SSR
        targetVolume.profile.TryGet(out ssr);

        // Find SSGI by its type name
        foreach (var component in targetVolume.profile.components)
        {
            // Matching is a substring test on the type name, so the first profile component whose
            // type name contains this text is taken.
            if (component.GetType().Name.Contains("ScreenSpaceGlobalIllumination"))
            {
                ssgiComponent = component;
                break;
            }
        }

        if (ssr == null)
            Debug.LogWarning("No Screen Space Reflection override found in the Volume Profile.");

        if (ssgiComponent == null)
            Debug.LogWarning("No Screen Space Global Illumination override found in the Volume Profile.");

        if (ssr != null)
            ssr.active = false;

        if (ssgiComponent != null)
            ssgiComponent.active = false;
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1) && ssr != null)
        {
            ssr.active = !ssr.active;
            Debug.Log($"Screen Space Reflection: {(ssr.active ? "Enabled" : "Disabled")}");
        }

        if (Input.GetKeyDown(KeyCode.Alpha2) && ssgiComponent != null)
        {
            ssgiComponent.active = !ssgiComponent.active;
            Debug.Log($"Screen Space Global Illumination: {(ssgiComponent.active ? "Enabled" : "Disabled")}");
        }
    }
}
