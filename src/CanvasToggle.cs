using UnityEngine;

public class CanvasToggle : MonoBehaviour
{
    [Header("Toggle Key")]
    public KeyCode toggleKey = KeyCode.F1;

    [Header("Canvas Reference")]
    public Canvas targetCanvas;

    void Start()
    {
        if (targetCanvas == null)
        {
            targetCanvas = GetComponent<Canvas>();
        }

        if (targetCanvas != null)
        {
            // Canvas is forced visible at start regardless of its saved state.
            targetCanvas.gameObject.SetActive(true);
        }
        else
        {
            Debug.LogWarning("No Canvas found! Please assign a Canvas to the CanvasToggle script.");
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(toggleKey))
        {
            ToggleCanvas();
        }
    }

    public void ToggleCanvas()
    {
        if (targetCanvas != null)
        {
            // Uses activeSelf, so a canvas hidden by an inactive parent still toggles its own
            // flag. A canvas on this object or above it is only switched off as a component, since
            // deactivating it would stop this script too.
            bool ownCanvas = transform.IsChildOf(targetCanvas.transform);
            bool isActive = ownCanvas ? !targetCanvas.enabled : !targetCanvas.gameObject.activeSelf;
            if (ownCanvas)
                targetCanvas.enabled = isActive;
            else
                targetCanvas.gameObject.SetActive(isActive);
            Debug.Log("Canvas " + (isActive ? "activated" : "deactivated"));
        }
    }

}
