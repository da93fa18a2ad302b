/*
 * Shows one heart as a full or an empty sprite and, whenever the state flips, pulses its scale up
 * by scaleMultiplier and back. Awake records the resting scale so every pulse, even one that
 * interrupts another, starts from it and returns to it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages a single heart UI element. Switches between full and empty states.
/// </summary>
public class HeartUI : MonoBehaviour
{
    [Header("Heart Sprites")]
    [SerializeField] private Image heartImage;
    [SerializeField] private Sprite fullHeartSprite;
    [SerializeField] private Sprite emptyHeartSprite;
    
    [Header("Animation")]
    [SerializeField] private bool animateOnChange = true;
    [SerializeField] private float scaleDuration = 0.2f;
    [SerializeField] private float scaleMultiplier = 1.3f;
    
    /// <summary>
    /// This starts false, so the first call with true pulses and the first call with false does
    /// not.
    /// </summary>
    private bool currentState;
    private Coroutine scaleCoroutine;
    private Vector3 restingScale;
    
    private void Awake()
    {
        restingScale = transform.localScale;
    }
    
    public void SetHeartState(bool isFull)
    {
        // Without an image nothing changes, not even currentState, so the next call still counts
        // as a change.
        if (heartImage == null) return;
        
        heartImage.sprite = isFull ? fullHeartSprite : emptyHeartSprite;
        
        // Animate when state changes
        if (animateOnChange && isFull != currentState)
        {
            // Restarting stops the old pulse mid-scale; the new one starts from the resting scale.
            if (scaleCoroutine != null)
                StopCoroutine(scaleCoroutine);
            scaleCoroutine = StartCoroutine(ScaleHeart());
        }
        
        currentState = isFull;
    }
    
    private System.Collections.IEnumerator ScaleHeart()
    {
        Vector3 originalScale = restingScale;
        Vector3 targetScale = originalScale * scaleMultiplier;
        
        float timer = 0f;
        // Each half of the pulse lasts scaleDuration / 2, which is 0.1 s at the defaults, and
        // peaks at 1.3 times the resting scale.
        while (timer < scaleDuration / 2f)
        {
            timer += Time.deltaTime;
            transform.localScale = Vector3.Lerp(originalScale, targetScale, timer / (scaleDuration / 2f));
            yield return null;
        }
        
        timer = 0f;
        while (timer < scaleDuration / 2f)
        {
            timer += Time.deltaTime;
            transform.localScale = Vector3.Lerp(targetScale, originalScale, timer / (scaleDuration / 2f));
            yield return null;
        }
        
        // This returns the heart to its exact resting scale after the last partial step.
        transform.localScale = originalScale;
    }
    
    private void Reset()
    {
        heartImage = GetComponent<Image>();
    }
}
