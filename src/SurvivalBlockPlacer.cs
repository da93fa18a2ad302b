/*
 * Lets a first-person player place blocks on a grid and break them with repeated hits, turning
 * broken blocks into item drops and recording their grid cells. Each frame Update runs placement
 * and then breaking, unless the inventory is open. Both actions cast a ray from the centre of the
 * screen. Breaking keeps one target at a time in targetBlock, targetAttributes and
 * startBreakingPosition: StartBreaking hits once at once, later hits wait for hitCooldown, each
 * hit shakes the block, and BreakBlock spawns drops once TakeDamage reports the block destroyed.
 * The brokenBlocks list is exposed through public get, load and clear methods.
 */
using UnityEngine;
using System.Collections.Generic;

public class SurvivalBlockPlacer : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Camera playerCamera;
    [SerializeField] private SurvivalInventory inventory;
    
    [Header("Settings")]
    [SerializeField] private float maxPlacementDistance = 10f;
    /// <summary>
    /// Cell size used for snapping, for the overlap check radius and for the size of any
    /// BoxCollider added to a placed block.
    /// </summary>
    [SerializeField] private float gridSize = 1f;
    /// <summary>
    /// A value of -1 sets every bit, so the raycasts hit all layers.
    /// </summary>
    [SerializeField] private LayerMask placementLayerMask = -1;
    /// <summary>
    /// Seconds between placements while the right button is held.
    /// </summary>
    [SerializeField] private float placeRate = 0.15f;
    /// <summary>
    /// Only used when no inventory is found, because otherwise the inventory supplies the power.
    /// </summary>
    [SerializeField] private float emptyHandDestructionPower = 5f;
    /// <summary>
    /// Minimum seconds between hits on the same target block.
    /// </summary>
    [SerializeField] private float hitCooldown = 0.3f;
    
    [Header("Breaking System")]
    [SerializeField] private GameObject breakEffectPrefab;
    [Header("Breaking Visuals")]
    [SerializeField] private float shakeIntensity = 0.1f;
    [SerializeField] private float shakeDuration = 0.2f;
    
    /// <summary>
    /// Handle to the running shake, so a new hit or a reset can stop it first.
    /// </summary>
    private Coroutine shakeCoroutine;
    
    [Header("Audio")]
    [SerializeField] private AudioClip placeSound;
    [SerializeField] private AudioClip breakSound;
    [SerializeField] private AudioClip hitSound;
    /// <summary>
    /// Hit sounds play at half of this value.
    /// </summary>
    [SerializeField] private float soundVolume = 0.7f;
    
    /// <summary>
    /// Both timestamps are in Time.time seconds.
    /// </summary>
    private float nextPlaceTime = 0f;
    private float nextHitTime = 0f;
    private AudioSource audioSource;
    private FirstPersonController playerController;
    
    // Block removal tracking
    private List<Vector3> brokenBlocks = new List<Vector3>();
    
    // Target tracking for breaking
    private GameObject targetBlock;
    private BlockAttributes targetAttributes;
    private float breakProgress = 0f;
    /// <summary>
    /// Position the block is moved back to when breaking resets, which undoes any shake offset left
    /// behind.
    /// </summary>
    private Vector3 startBreakingPosition;
    
    private void Start()
    {
        if (playerCamera == null) playerCamera = Camera.main;
        if (inventory == null) inventory = GetComponent<SurvivalInventory>();
        
        playerController = GetComponent<FirstPersonController>();
        
        audioSource = GetComponent<AudioSource>();
        // An AudioSource is added only when none exists, and only that added one gets soundVolume.
        // PlayOneShot then scales by soundVolume again, so with 0.7 a place sound plays at about
        // 0.49.
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            audioSource.spatialBlend = 0.7f;
            audioSource.volume = soundVolume;
        }
    }
    
    /// <summary>
    /// While the inventory is open this returns early, so the current target and any shake are left
    /// as they are.
    /// </summary>
    private void Update()
    {
        // Don't interact if inventory is open
        if (inventory != null && inventory.IsInventoryOpen())
            return;
        
        HandleBlockPlacement();
        HandleBlockBreaking();
    }
    
    private void HandleBlockPlacement()
    {
        // The button being held repeats placement every placeRate seconds. The timer moves forward
        // even when PlaceBlock places nothing, for example after a raycast miss.
        if (Input.GetMouseButton(1) && Time.time >= nextPlaceTime)
        {
            if (inventory != null && inventory.HasEquippedItem())
            {
                PlaceBlock();
                nextPlaceTime = Time.time + placeRate;
            }
        }
    }
    
    private void HandleBlockBreaking()
    {
        if (Input.GetMouseButton(0))
        {
            // A viewport point of (0.5, 0.5) is the centre of the screen.
            Ray ray = playerCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
            if (Physics.Raycast(ray, out RaycastHit hit, maxPlacementDistance, placementLayerMask))
            {
                GameObject clickedObject = hit.collider.gameObject;
                BlockAttributes blockAttrs = clickedObject.GetComponent<BlockAttributes>();
                
                // A hit on a collider without BlockAttributes changes nothing, so the current
                // target is kept.
                if (blockAttrs != null)
                {
                    // Looking at a different block goes through StartBreaking, which restores the
                    // old target's position and restarts the hit timing on the new one.
                    if (clickedObject == targetBlock)
                    {
                        // Still holding same block - continue breaking with cooldown
                        if (Time.time >= nextHitTime)
                        {
                            ContinueBreaking();
                            nextHitTime = Time.time + hitCooldown;
                        }
                    }
                    else
                    {
                        // Started looking at new block - reset and start fresh
                        StartBreaking(clickedObject, blockAttrs);
                    }
                }
            }
            else
            {
                // Breaking resets when the ray hits nothing in range or the left button is
                // released.
                ResetBreaking();
            }
        }
        else
        {
            ResetBreaking();
        }
    }
    
    private void PlaceBlock()
    {
        Ray ray = playerCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        
        if (Physics.Raycast(ray, out RaycastHit hit, maxPlacementDistance, placementLayerMask))
        {
            // A half-cell step along the surface normal moves the point into the neighbouring cell
            // before rounding. With gridSize 1, a hit on the top face of a block centred at y 0
            // gives y 0.5 + 0.5 = 1.0, so the new block goes into the cell above.
            Vector3 placementPos = GetGridPosition(hit.point + hit.normal * gridSize * 0.5f);
            
            // The sphere radius is 0.3 cells. Only colliders with BlockAttributes stop placement,
            // so other colliders in the cell do not.
            Collider[] existing = Physics.OverlapSphere(placementPos, gridSize * 0.3f);
            bool canPlace = true;
            
            foreach (Collider col in existing)
            {
                if (col.GetComponent<BlockAttributes>() != null)
                {
                    canPlace = false;
                    break;
                }
            }
            
            if (canPlace)
            {
                GameObject prefab = inventory.GetEquippedBlockPrefab();
                // When there is no prefab, nothing is placed and no item is used up.
                if (prefab != null)
                {
                    // Instantiate the block
                    GameObject block = Instantiate(prefab, placementPos, Quaternion.identity);
                    
                    // CRITICAL: Set originalPrefab immediately for player-placed blocks
                    BlockAttributes attrs = block.GetComponent<BlockAttributes>();
                    if (attrs != null)
                    {
                        // Storing the prefab lets BreakBlock later drop the same inventory item.
                        attrs.originalPrefab = prefab;
                        Debug.Log($"Placed block: {prefab.name}, stored originalPrefab: {attrs.originalPrefab.name}");
                    }
                    else
                    {
                        Debug.LogError($"Placed block {block.name} has no BlockAttributes component!");
                    }
                    
                    // A cell-sized BoxCollider is added when the prefab has none, so later
                    // raycasts and overlap checks can find the block.
                    if (block.GetComponent<Collider>() == null)
                    {
                        BoxCollider col = block.AddComponent<BoxCollider>();
                        col.size = Vector3.one * gridSize;
                    }
                    
                    // Remove from selected slot
                    inventory.UseEquippedItem();
                    
                    // Play sound
                    PlayPlaceSound();
                }
            }
        }
    }
    
    private void StartBreaking(GameObject block, BlockAttributes attributes)
    {
        // The previous target's shake stops here, and that block goes back to its place.
        ResetBreaking();
        targetBlock = block;
        targetAttributes = attributes;
        breakProgress = 0f;
        // Recorded after ResetBreaking has put the previous target back, and before any shake
        // moves this block.
        startBreakingPosition = block.transform.position;
        // The next hit on this block waits for hitCooldown, like every later one.
        nextHitTime = Time.time + hitCooldown;
        
        // Apply first hit immediately
        ContinueBreaking();
    }
    
    private void ContinueBreaking()
    {
        // Also catches a target destroyed by other code, since a destroyed Unity object compares
        // equal to null.
        if (targetBlock == null || targetAttributes == null)
        {
            ResetBreaking();
            return;
        }
        
        // Apply damage based on equipped item
        float destructionPower = inventory != null 
            ? inventory.CurrentDestructionPower 
            : emptyHandDestructionPower;
        
        // A true result means this hit finished the block. The sound, shake and particles below
        // still run before BreakBlock.
        bool isDestroyed = targetAttributes.TakeDamage(destructionPower);
        
        Debug.Log($"Hit block: {targetBlock.name}, Health: {targetAttributes.currentHealth}/{targetAttributes.maxHealth}, Destroyed: {isDestroyed}, originalPrefab: {targetAttributes.originalPrefab != null}");
        
        // Play hit sound
        PlayHitSound();
        
        // Stop any existing shake
        if (shakeCoroutine != null)
        {
            StopCoroutine(shakeCoroutine);
        }

        // Shake the block
        shakeCoroutine = StartCoroutine(ShakeBlock(targetBlock.transform));

        // Spawn break particles if available
        if (breakEffectPrefab != null)
        {
            // Particles spawn on every hit, not only on the final one.
            Instantiate(breakEffectPrefab, targetBlock.transform.position, Quaternion.identity);
        }

        // Check if block should be destroyed
        if (isDestroyed)
        {
            BreakBlock();
        }
    }
    
    private System.Collections.IEnumerator ShakeBlock(Transform blockTransform)
    {
        if (blockTransform == null) yield break;

        // The shake starts from the block's current position and returns to it at the end.
        Vector3 originalPosition = blockTransform.position;
        float elapsed = 0f;

        while (elapsed < shakeDuration)
        {
            // Checked every frame because the block can be destroyed while it is shaking.
            if (blockTransform == null) yield break;

            float x = Random.Range(-1f, 1f) * shakeIntensity;
            float y = Random.Range(-1f, 1f) * shakeIntensity;
            float z = Random.Range(-1f, 1f) * shakeIntensity;

            blockTransform.position = originalPosition + new Vector3(x, y, z);
            // With a shakeDuration of 0.2 at 60 frames per second, the shake lasts about 12
            // frames.
            elapsed += Time.deltaTime;

            yield return null;
        }

        // Reset position
        if (blockTransform != null)
        {
            blockTransform.position = originalPosition;
        }
    }
    
    private void BreakBlock()
    {
        if (targetBlock == null || targetAttributes == null) return;
        
        // Read before Destroy so the drops can be placed where the block was.
        Vector3 blockPos = targetBlock.transform.position;
        
        // Get drop info BEFORE destroying
        GameObject dropPrefab = targetAttributes.dropPrefab;
        // The drop prefab is looked up in order: originalPrefab, then a Resources asset named
        // after the block with "(Clone)" removed, for example "Stone(Clone)" becomes "Stone", then
        // the blockPrefab of the ItemDrop on dropPrefab.
        GameObject blockPrefabToDrop = targetAttributes.originalPrefab;
        int dropCount = targetAttributes.dropCount;
        
        Debug.Log($"Breaking: {targetBlock.name}, dropPrefab: {dropPrefab != null}, originalPrefab: {blockPrefabToDrop != null}");
        
        // Track ANY block break - this is key for preventing respawn
        TrackBrokenBlock(blockPos);
        
        // If originalPrefab is null, try multiple fallback methods
        if (blockPrefabToDrop == null)
        {
            // Try to find prefab by name from Resources
            string blockName = targetBlock.name.Replace("(Clone)", "").Trim();
            // This fallback is reached by blocks that were not placed through PlaceBlock, because
            // originalPrefab is then unset.
            blockPrefabToDrop = Resources.Load<GameObject>(blockName);
            
            if (blockPrefabToDrop == null)
            {
                // Last resort: try to get from dropPrefab
                if (dropPrefab != null)
                {
                    ItemDrop itemDrop = dropPrefab.GetComponent<ItemDrop>();
                    if (itemDrop != null)
                    {
                        blockPrefabToDrop = itemDrop.blockPrefab;
                    }
                }
                
                // If still null, we can't drop anything
                if (blockPrefabToDrop == null)
                {
                    // The cell was already tracked above, so the block is removed with no sound
                    // and no drops.
                    Debug.LogError($"CANNOT DROP: No inventory item found for {targetBlock.name}! Make sure blocks are placed from inventory or have originalPrefab set.");
                    Destroy(targetBlock);
                    ResetBreaking();
                    return;
                }
            }
        }
        
        // Play break sound
        PlayBreakSound();
        
        // Destroy the block
        Destroy(targetBlock);
        
        // Drop item using the original prefab from inventory
        if (dropPrefab != null && blockPrefabToDrop != null)
        {
            Debug.Log($"SUCCESS: Dropping {dropCount}x {blockPrefabToDrop.name}");
            
            // Each drop is a separate object with quantity 1, placed 0.5 above the block and up to
            // 0.3 off sideways. A dropCount of zero or less spawns nothing.
            for (int i = 0; i < dropCount; i++)
            {
                Vector3 offset = new Vector3(
                    Random.Range(-0.3f, 0.3f), 
                    0.5f, 
                    Random.Range(-0.3f, 0.3f)
                );
                
                GameObject dropped = Instantiate(dropPrefab, blockPos + offset, Quaternion.identity);
                ItemDrop itemDropComponent = dropped.GetComponent<ItemDrop>();
                
                if (itemDropComponent != null)
                {
                    itemDropComponent.blockPrefab = blockPrefabToDrop;
                    itemDropComponent.quantity = 1;
                }
                else
                {
                    Debug.LogError($"Drop prefab {dropPrefab.name} is missing ItemDrop component!");
                }
            }
        }
        else
        {
            // Reached when dropPrefab is null. By this point the block has already been destroyed.
            Debug.LogError($"FINAL CHECK FAILED: dropPrefab={dropPrefab != null}, blockPrefab={blockPrefabToDrop != null}");
        }
        
        ResetBreaking();
    }
    
    private void ResetBreaking()
    {
        // Stop shaking
        if (shakeCoroutine != null)
        {
            StopCoroutine(shakeCoroutine);
            shakeCoroutine = null;
        }

        // Reset visual position if block still exists
        if (targetBlock != null)
        {
            // Must run before the fields are cleared, or the block would stay wherever the shake
            // left it.
            targetBlock.transform.position = startBreakingPosition;
        }

        targetBlock = null;
        targetAttributes = null;
        breakProgress = 0f;
    }
    
    /// <summary>
    /// Rounds each axis to the nearest multiple of gridSize. With gridSize 1, (2.4, 1.0, -0.6)
    /// becomes (2, 1, -1).
    /// </summary>
    private Vector3 GetGridPosition(Vector3 worldPosition)
    {
        return new Vector3(
            Mathf.Round(worldPosition.x / gridSize) * gridSize,
            Mathf.Round(worldPosition.y / gridSize) * gridSize,
            Mathf.Round(worldPosition.z / gridSize) * gridSize
        );
    }
    
    // Sound methods
    private void PlayPlaceSound()
    {
        if (placeSound != null && audioSource != null)
        {
            audioSource.PlayOneShot(placeSound, soundVolume);
        }
    }
    
    private void PlayBreakSound()
    {
        if (breakSound != null && audioSource != null)
        {
            audioSource.PlayOneShot(breakSound, soundVolume);
        }
    }
    
    private void PlayHitSound()
    {
        if (hitSound != null && audioSource != null)
        {
            audioSource.PlayOneShot(hitSound, soundVolume * 0.5f);
        }
    }
    
    // Helper method to track broken blocks
    private void TrackBrokenBlock(Vector3 position)
    {
        // Snapping first means two breaks in the same cell give the same key, so each cell is
        // listed once.
        Vector3 gridPos = GetGridPosition(position);
        if (!brokenBlocks.Contains(gridPos))
        {
            brokenBlocks.Add(gridPos);
            Debug.Log($"[SAVE] Tracked broken block at: {gridPos} (Total: {brokenBlocks.Count})");
        }
    }
    
    // Save/Load interface
    public List<Vector3> GetBrokenBlocks()
    {
        Debug.Log($"[SAVE] Returning {brokenBlocks.Count} broken blocks");
        // Returns a copy, so a caller cannot change the tracked list.
        return new List<Vector3>(brokenBlocks);
    }
    
    public void LoadBrokenBlocks(List<Vector3> blocks)
    {
        // The list is copied on load. A null argument throws, because the List constructor rejects
        // null.
        brokenBlocks = new List<Vector3>(blocks);
        Debug.Log($"[LOAD] Loaded {brokenBlocks.Count} broken blocks into tracking");
    }
    
    public void ClearBrokenBlocks()
    {
        brokenBlocks.Clear();
        Debug.Log($"[CLEAR] Cleared all broken block tracking");
    }
    
    // Only clear player-placed blocks (not terrain)
    public void ClearAllPlayerBlocks()
    {
        // Destroys every block with no parent, and every parented block that is not under the
        // TerrainGenerator's transform. Because of the short-circuit, FindObjectOfType runs only
        // for blocks that have a parent.
        BlockAttributes[] allBlocks = FindObjectsOfType<BlockAttributes>();
        int clearedCount = 0;
        
        foreach (BlockAttributes block in allBlocks)
        {
            // Only destroy if it's not part of the terrain
            if (block.transform.parent == null || 
                !block.transform.IsChildOf(FindObjectOfType<TerrainGenerator>().transform))
            {
                Destroy(block.gameObject);
                clearedCount++;
            }
        }
        
        // The count includes only blocks destroyed here, not blocks removed by breaking.
        Debug.Log($"[CLEAR] Destroyed {clearedCount} player-placed blocks");
    }
}
