/*
 * Each frame, casts a ray from the centre of the player camera's screen and tracks the nearest
 * valid interactable within range. The interaction key then triggers that target. The tracked
 * target gets OnHoverEnter when it becomes current and OnHoverExit when it is replaced or lost, so
 * hover calls stay paired. The check runs before input, so a key press acts on this frame's
 * target.
 */
using UnityEngine;

public class PlayerInteraction : MonoBehaviour
{
    [Header("References")]
    public Camera playerCamera;
    
    [Header("Interaction Settings")]
    public float interactionRange = 3f;
    public KeyCode interactionKey = KeyCode.E;
    /// <summary>
    /// A value of -1 sets every bit, so by default the ray tests all layers.
    /// </summary>
    public LayerMask interactionLayerMask = -1;
    
    private Interactable currentInteractable;
    
    private void Start()
    {
        if (playerCamera == null)
        {
            playerCamera = Camera.main;
        }
    }
    
    private void Update()
    {
        CheckForInteractables();
        HandleInteractionInput();
    }
    
    private void CheckForInteractables()
    {
        Ray ray = playerCamera.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2, 0));
        RaycastHit hit;
        
        if (Physics.Raycast(ray, out hit, interactionRange, interactionLayerMask))
        {
            Interactable interactable = hit.collider.GetComponent<Interactable>();
            
            if (interactable != null && interactable.CanInteract())
            {
                if (currentInteractable != interactable)
                {
                    if (currentInteractable != null)
                    {
                        currentInteractable.OnHoverExit();
                    }
                    
                    currentInteractable = interactable;
                    currentInteractable.OnHoverEnter();
                }
                // Keeps the current target. The clearing below runs only on no hit, no
                // Interactable, or CanInteract returning false.
                return;
            }
        }
        
        if (currentInteractable != null)
        {
            currentInteractable.OnHoverExit();
            currentInteractable = null;
        }
    }
    
    private void HandleInteractionInput()
    {
        if (Input.GetKeyDown(interactionKey) && currentInteractable != null)
        {
            currentInteractable.Interact();
        }
    }
}
