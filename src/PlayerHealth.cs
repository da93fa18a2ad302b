using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Manages player health system with 10 hearts.
/// Each heart = 1 health point (10 total HP).
/// </summary>
public class PlayerHealth : MonoBehaviour
{
    [Header("Health Settings")]
    [SerializeField] private int maxHearts = 10;
    /// <summary>
    /// Read before Start builds the UI; values above maxHearts are clamped only by later calls.
    /// </summary>
    [SerializeField] private int currentHealth = 10;
    
    [Header("UI References")]
    [SerializeField] private Transform heartsContainer;
    [SerializeField] private GameObject heartPrefab;
    
    private HeartUI[] heartUIs;
    
    public Action<int, int> OnHealthChanged; // current health, max health
    public Action OnDamageTaken;
    public Action OnHealed;
    
    private void Start()
    {
        InitializeHealthUI();
        UpdateHealthUI();
    }
    
    /// <summary>
    /// Initialize heart UI elements
    /// </summary>
    private void InitializeHealthUI()
    {
        foreach (Transform child in heartsContainer)
        {
            // Destroy is deferred to end of frame, so old children still count until then; new
            // hearts are appended after them.
            Destroy(child.gameObject);
        }
        
        heartUIs = new HeartUI[maxHearts];
        
        for (int i = 0; i < maxHearts; i++)
        {
            GameObject heartObj = Instantiate(heartPrefab, heartsContainer);
            // A prefab without HeartUI leaves a null slot, which UpdateHealthUI skips.
            heartUIs[i] = heartObj.GetComponent<HeartUI>();
        }
    }
    
    /// <summary>
    /// Damage player by specified amount
    /// </summary>
    public void TakeDamage(int damageAmount = 1)
    {
        // No effect at zero health, so damage events fire only while alive. A negative amount
        // would raise health here.
        if (currentHealth <= 0) 
            return;
        
        currentHealth = Mathf.Max(0, currentHealth - damageAmount);
        UpdateHealthUI();
        OnDamageTaken?.Invoke();
        OnHealthChanged?.Invoke(currentHealth, maxHearts);
        
        Debug.Log($"Player took {damageAmount} damage. Current health: {currentHealth}");
    }
    
    /// <summary>
    /// Heal player by specified amount
    /// </summary>
    public void Heal(int healAmount = 1)
    {
        // At full health this returns early, so OnHealed never fires for wasted heals.
        if (currentHealth >= maxHearts)
            return;
        
        currentHealth = Mathf.Min(maxHearts, currentHealth + healAmount);
        UpdateHealthUI();
        OnHealed?.Invoke();
        OnHealthChanged?.Invoke(currentHealth, maxHearts);
        
        Debug.Log($"Player healed {healAmount}. Current health: {currentHealth}");
    }
    
    /// <summary>
    /// Set health to specific value
    /// </summary>
    public void SetHealth(int newHealth)
    {
        currentHealth = Mathf.Clamp(newHealth, 0, maxHearts);
        UpdateHealthUI();
        OnHealthChanged?.Invoke(currentHealth, maxHearts);
    }
    
    /// <summary>
    /// Update all heart UI elements
    /// </summary>
    private void UpdateHealthUI()
    {
        // Heart i is full when i < currentHealth; with 7 health, hearts 0 to 6 are full and 7 to 9
        // empty.
        for (int i = 0; i < maxHearts; i++)
        {
            // heartUIs is created in Start, so calling this earlier would throw.
            if (heartUIs[i] != null)
            {
                heartUIs[i].SetHeartState(i < currentHealth);
            }
        }
    }
    
    public int CurrentHealth => currentHealth;
    public int MaxHearts => maxHearts;
    public bool IsFullHealth => currentHealth >= maxHearts;
    
    /// <summary>
    /// Test function - press to damage
    /// </summary>
    [ContextMenu("Take 1 Damage")]
    private void TestTakeDamage()
    {
        TakeDamage(1);
    }
    
    /// <summary>
    /// Test function - press to heal
    /// </summary>
    [ContextMenu("Heal 1 Heart")]
    private void TestHeal()
    {
        Heal(1);
    }
}
