/*
 * Holds one block type's stats as fields editable in the inspector, and answers damage and mining
 * queries from them. Awake fills current health from maximum. After that, TakeDamage subtracts
 * damage from current health and reports whether the block should break. GetBreakTime and
 * GetHitsRequired both divide maximum health by a tool's destruction power.
 */
using UnityEngine;

/// <summary>
/// Defines attributes and stats for block items.
/// Attach this to block prefabs to define their properties.
/// </summary>
public class BlockAttributes : MonoBehaviour
{
    [Header("Item Information")]
    [Tooltip("Display name of this block")]
    public string blockName = "Block";
    [Tooltip("Icon to display in inventory")]
    public Sprite itemIcon;
    
    [Header("Combat Stats")]
    [Tooltip("Damage dealt when used as a weapon")]
    [Range(0f, 100f)]
    public float attackPower = 5f;
    
    [Header("Tool Stats")]
    [Tooltip("How effective this is at breaking other blocks")]
    [Range(0f, 100f)]
    public float destructionPower = 10f;
    
    [Header("Block Durability")]
    [Tooltip("How much damage this block can take before breaking")]
    [Range(1f, 1000f)]
    public float maxHealth = 100f;
    [Tooltip("Current health (runtime)")]
    [HideInInspector]
    public float currentHealth;
    
    [Header("Drop Settings")]
    [Tooltip("The physical drop prefab to spawn when broken")]
    public GameObject dropPrefab;
    [Tooltip("How many items to drop")]
    [Range(1, 10)]
    public int dropCount = 1;
    
    [Header("Stack Settings")]
    [Tooltip("Maximum stack size in inventory")]
    [Range(1, 999)]
    public int maxStackSize = 100;
    
    [HideInInspector]
    public GameObject originalPrefab;
    
    private void Awake()
    {
        // Sets each instance to full health before any TakeDamage call.
        currentHealth = maxHealth;
    }
    
    public bool TakeDamage(float damage)
    {
        currentHealth -= damage;
        // Health is not clamped, so it can go negative, and every later call keeps returning true.
        return currentHealth <= 0;
    }
    
    public float GetBreakTime(float toolDestructionPower)
    {
        // Guards the division below: a tool with zero or negative power can never break the block.
        if (toolDestructionPower <= 0)
            return float.PositiveInfinity;
        
        // Example: 100 health with power 10 gives 10.
        return maxHealth / toolDestructionPower;
    }
    
    public int GetHitsRequired(float toolDestructionPower)
    {
        if (toolDestructionPower <= 0)
            return int.MaxValue;
        
        // Partial hits round up: 100 health with power 30 gives 3.33, so 4 hits.
        return Mathf.CeilToInt(maxHealth / toolDestructionPower);
    }
}
