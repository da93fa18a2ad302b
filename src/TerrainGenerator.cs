using System.Collections;
using UnityEngine;

/// <summary>
/// Builds the floating island from a seed: grass on top, then dirt, then stone, thinning towards
/// the bottom. The same seed always gives the same blocks, so a save needs only the seed.
/// </summary>
public class TerrainGenerator : MonoBehaviour
{
    [Header("Block Prefabs")]
    public GameObject grassBlock;
    public GameObject dirtBlock;
    public GameObject stoneBlock;

    [Header("Island Settings")]
    public bool generateOnStart = true;
    [SerializeField] private int islandRadius = 12;
    [SerializeField] private float islandAltitude = 50f;
    [SerializeField] private int islandDepth = 6;
    [SerializeField] private int dirtLayers = 2;

    /// <summary>
    /// Waits one frame before reading generateOnStart, so SaveLoadManager can turn it off at the
    /// end of the frame the scene loads in and build the island itself from the world's seed.
    /// </summary>
    IEnumerator Start()
    {
        yield return null;
        if (generateOnStart)
        {
            GenerateTerrainWithSeed(Random.Range(100000, 999999));
        }
    }

    /// <summary>
    /// Callers clear the old island first, with ClearTerrain, a frame before.
    /// </summary>
    public void GenerateTerrainWithSeed(int seed)
    {
        // A private generator keeps the island independent of every other use of Random.
        System.Random random = new System.Random(seed);
        float phaseX = (float)random.NextDouble() * 100f;
        float phaseZ = (float)random.NextDouble() * 100f;
        float frequency = 0.25f + (float)random.NextDouble() * 0.2f;
        float edgeWobble = 1f + (float)random.NextDouble() * 2f;
        int origin = Mathf.RoundToInt(islandAltitude);

        for (int x = -islandRadius; x <= islandRadius; x++)
        {
            for (int z = -islandRadius; z <= islandRadius; z++)
            {
                float distance = Mathf.Sqrt(x * x + z * z);
                float edge = islandRadius - edgeWobble * (1f + Mathf.Sin(x * 0.7f + phaseX) * Mathf.Cos(z * 0.7f + phaseZ));
                if (distance > edge)
                {
                    continue;
                }

                // Rounding the smooth height to whole blocks leaves flat patches on top; the centre,
                // where the player spawns, is a flat plateau at the island's altitude.
                int top = distance < 3f ? origin : origin + Mathf.RoundToInt(Mathf.Sin(x * frequency + phaseX) + Mathf.Cos(z * frequency + phaseZ));
                int depth = 1 + Mathf.RoundToInt(islandDepth * (1f - distance / Mathf.Max(edge, 1f)));

                for (int y = top; y > top - depth; y--)
                {
                    GameObject prefab = y == top ? grassBlock : y > top - 1 - dirtLayers ? dirtBlock : stoneBlock;
                    if (prefab != null)
                    {
                        Vector3 position = new Vector3(transform.position.x + x, y, transform.position.z + z);
                        Instantiate(prefab, position, Quaternion.identity, transform);
                    }
                }
            }
        }

        Debug.Log($"Terrain generated with seed {seed}: {transform.childCount} blocks");

        NPCSpawner spawner = FindObjectOfType<NPCSpawner>();
        if (spawner != null)
        {
            spawner.OnTerrainGenerated();
        }
    }

    public void ClearTerrain()
    {
        // The blocks are gone at the end of the frame.
        foreach (Transform block in transform)
        {
            Destroy(block.gameObject);
        }
    }

    public TerrainData GetTerrainData()
    {
        return new TerrainData
        {
            centerPosition = transform.position,
            islandAltitude = islandAltitude
        };
    }
}

/// <summary>
/// What NPCSpawner reads of the island: where its centre is and how high it floats.
/// </summary>
public class TerrainData
{
    public Vector3 centerPosition;
    public float islandAltitude;
}
