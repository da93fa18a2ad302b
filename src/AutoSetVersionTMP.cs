/*
 * Writes "Version " plus Application.version into a TMP text, falling back to the TMP_Text on this
 * object; ExecuteAlways makes OnEnable refresh it in edit mode too.
 */
using UnityEngine;
using TMPro;

[ExecuteAlways]
public class AutoSetVersionTMP : MonoBehaviour
{
    [Header("Assign the TMP text here")]
    public TMP_Text versionText;

    [Tooltip("If true, automatically find a TMP_Text component on this GameObject")]
    public bool autoFindTMP = true;

    void OnEnable()
    {
        UpdateVersionText();
    }

    public void UpdateVersionText()
    {
        // An assigned text is kept; the lookup only fills an empty reference.
        if (autoFindTMP && versionText == null)
        {
            versionText = GetComponent<TMP_Text>();
        }

        if (versionText == null)
        {
            Debug.LogWarning("AutoSetVersionTMP: No TMP_Text assigned or found!");
            return;
        }

        string version = Application.version;
        versionText.text = "Version " + version;
    }
}
