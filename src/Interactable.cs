/*
 * Base class for objects the player can use: subclasses supply the action and its prompt, the
 * hover hooks log interactionText, and CanInteract returns the inspector flag.
 */
using UnityEngine;

public abstract class Interactable : MonoBehaviour
{
    [Header("Interactable Settings")]
    [SerializeField] protected string interactionText = "Interact";
    [SerializeField] protected bool canBeInteracted = true;

    public abstract void Interact();

    public abstract string GetInteractionText();

    public virtual void OnHoverEnter()
    {
        Debug.Log($"Looking at: {interactionText}");
    }

    public virtual void OnHoverExit()
    {
        Debug.Log($"Stopped looking at: {interactionText}");
    }

    public virtual bool CanInteract()
    {
        return canBeInteracted;
    }
}
