/*
 * Swings a door between a closed and an open rotation when the player interacts with it, animating
 * the turn with a coroutine and playing a one-shot sound for each direction. The closed rotation
 * is read from the pivot, and the open rotation is always derived from it as an extra yaw of
 * openAngle. OnPlaced and UpdateRotation rebase both rotations and snap the pivot to match the
 * current state. Interact flips isOpen as soon as a swing starts and ignores input until the
 * isMoving flag clears.
 */
using UnityEngine;

public class Door : Interactable
{
    [Header("Door Settings")]
    [SerializeField] private float openAngle = 90f;
    [SerializeField] private float rotationSpeed = 2f;
    [SerializeField] private Transform doorPivot;
    
    [Header("Audio")]
    [SerializeField] private AudioClip openSound;
    [SerializeField] private AudioClip closeSound;
    [SerializeField] private AudioSource audioSource;
    
    private Quaternion closedRotation;
    private Quaternion openRotation;
    private bool isOpen = false;
    private bool isMoving = false;
    
    private void Start()
    {
        if (doorPivot == null)
        {
            doorPivot = transform;
        }
        
        closedRotation = doorPivot.rotation;
        
        // Multiplying on the right turns about the pivot's own Y axis, so a door closed at yaw 0
        // with openAngle 90 opens to yaw 90 wherever it faces.
        openRotation = closedRotation * Quaternion.Euler(0, openAngle, 0);
    }
    
    public void OnPlaced()
    {
        if (doorPivot == null)
        {
            doorPivot = transform;
        }
        
        // The pivot may have moved since Start, so the rotations are re-read here and the pivot
        // jumps to its state with no animation.
        closedRotation = doorPivot.rotation;
        openRotation = closedRotation * Quaternion.Euler(0, openAngle, 0);
        
        if (isOpen)
        {
            doorPivot.rotation = openRotation;
        }
        else
        {
            doorPivot.rotation = closedRotation;
        }
    }
    
    public override void Interact()
    {
        // A swing always finishes before the door can reverse, because presses that arrive
        // mid-swing are dropped.
        if (isMoving) return;

        if (isOpen)
        {
            CloseDoor();
        }
        else
        {
            OpenDoor();
        }
    }
    
    public override string GetInteractionText()
    {
        return isOpen ? "Close Door" : "Open Door";
    }
    
    /// <summary>
    /// The caller supplies the new closed rotation instead of having it read from the pivot.
    /// </summary>
    public void UpdateRotation(Quaternion newRotation)
    {
        closedRotation = newRotation;
        openRotation = closedRotation * Quaternion.Euler(0, openAngle, 0);

        if (isOpen)
        {
            doorPivot.rotation = openRotation;
        }
        else
        {
            doorPivot.rotation = closedRotation;
        }
    }
    
    private void OpenDoor()
    {
        if (isMoving) return;

        StopAllCoroutines();
        
        StartCoroutine(RotateDoor(openRotation));
        
        PlaySound(openSound);
        // isOpen changes at the start of the swing, so GetInteractionText names the next action
        // straight away.
        isOpen = true;
    }
    
    private void CloseDoor()
    {
        if (isMoving) return;

        StopAllCoroutines();
        
        StartCoroutine(RotateDoor(closedRotation));

        PlaySound(closeSound);
        isOpen = false;
    }
    
    private System.Collections.IEnumerator RotateDoor(Quaternion targetRotation)
    {
        isMoving = true;
        
        // The swing starts from wherever the pivot is now, not from the opposite end.
        Quaternion startRotation = doorPivot.rotation;
        float t = 0f;
        
        while (t < 1f)
        {
            // t grows by deltaTime times rotationSpeed, so a swing lasts about 1/rotationSpeed
            // seconds (0.5 s at the default 2); Slerp clamps any overshoot past 1.
            t += Time.deltaTime * rotationSpeed;
            doorPivot.rotation = Quaternion.Slerp(startRotation, targetRotation, t);
            yield return null;
        }

        // This puts the pivot exactly on the target after the last interpolated frame.
        doorPivot.rotation = targetRotation;
        isMoving = false;
    }
    
    private void PlaySound(AudioClip clip)
    {
        // If either the source or the clip is unset, the door moves without sound.
        if (audioSource != null && clip != null)
        {
            audioSource.PlayOneShot(clip);
        }
    }
}
