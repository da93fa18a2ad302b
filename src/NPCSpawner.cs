/*
 * Populates an area with NPC prefab instances. An initial batch is placed around a centre read
 * from TerrainGenerator, either one second after Start or whenever OnTerrainGenerated is called.
 * After that, Update adds at most one NPC per spawnCheckInterval while the count is below the cap.
 * Each placement picks random points in a disc, raycasts down for the terrain, lifts the point by
 * spawnAltitudeOffset and checks spacing and, if required, flatness. spawnedNPCs holds every
 * instance and is what the cap counts.
 */
using System.Collections.Generic;
using UnityEngine;

public class NPCSpawner : MonoBehaviour
{
    /// <summary>
    /// Inside this class, this nested type hides the top-level NPCData, so every NPCData here
    /// refers to this one.
    /// </summary>
    [System.Serializable]
    public class NPCData
    {
        public GameObject npcPrefab;
        public int minCount;
        public int maxCount = 2;
        public float spawnProbability = 1f;
        public bool requireFlatGround = true;
        public float minDistanceFromOthers = 3f;
    }
    
    [Header("Sky Island NPC Spawn Settings")]
    [SerializeField] private List<NPCData> npcTypes = new List<NPCData>();
    [SerializeField] private float spawnRadius = 12f;
    [SerializeField] private Vector3 spawnCenter = Vector3.zero;
    [SerializeField] private float spawnAltitudeOffset = 2f; // Height above terrain
    [SerializeField] private int maxNPCs = 5;
    [SerializeField] private float spawnCheckInterval = 5f;
    
    [Header("Spawn Conditions")]
    [SerializeField] private bool spawnOnTerrainGenerated = true;
    [SerializeField] private bool continuousSpawning = true;
    [SerializeField] private LayerMask terrainLayerMask = 1;
    
    private TerrainGenerator terrainGenerator;
    private List<GameObject> spawnedNPCs = new List<GameObject>();
    private float lastSpawnCheckTime = 0f;

    void Start()
    {
        terrainGenerator = FindObjectOfType<TerrainGenerator>();
        
        // Invoke finds InitialSpawn by its name string, so renaming that method stops this call
        // without a compile error.
        if (spawnOnTerrainGenerated && terrainGenerator != null)
        {
            // Delay initial spawn to let terrain fully generate
            Invoke("InitialSpawn", 1f);
        }
    }

    void Update()
    {
        // lastSpawnCheckTime starts at 0, so the first top-up check comes once Time.time passes
        // spawnCheckInterval, 5 s by default.
        if (continuousSpawning && Time.time - lastSpawnCheckTime > spawnCheckInterval)
        {
            CheckAndSpawnNPCs();
            lastSpawnCheckTime = Time.time;
        }
    }

    public void OnTerrainGenerated()
    {
        Debug.Log("NPCSpawner: Terrain generated, spawning NPCs...");
        // Clearing first makes a new terrain replace the old population rather than add to it.
        ClearNPCs();
        InitialSpawn();
    }

    void InitialSpawn()
    {
        if (terrainGenerator == null)
        {
            terrainGenerator = FindObjectOfType<TerrainGenerator>();
        }
        
        if (terrainGenerator != null)
        {
            TerrainData terrainData = terrainGenerator.GetTerrainData();
            // Overwrites the inspector spawnCenter, taking x and z from the terrain's centre and y
            // from its island altitude; GetTerrainHeightAt also uses that y as the base of its
            // rays.
            spawnCenter = terrainData.centerPosition;
            spawnCenter.y = terrainData.islandAltitude;
            
            SpawnNPCs();
        }
        else
        {
            Debug.LogWarning("NPCSpawner: No TerrainGenerator found!");
        }
    }

    void CheckAndSpawnNPCs()
    {
        // Destroyed NPCs leave the list first, so they no longer count toward the cap.
        spawnedNPCs.RemoveAll(npc => npc == null);
        if (spawnedNPCs.Count >= maxNPCs) return;
        
        int currentCount = spawnedNPCs.Count;
        // Example: two types with maxCount 2 and maxNPCs 5 give a desired count of 4; with 3 alive
        // one more is tried, and with 4 none is.
        int desiredCount = Mathf.Min(maxNPCs, GetDesiredNPCCount());
        
        if (currentCount < desiredCount)
        {
            TrySpawnSingleNPC();
        }
    }
    
    int GetDesiredNPCCount()
    {
        int desired = 0;
        foreach (var npcData in npcTypes)
        {
            desired += npcData.maxCount;
        }
        return Mathf.Min(desired, maxNPCs);
    }

    void SpawnNPCs()
    {
        foreach (var npcData in npcTypes)
        {
            // Integer Random.Range excludes its top, so the +1 makes maxCount reachable: minCount
            // 0 and maxCount 2 give 0, 1 or 2.
            int spawnCount = Random.Range(npcData.minCount, npcData.maxCount + 1);
            
            for (int i = 0; i < spawnCount; i++)
            {
                // Ends this type's loop at the cap; each later type stops at the same check and
                // adds nothing.
                if (spawnedNPCs.Count >= maxNPCs) break;
                
                // Each slot rolls separately, so probability 0.5 with three slots yields 1.5 NPCs
                // on average.
                if (Random.Range(0f, 1f) <= npcData.spawnProbability)
                {
                    TrySpawnNPC(npcData);
                }
            }
        }
    }

