/*
 * Rotates the object about rotationAxis each frame while isRotating is set. It either turns
 * steadily at rotationSpeed degrees per second or swings between -maxAngle and +maxAngle. Start
 * copies startOnAwake and reverseDirection into the running state, and the public methods switch
 * the flag or change the speed at run time.
 */
using UnityEngine;

public class AdvancedRotator : MonoBehaviour
{
    public float rotationSpeed = 90f;
    public Vector3 rotationAxis = Vector3.up;
    public Space rotationSpace = Space.Self;
    
    [Header("Basic Settings")]
    public RotationMode rotationMode;
    public enum RotationMode
    {
        Continuous,
        PingPong,
        CustomPattern
    }
    
    [Header("Ping Pong Settings")]
    [Tooltip("Maximum rotation angle for ping pong mode")]
    public float maxAngle = 180f;
    public bool reverseDirection = false;
    
    [Header("Advanced Settings")]
    public bool startOnAwake = true;
    
    private bool isRotating = true;
    /// <summary>
    /// Sign applied to rotationSpeed. Only Start sets it from reverseDirection, so changing that
    /// field later has no effect; PingPong flips it at each end of the swing.
    /// </summary>
    private int direction = 1;
    /// <summary>
    /// Swing angle in degrees accumulated by PingPong, measured from the rest pose.
    /// </summary>
    private float currentRotation = 0f;

    void Start()
    {
        isRotating = startOnAwake;
        
        // Set initial direction
        if (reverseDirection)
        {
            direction = -1;
        }
    }

    void Update()
    {
        if (!isRotating) return;
        
        switch (rotationMode)
        {
            case RotationMode.Continuous:
                ContinuousRotation();
                break;
            case RotationMode.PingPong:
                PingPongRotation();
                break;
        }
    }

    void ContinuousRotation()
    {
        float rotationAmount = rotationSpeed * direction;
        transform.Rotate(rotationAxis, rotationAmount * Time.deltaTime, rotationSpace);
    }

    void PingPongRotation()
    {
        float rotationAmount = rotationSpeed * direction;
        currentRotation += rotationAmount * Time.deltaTime;

        // Example with speed 90 and maxAngle 180: the angle reaches 180 after 2 s, is clamped
        // there, and then falls to -180 over the next 4 s.
        if (Mathf.Abs(currentRotation) >= maxAngle)
        {
            direction *= -1;
            currentRotation = Mathf.Clamp(currentRotation, -maxAngle, maxAngle);
        }

        // Resetting to identity first makes the swing an absolute angle rather than adding to last
        // frame's turn, so any other local rotation is overwritten each frame.
        transform.localRotation = Quaternion.identity;
        transform.Rotate(rotationAxis, currentRotation, rotationSpace);
    }

    // Public methods for runtime control
    public void StartRotation()
    {
        isRotating = true;
    }

    public void StopRotation()
    {
        isRotating = false;
    }

    public void ToggleRotation()
    {
        isRotating = !isRotating;
    }

    public void SetRotationSpeed(float newSpeed)
    {
        rotationSpeed = newSpeed;
    }
}