    void TrySpawnSingleNPC()
    {
        // Try to spawn based on probability
        foreach (var npcData in npcTypes)
        {
            // Types are tried in list order, and the first one to pass its roll and spawn wins, so
            // earlier entries are favoured.
            if (Random.Range(0f, 1f) <= npcData.spawnProbability)
            {
                if (TrySpawnNPC(npcData))
                {
                    break; // Successfully spawned one NPC
                }
            }
        }
    }

    bool TrySpawnNPC(NPCData npcData)
    {
        if (npcData.npcPrefab == null) return false;
        
        Vector3 spawnPosition = FindSpawnPosition(npcData);
        
        // Vector3.zero is the not-found result, so a position exactly at the origin is also
        // treated as a failure.
        if (spawnPosition != Vector3.zero)
        {
            GameObject npcInstance = Instantiate(npcData.npcPrefab, spawnPosition, Quaternion.identity);
            // Parenting puts each instance under the spawner, so the instances are destroyed along
            // with it.
            npcInstance.transform.parent = transform;
            spawnedNPCs.Add(npcInstance);
            
            Debug.Log($"Spawned NPC at {spawnPosition}");
            return true;
        }
        
        return false;
    }

    Vector3 FindSpawnPosition(NPCData npcData)
    {
        // Try to find valid spawn position on the floating island
        for (int attempt = 0; attempt < 10; attempt++)
        {
            // insideUnitCircle is uniform over the disc, so points spread evenly within
            // spawnRadius of the centre; up to ten points are tried.
            Vector2 randomOffset = Random.insideUnitCircle * spawnRadius;
            Vector3 testPosition = spawnCenter + new Vector3(randomOffset.x, 0, randomOffset.y);
            
            // Raycast down to find terrain surface
            float terrainHeight = GetTerrainHeightAt(testPosition);
            
            if (terrainHeight > float.NegativeInfinity)
            {
                testPosition.y = terrainHeight + spawnAltitudeOffset;
                
                if (IsValidSpawnPosition(testPosition, npcData))
                {
                    return testPosition;
                }
            }
        }
        
        return Vector3.zero; // No valid position found
    }

    float GetTerrainHeightAt(Vector3 position)
    {
        RaycastHit hit;
        // The ray reaches 50 m, so it finds surfaces from 20 m above spawnCenter.y down to 30 m
        // below it.
        float rayStartHeight = spawnCenter.y + 20f; // Start raycast above the island
        
        if (Physics.Raycast(new Vector3(position.x, rayStartHeight, position.z), 
                           Vector3.down, out hit, 50f, terrainLayerMask))
        {
            return hit.point.y;
        }
        
        // Negative infinity marks a miss, and callers compare against it.
        return float.NegativeInfinity;
    }

    bool IsValidSpawnPosition(Vector3 position, NPCData npcData)
    {
        // Check distance from other NPCs
        foreach (GameObject existingNPC in spawnedNPCs)
        {
            // Distance is measured in full 3D to each live NPC.
            if (existingNPC != null && Vector3.Distance(position, existingNPC.transform.position) < npcData.minDistanceFromOthers)
            {
                return false;
            }
        }
        
        // Check if position is on relatively flat ground (for NPCs that need flat ground)
        if (npcData.requireFlatGround)
        {
            return CheckFlatGround(position, 1f); // Check 1m radius for flatness
        }
        
        return true;
    }

    bool CheckFlatGround(Vector3 center, float radius)
    {
        Vector3[] testPoints = new Vector3[]
        {
            center,
            center + Vector3.right * radius,
            center + Vector3.left * radius,
            center + Vector3.forward * radius,
            center + Vector3.back * radius
        };
        
        // A test point off the terrain returns negative infinity, so its difference is infinite
        // and the check fails.
        float centerHeight = GetTerrainHeightAt(center);
        
        foreach (Vector3 point in testPoints)
        {
            float pointHeight = GetTerrainHeightAt(point);
            if (Mathf.Abs(pointHeight - centerHeight) > 0.5f) // More than 50cm difference
            {
                return false;
            }
        }
        
        return true;
    }

    public void ClearNPCs()
    {
        foreach (GameObject npc in spawnedNPCs)
        {
            if (npc != null)
            {
                // Destroy takes effect at the end of the frame, but the list is cleared at once,
                // so these objects stop counting before they are gone.
                Destroy(npc);
            }
        }
        spawnedNPCs.Clear();
    }

    void OnDrawGizmosSelected()
    {
        // Draw spawn area
        Gizmos.color = Color.green;
        // Shows the inspector spawnCenter until InitialSpawn replaces it at run time.
        Gizmos.DrawWireSphere(spawnCenter, spawnRadius);
        
        // Draw terrain surface detection
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(spawnCenter + Vector3.up * spawnAltitudeOffset, 0.5f);
    }
}
