/*
 * Keeps one persistent manager across scene changes that saves and restores a block world as a
 * JSON file per world name. A menu calls CreateNewWorld or LoadGame, which set the world name,
 * seed, loaded data and one of two flags, then load the game scene. The sceneLoaded handler then
 * runs a coroutine that finds the scene's generator, block placer, player and sun and acts on
 * whichever flag is set. Loading rebuilds terrain from the seed, places saved player blocks,
 * restores player and sun, and removes broken terrain blocks by position. Saving gathers the same
 * pieces back into a GameData and overwrites the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Only one instance survives scene loads, so the fields below carry the chosen world from the menu
/// scene into the game scene.
/// </summary>
public class SaveLoadManager : MonoBehaviour
{
    [Header("Settings")]
    public string saveFolderName = "Saves";
    /// <summary>
    /// An empty name means no world is active; it gates saving, quick load, autosave on quit and
    /// IsInGame.
    /// </summary>
    public string currentWorldName = "";
    public int currentWorldSeed = 0;
    
    [Header("UI Settings")]
    public GameObject loadingPanel;
    
    private string savesFolderPath;
    /// <summary>
    /// Holds the data read by LoadGame until the load coroutine applies it, and afterwards the
    /// snapshot built by the last save.
    /// </summary>
    private GameData currentGameData;
    private TerrainGenerator terrainGenerator;
    private SurvivalBlockPlacer survivalBlockPlacer;
    private FirstPersonController playerController;
    private DayNightCycle dayNightCycle;

    /// <summary>
    /// These two flags tell the next game-scene load whether to generate a fresh world or apply
    /// currentGameData; each is cleared once acted on, and both are cleared on return to the menu.
    /// </summary>
    private bool shouldGenerateNewWorld = false;
    private bool shouldLoadSavedWorld = false;

    /// <summary>
    /// True only while LoadGameDataCoroutine runs; it blocks quick save, quick load and a second
    /// LoadGame in that time.
    /// </summary>
    private bool isLoading = false;

    void Awake()
    {
        // The menu scene holds a manager, so coming back to it brings a second one. The one kept
        // from before stays, and the new one goes at once, before anything finds it.
        if (FindObjectsOfType<SaveLoadManager>().Length > 1)
        {
            // DestroyImmediate runs this copy's OnDestroy as well, which removes a sceneLoaded
            // handler it never added; removing an absent delegate does nothing.
            DestroyImmediate(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        // The save folder sits next to the data folder, so its location depends on where the
        // build is installed. Where the user cannot write there, saves go to persistent data.
        savesFolderPath = Path.Combine(Application.dataPath, "..", saveFolderName);
        if (!Directory.Exists(savesFolderPath))
        {
            try
            {
                Directory.CreateDirectory(savesFolderPath);
            }
            catch (Exception)
            {
                savesFolderPath = Path.Combine(Application.persistentDataPath, saveFolderName);
                Directory.CreateDirectory(savesFolderPath);
            }
        }
        // Subscribed once by the surviving instance, so each later scene load reaches
        // OnSceneLoaded.
        SceneManager.sceneLoaded += OnSceneLoaded;
        if (loadingPanel != null)
        {
            loadingPanel.SetActive(false);
        }
        Debug.Log("Save folder: " + savesFolderPath);
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Debug.Log($"Scene loaded: {scene.name}");

        // Scene names are matched as exact strings, so a renamed scene would reach neither branch.
        if (scene.name == "OutdoorsScene")
        {
            ShowLoadingPanel();          
            StartCoroutine(InitializeGameScene());

        }

        else if (scene.name == "MainMenu")
        {
            // Going back to the menu drops every trace of the last world, so IsInGame turns false
            // and quick load has no name to use.
            CleanupPlayerBlocks();
            currentWorldName = "";
            currentWorldSeed = 0;
            currentGameData = null;
            shouldGenerateNewWorld = false;
            shouldLoadSavedWorld = false;

            if (loadingPanel != null)
            {
                loadingPanel.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Objects marked DontDestroyOnLoad outlive a scene change, so the container of player blocks
    /// and every object tagged as terrain are removed here by name and tag.
    /// </summary>
    void CleanupPlayerBlocks()
    {
        GameObject playerBlocksObj = GameObject.Find("PlayerPlacedBlocks");
        if (playerBlocksObj != null)
        {
            Debug.Log("Destroying PlayerPlacedBlocks object");
            Destroy(playerBlocksObj);
        }
        GameObject[] terrainBlocks = GameObject.FindGameObjectsWithTag("TerrainBlock");
        foreach (GameObject block in terrainBlocks)
        {
            Destroy(block);
        }
    }

    /// <summary>
    /// Runs on each load of the game scene and picks one path: new world, saved world, or neither,
    /// such as when the scene is opened with no world chosen.
    /// </summary>
    IEnumerator InitializeGameScene()
    {
        // Lets the frame in which the scene loaded finish before references are looked up.
        yield return new WaitForEndOfFrame(); 
        
        InitializeGameSceneReferences();
        
        if (terrainGenerator != null)
        {
            // The flag is turned off before either path below generates terrain itself.
            terrainGenerator.generateOnStart = false;
        }
        
        yield return new WaitForEndOfFrame(); 
        
        if (shouldGenerateNewWorld)
        {
            shouldGenerateNewWorld = false;
            currentGameData = null;
            yield return StartCoroutine(GenerateNewWorldInScene());
        }

        else if (shouldLoadSavedWorld && currentGameData != null)
        {
            shouldLoadSavedWorld = false;
            yield return StartCoroutine(LoadGameDataCoroutine());
        }

        else
        {
            HideLoadingPanel();
        }
    }

    /// <summary>
    /// Looks up each scene component by type, taking the first match; missing pieces are logged
    /// rather than stopping the caller, which checks nulls itself.
    /// </summary>
    void InitializeGameSceneReferences()
    {
        terrainGenerator = FindObjectOfType<TerrainGenerator>();
        survivalBlockPlacer = FindObjectOfType<SurvivalBlockPlacer>();
        playerController = FindObjectOfType<FirstPersonController>();
        dayNightCycle = FindObjectOfType<DayNightCycle>();
        if (terrainGenerator == null)
        {
            Debug.LogError("TerrainGenerator not found in scene!");
        }
        if (survivalBlockPlacer == null)
        {
            Debug.LogError("SurvivalBlockPlacer not found in scene!");
        }
        if (playerController == null)
        {
            Debug.LogError("FirstPersonController not found in scene!");
        }
        if (dayNightCycle == null)
        {
            Debug.LogWarning("DayNightCycle not found in scene - sun position won't be saved/loaded");
        }
        Debug.Log("Game scene references initialized");
    }

    void Update()
    {
        // F5 - Quick Save
        if (Input.GetKeyDown(KeyCode.F5) && !isLoading && IsInGameScene())
        {
            SaveGame();
        }

        // F9 - Quick Load
        if (Input.GetKeyDown(KeyCode.F9) && !isLoading)
        {
            // F9 can fire from any scene; LoadGame either applies the save in place or loads the
            // game scene first.
            if (!string.IsNullOrEmpty(currentWorldName))
            {
                LoadGame(currentWorldName);
            }
        }
    }

    void OnApplicationQuit()
    {
        // Autosave on quit, under the same conditions that SaveGame checks first.
        if (!string.IsNullOrEmpty(currentWorldName) && IsInGameScene())
        {
            SaveGame();
        }
    }

    /// <summary>
    /// Returns whether the world was written to its save file.
    /// </summary>
    public bool SaveGame()
    {
        // Fails with false when no world is active, when not in the game scene, or when a required
        // component cannot be found even after a fresh lookup.
        if (string.IsNullOrEmpty(currentWorldName))
        {
            Debug.LogWarning("Cannot save: No world name specified!");
            return false;
        }
        if (!IsInGameScene())
        {
            Debug.LogWarning("Cannot save: Not in game scene!");
            return false;
        }
        // References can be stale or empty after a scene change, so one fresh lookup is tried
        // before giving up.
        if (terrainGenerator == null || survivalBlockPlacer == null || playerController == null)
        {
            InitializeGameSceneReferences();
        }
        if (terrainGenerator == null || survivalBlockPlacer == null || playerController == null)
        {
            Debug.LogError("Cannot save: Required components not found!");
            return false;
        }
        Debug.Log("Starting save process...");
        // Broken positions come from the block placer's own tracking; they are terrain cells the
        // player removed, which loading deletes again after regenerating terrain from the seed.
        List<Vector3> brokenBlocks = survivalBlockPlacer.GetBrokenBlocks();
        Debug.Log($"[SAVE] Got {brokenBlocks.Count} broken blocks from SurvivalBlockPlacer:");
        foreach (var pos in brokenBlocks)
        {
            Debug.Log($"[SAVE] Broken block at: {pos}");
        }
        SunData sunData = null;
        // The sun is optional, so a world without a DayNightCycle saves with sunData left null.
        if (dayNightCycle != null)
        {
            sunData = new SunData
            {
                rotationX = dayNightCycle.transform.rotation.eulerAngles.x,
                rotationY = dayNightCycle.transform.rotation.eulerAngles.y,
                rotationZ = dayNightCycle.transform.rotation.eulerAngles.z
            };
            Debug.Log($"Sun data saved: {sunData.rotationX}, {sunData.rotationY}, {sunData.rotationZ}");
        }
        // Each save rebuilds the whole snapshot and replaces currentGameData, so the file always
        // holds the full current state rather than changes since the last save.
        currentGameData = new GameData
        {
            worldName = currentWorldName,
            worldSeed = currentWorldSeed,
            playerData = playerController.GetPlayerData(),
            placedBlocks = GetAllPlacedBlocksFromSurvivalPlacer(),
            brokenBlocks = ConvertVector3ListToSerializable(brokenBlocks),
            sunData = sunData,
            saveTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
        };
        Debug.Log($"Save data collected: Seed={currentWorldSeed}, {currentGameData.placedBlocks.Count} placed blocks, {currentGameData.brokenBlocks.Count} broken blocks");
        string savePath = GetSaveFilePath(currentWorldName);
        // On a write failure currentGameData already holds the new snapshot even though the file
        // does not.
        if (!SaveToFile(currentGameData, savePath))
        {
            return false;
        }
        Debug.Log("Game saved successfully: " + savePath);
        return true;
    }

    /// <summary>
    /// Any BlockAttributes object that is not under the terrain generator counts as placed by the
    /// player, so terrain cells are left out and regenerated from the seed.
    /// </summary>
    List<BlockData> GetAllPlacedBlocksFromSurvivalPlacer()
    {
        List<BlockData> placedBlocks = new List<BlockData>();
        BlockAttributes[] allBlocks = FindObjectsOfType<BlockAttributes>();
        foreach (BlockAttributes block in allBlocks)
        {
            // With no generator found, a parented block is skipped and only root-level blocks are
            // kept.
            if (block.transform.parent == null ||
                (terrainGenerator != null && !block.transform.IsChildOf(terrainGenerator.transform)))
            {
                BlockData blockData = new BlockData
                {
                    positionX = block.transform.position.x,
                    positionY = block.transform.position.y,
                    positionZ = block.transform.position.z,
                    blockType = block.originalPrefab != null ? block.originalPrefab.name : block.gameObject.name.Replace("(Clone)", "").Trim()
                };
                placedBlocks.Add(blockData);
            }
        }
        return placedBlocks;
    }

    /// <summary>
    /// A null name means reload the active world, which is how F9 calls it; an empty name is
    /// rejected.
    /// </summary>
    public void LoadGame(string worldName = null)
    {
        if (isLoading)
        {
            Debug.Log("Already loading, please wait...");
            return;
        }
        if (worldName == null)
            worldName = currentWorldName;
        if (string.IsNullOrEmpty(worldName))
        {
            Debug.LogWarning("Cannot load: No world name specified!");
            return;
        }
        string savePath = GetSaveFilePath(worldName);
        if (!File.Exists(savePath))
        {
            Debug.LogWarning("Save file not found: " + savePath);
            return;
        }
        Debug.Log("Loading game from: " + savePath);
        // A read or parse failure leaves currentGameData null and returns with the other state
        // unchanged.
        currentGameData = LoadFromFile(savePath);
        if (currentGameData != null)
        {
            currentWorldName = worldName;
            currentWorldSeed = currentGameData.worldSeed;
            shouldLoadSavedWorld = true;
            shouldGenerateNewWorld = false;
            Debug.Log($"Loaded save file: Seed={currentWorldSeed}, {currentGameData.placedBlocks.Count} placed blocks, {currentGameData.brokenBlocks.Count} broken blocks");
            ShowLoadingPanel();
            // Already in the game scene the data is applied at once; otherwise the flag set above
            // is picked up by OnSceneLoaded after the scene loads.
            if (IsInGameScene())
            {
                StartCoroutine(LoadGameDataCoroutine());
            }
            else
            {
                Debug.Log("Loading game scene...");
                SceneManager.LoadScene("OutdoorsScene");
            }
        }
    }

    /// <summary>
    /// The order matters: clear player blocks, regenerate terrain from the seed, wait, place player
    /// blocks, restore player and sun, and only then delete broken terrain cells, since those cells
    /// must exist to be found by their colliders.
    /// </summary>
    IEnumerator LoadGameDataCoroutine()
    {
        isLoading = true;
        shouldLoadSavedWorld = false;

        Debug.Log("=== STARTING LOAD SEQUENCE ===");
        Debug.Log($"Seed: {currentGameData.worldSeed}");
        Debug.Log($"Broken blocks to apply: {currentGameData.brokenBlocks.Count}");
        Debug.Log($"Placed blocks to apply: {currentGameData.placedBlocks.Count}");

        if (survivalBlockPlacer != null)
        {
            Debug.Log("STEP 1: Clearing player blocks and broken block tracking");
            survivalBlockPlacer.ClearAllPlayerBlocks();
            // Clearing the tracked broken list first means it holds only the saved positions once
            // they are loaded back in step 7.
            survivalBlockPlacer.ClearBrokenBlocks();
        }

        yield return new WaitForEndOfFrame();
        if (terrainGenerator != null)
        {
            Debug.Log($"STEP 2: Generating terrain ONCE with seed {currentGameData.worldSeed}");

            terrainGenerator.ClearTerrain();
            yield return new WaitForEndOfFrame();

            // Rebuilding from the stored seed is what makes the broken and placed positions line
            // up with the same terrain as before.
            terrainGenerator.GenerateTerrainWithSeed(currentGameData.worldSeed);
        }

        Debug.Log("STEP 3: Waiting for terrain generation to complete...");
        // A fixed three second wait stands in for a completion signal; later steps assume the
        // terrain is in place by then.
        yield return new WaitForSeconds(3f);
        yield return new WaitForEndOfFrame();
        // This line reads terrainGenerator without the null check used above.
        Debug.Log($"Terrain generation complete. TerrainGenerator children: {terrainGenerator.transform.childCount}");

        if (currentGameData.placedBlocks != null && currentGameData.placedBlocks.Count > 0)
        {
            Debug.Log($"STEP 4: Placing {currentGameData.placedBlocks.Count} player blocks");
            yield return StartCoroutine(LoadPlacedBlocksCoroutine(currentGameData.placedBlocks));
        }
        else
        {
            Debug.Log("STEP 4: No player blocks to place");
        }

        yield return new WaitForEndOfFrame();

        if (playerController != null && currentGameData.playerData != null)
        {
            Debug.Log("STEP 5: Positioning player");
            // Done after blocks are placed, so the player is set down into the rebuilt
            // surroundings.
            playerController.LoadPlayerData(currentGameData.playerData);
            yield return new WaitForEndOfFrame();
            yield return new WaitForSeconds(0.5f);
            Debug.Log($"Player positioned at: {playerController.transform.position}");
        }

        if (dayNightCycle != null && currentGameData.sunData != null)
        {
            Debug.Log("STEP 6: Loading sun position");
            // Quaternion.Euler rebuilds the same rotation from the Euler angles that SaveGame
            // read, though the angles read back later can differ in form.
            Quaternion sunRotation = Quaternion.Euler(
                currentGameData.sunData.rotationX,
                currentGameData.sunData.rotationY,
                currentGameData.sunData.rotationZ
            );
            dayNightCycle.transform.rotation = sunRotation;
            Debug.Log($"Sun rotation loaded: {currentGameData.sunData.rotationX}, {currentGameData.sunData.rotationY}, {currentGameData.sunData.rotationZ}");
        }

        yield return new WaitForEndOfFrame();

        if (currentGameData.brokenBlocks != null && currentGameData.brokenBlocks.Count > 0)
        {
            Debug.Log($"STEP 7: Applying {currentGameData.brokenBlocks.Count} broken blocks");
            List<Vector3> brokenBlocksList = ConvertSerializableToVector3List(currentGameData.brokenBlocks);
            Debug.Log("[LOAD] Broken blocks to destroy:");
            foreach (var pos in brokenBlocksList)
            {
                Debug.Log($"[LOAD] Should destroy block at: {pos}");
            }
            if (survivalBlockPlacer != null)
            {
                // Hands the positions back to the placer so its tracking, and so the next save,
                // still includes them.
                survivalBlockPlacer.LoadBrokenBlocks(brokenBlocksList);
            }
            yield return new WaitForSeconds(0.5f);
            Debug.Log($"[LOAD] Starting destruction of {brokenBlocksList.Count} blocks...");
            int destroyedCount = 0;
            foreach (Vector3 pos in brokenBlocksList)
            {
                if (DestroyBlockAtPosition(pos))
                {
                    destroyedCount++;
                }
                // One block per frame spreads the deletions over as many frames as there are
                // positions.
                yield return null;
            }
            Debug.Log($"STEP 7 COMPLETE: Destroyed {destroyedCount}/{currentGameData.brokenBlocks.Count} terrain blocks");
            if (destroyedCount == 0 && brokenBlocksList.Count > 0)
            {
                Debug.LogError("[LOAD] WARNING: NO BLOCKS WERE DESTROYED! This is a problem!");
            }
        }
        else
        {
            Debug.Log("STEP 7: No broken blocks to apply");
        }

        yield return new WaitForEndOfFrame();
        yield return new WaitForSeconds(0.5f);

        isLoading = false;
        Debug.Log("=== LOAD SEQUENCE COMPLETE ===");
        if (terrainGenerator != null)
        {
            Debug.Log($"Final TerrainGenerator children: {terrainGenerator.transform.childCount}");
        }
        if (playerController != null)
        {
            Debug.Log($"Final Player position: {playerController.transform.position}");
        }

        HideLoadingPanel();
    }

    /// <summary>
    /// Instantiates one saved block per frame at its stored position with no rotation, resolving
    /// the prefab by name from Resources.
    /// </summary>
    IEnumerator LoadPlacedBlocksCoroutine(List<BlockData> placedBlocks)
    {
        foreach (BlockData blockData in placedBlocks)
        {
            Vector3 position = new Vector3(blockData.positionX, blockData.positionY, blockData.positionZ);
            GameObject blockPrefab = Resources.Load<GameObject>(blockData.blockType);
            if (blockPrefab == null)
            {
                // Fallback lookup with every "Block" and "Prefab" substring removed, so
                // "StoneBlock" tries "Stone"; a name with no such part retries the same name.
                blockPrefab = Resources.Load<GameObject>(blockData.blockType.Replace("Block", "").Replace("Prefab", "").Trim());
            }
            if (blockPrefab != null)
            {
                GameObject block = Instantiate(blockPrefab, position, Quaternion.identity);
                BlockAttributes attrs = block.GetComponent<BlockAttributes>();
                if (attrs != null)
                {
                    // Recording the prefab keeps the type name stable for the next save instead of
                    // relying on the "(Clone)" suffix.
                    attrs.originalPrefab = blockPrefab;
                }
                if (block.GetComponent<Collider>() == null)
                {
                    BoxCollider collider = block.AddComponent<BoxCollider>();
                    collider.size = Vector3.one;
                }
            }
            else
            {
                Debug.LogWarning($"Could not load block prefab: {blockData.blockType}");
            }
            yield return null;
        }
    }

    /// <summary>
    /// Finds colliders near a saved broken position and deletes those that are terrain and sit
    /// exactly on that grid cell; returns whether anything was deleted.
    /// </summary>
    bool DestroyBlockAtPosition(Vector3 position)
    {
        // A 0.6 radius also catches neighbouring unit blocks whose faces lie within reach; the
        // grid check below rejects them because their rounded position is a whole unit away.
        Collider[] hits = Physics.OverlapSphere(position, 0.6f);
        bool destroyed = false;
        Debug.Log($"[DESTROY] Searching for block at {position}, found {hits.Length} colliders nearby");

        foreach (Collider hit in hits)
        {
            if (hit == null || hit.gameObject == null)
                continue;
            // A block counts as terrain when it sits under the generator or carries the
            // TerrainBlock tag.
            bool isTerrainBlock = (terrainGenerator != null && hit.transform.IsChildOf(terrainGenerator.transform)) ||
                                  hit.CompareTag("TerrainBlock");
            Vector3 hitPos = GetGridPosition(hit.transform.position);
            float distance = Vector3.Distance(hitPos, position);
            Debug.Log($"[DESTROY] Checking {hit.gameObject.name} at {hitPos}, isTerrainBlock={isTerrainBlock}, distance={distance}");
            // Example: for a saved (3,5,-2), a hit at (3.02,4.98,-2) rounds to (3,5,-2), distance
            // 0, and is deleted; a neighbour at (4,5,-2) is 1 away and kept.
            if (isTerrainBlock && distance < 0.1f)
            {
                Debug.Log($"[DESTROY] ✓ DESTROYING terrain block at {position}: {hit.gameObject.name}");
                // DestroyImmediate removes the object at once, so later overlap queries in the
                // same loop no longer see it.
                DestroyImmediate(hit.gameObject);
                destroyed = true;
            }
        }
        if (!destroyed)
        {
            Debug.LogError($"[DESTROY] ✗ NO TERRAIN BLOCK FOUND at {position}!");
        }
        return destroyed;
    }

    /// <summary>
    /// Rounds each axis to the nearest whole unit, since gridSize is 1; for example (2.6, 4.4,
    /// -1.2) becomes (3, 4, -1).
    /// </summary>
    Vector3 GetGridPosition(Vector3 worldPosition)
    {
        float gridSize = 1.0f;
        return new Vector3(
            Mathf.Round(worldPosition.x / gridSize) * gridSize,
            Mathf.Round(worldPosition.y / gridSize) * gridSize,
            Mathf.Round(worldPosition.z / gridSize) * gridSize
        );
    }

    /// <summary>
    /// Sets up the new-world flag and loads the game scene; the actual generation happens in
    /// InitializeGameScene once the scene is up.
    /// </summary>
    public void CreateNewWorld(string worldName, int seed)
    {
        if (string.IsNullOrEmpty(worldName))
        {
            Debug.LogError("Cannot create world: World name is empty!");
            return;
        }
        currentWorldName = worldName;
        currentWorldSeed = seed;
        currentGameData = null;
        shouldGenerateNewWorld = true;
        shouldLoadSavedWorld = false;
        Debug.Log($"Creating new world: {worldName} with seed: {seed}");
        ShowLoadingPanel();
        SceneManager.LoadScene("OutdoorsScene");
    }

    /// <summary>
    /// Clears old terrain and player blocks, generates from the chosen seed, places the player
    /// above the island, then schedules a first save.
    /// </summary>
    IEnumerator GenerateNewWorldInScene()
    {
        if (terrainGenerator == null || playerController == null)
        {
            InitializeGameSceneReferences();
        }

        if (terrainGenerator == null)
        {
            Debug.LogError("Cannot generate world: TerrainGenerator not found!");
            yield break;
        }
        Debug.Log($"Generating new world: {currentWorldName} with seed: {currentWorldSeed}");
        terrainGenerator.ClearTerrain();
        if (survivalBlockPlacer != null)
        {
            survivalBlockPlacer.ClearAllPlayerBlocks();
            survivalBlockPlacer.ClearBrokenBlocks();
        }
        yield return new WaitForEndOfFrame();
        terrainGenerator.GenerateTerrainWithSeed(currentWorldSeed);
        // The player is moved right after generation starts, and the waits that follow give the
        // world time to settle before the save.
        yield return StartCoroutine(ResetPlayerPosition());
        yield return new WaitForSeconds(2f);
        yield return new WaitForEndOfFrame();

        Debug.Log($"New world generated: {currentWorldName} with seed: {currentWorldSeed}");
        yield return new WaitForSeconds(1f);
        Debug.Log($"Player final position: {playerController.transform.position}");
        // The first save runs three seconds later by name through Invoke, writing the new world's
        // file under its name.
        Invoke("SaveGame", 3f);
        HideLoadingPanel();
    }

    /// <summary>
    /// The CharacterController is switched off while the transform is set, since while enabled it
    /// can override a direct position change.
    /// </summary>
    IEnumerator ResetPlayerPosition()
    {
        yield return new WaitForSeconds(0.5f);
        CharacterController cc = playerController.GetComponent<CharacterController>();
        if (cc != null)
        {
            cc.enabled = false;
            float spawnHeight = (terrainGenerator != null) ? GetIslandAltitude() : 50f;
            // Spawns at the origin ten units above the altitude; an altitude of 30 gives (0, 40,
            // 0), and with no generator the fallback 50 gives (0, 60, 0).
            Vector3 safeSpawnPosition = new Vector3(0, spawnHeight + 10f, 0);
            playerController.transform.position = safeSpawnPosition;
            playerController.transform.rotation = Quaternion.identity;
            yield return new WaitForEndOfFrame();
            cc.enabled = true;
        }
        else
        {
            float spawnHeight = (terrainGenerator != null) ? GetIslandAltitude() : 50f;
            Vector3 safeSpawnPosition = new Vector3(0, spawnHeight + 10f, 0);
            playerController.transform.position = safeSpawnPosition;
            playerController.transform.rotation = Quaternion.identity;
        }
        Debug.Log($"Player position reset to: {playerController.transform.position}");
    }

    /// <summary>
    /// Reads the generator's private islandAltitude field by reflection; if the field is absent or
    /// there is no generator it falls back to 50.
    /// </summary>
    float GetIslandAltitude()
    {
        System.Reflection.FieldInfo fieldInfo = typeof(TerrainGenerator).GetField("islandAltitude",
            System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        if (fieldInfo != null && terrainGenerator != null)
        {
            return (float)fieldInfo.GetValue(terrainGenerator);
        }
        return 50f;
    }

    /// <summary>
    /// World names are the file names without ".save", so they come back in their file-safe form
    /// rather than as first typed.
    /// </summary>
    public List<string> GetSavedWorlds()
    {
        List<string> worlds = new List<string>();
        if (!Directory.Exists(savesFolderPath))
        {
            return worlds;
        }
        string[] saveFiles = Directory.GetFiles(savesFolderPath, "*.save");
        foreach (string file in saveFiles)
        {
            string worldName = Path.GetFileNameWithoutExtension(file);
            worlds.Add(worldName);
        }
        return worlds;
    }

    public bool WorldExists(string worldName)
    {
        string savePath = GetSaveFilePath(worldName);
        return File.Exists(savePath);
    }

    bool IsInGameScene()
    {
        return SceneManager.GetActiveScene().name == "OutdoorsScene";
    }

    string GetSaveFilePath(string worldName)
    {
        // Each invalid file-name character becomes an underscore, so "a/b" is stored as
        // "a_b.save"; the names "a/b" and "a_b" therefore share one file.
        string fileName = string.Join("_", worldName.Split(Path.GetInvalidFileNameChars()));
        return Path.Combine(savesFolderPath, fileName + ".save");
    }

    bool SaveToFile(GameData data, string filePath)
    {
        try
        {
            // Writes pretty-printed JSON and overwrites any earlier file at the same path; any I/O
            // or serialisation error is logged and reported as false.
            string json = JsonUtility.ToJson(data, true);
            File.WriteAllText(filePath, json);
            Debug.Log("Game successfully saved to: " + filePath);
            return true;
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to save game: " + e.Message);
            return false;
        }
    }

    /// <summary>
    /// Returns null on any read or parse failure, which LoadGame treats as no data to apply.
    /// </summary>
    GameData LoadFromFile(string filePath)
    {
        try
        {
            string json = File.ReadAllText(filePath);
            GameData data = JsonUtility.FromJson<GameData>(json);
            Debug.Log("Game successfully loaded from: " + filePath);
            return data;
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to load game: " + e.Message);
            return null;
        }
    }

    /// <summary>
    /// Vector3 lists are copied into SerializableVector3 objects so JsonUtility writes each one as
    /// plain x, y and z fields inside GameData.
    /// </summary>
    List<SerializableVector3> ConvertVector3ListToSerializable(List<Vector3> vectors)
    {
        List<SerializableVector3> serializableList = new List<SerializableVector3>();
        foreach (Vector3 v in vectors)
        {
            serializableList.Add(new SerializableVector3(v));
        }
        return serializableList;
    }

    List<Vector3> ConvertSerializableToVector3List(List<SerializableVector3> vectors)
    {
        List<Vector3> regularList = new List<Vector3>();
        foreach (SerializableVector3 v in vectors)
        {
            regularList.Add(v.ToVector3());
        }
        return regularList;
    }

    void ShowLoadingPanel()
    {
        if (loadingPanel != null)
        {
            loadingPanel.SetActive(true);
            Debug.Log("Loading panel shown");
        }
        else
        {
            Debug.LogWarning("Loading panel reference is null - assign it in the inspector");
        }
    }

    void HideLoadingPanel()
    {
        if (loadingPanel != null)
        {
            loadingPanel.SetActive(false);
            Debug.Log("Loading panel hidden");
        }
    }

    /// <summary>
    /// True whenever a world name is set, which covers the time between choosing a world in the
    /// menu and the game scene finishing its load.
    /// </summary>
    public bool IsInGame { get { return !string.IsNullOrEmpty(currentWorldName); } }

    void OnDestroy()
    {
        // Unsubscribes so a destroyed manager is not called on later scene loads.
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
}

/// <summary>
/// A plain field copy of a Vector3 that JsonUtility can write as x, y and z.
/// </summary>
[System.Serializable]
public class SerializableVector3
{
    public float x;
    public float y;
    public float z;

    public SerializableVector3(Vector3 v)
    {
        x = v.x;
        y = v.y;
        z = v.z;
    }
    public Vector3 ToVector3()
    {
        return new Vector3(x, y, z);
    }
}

/// <summary>
/// Holds a quaternion as its four raw components, with ToQuaternion building it back from the same
/// four values.
/// </summary>
[System.Serializable]
public class SerializableQuaternion
{
    public float x;
    public float y;
    public float z;
    public float w;

    public SerializableQuaternion(Quaternion q)
    {
        x = q.x;
        y = q.y;
        z = q.z;
        w = q.w;
    }

    public Quaternion ToQuaternion()
    {
        return new Quaternion(x, y, z, w);
    }
}

/// <summary>
/// The sun's rotation kept as Euler angles in degrees, as read from the transform.
/// </summary>
[System.Serializable]
public class SunData
{
    public float rotationX;
    public float rotationY;
    public float rotationZ;
}

/// <summary>
/// The root object written to each save file; placed blocks carry a type name, while broken blocks
/// need only a position because terrain is rebuilt from worldSeed.
/// </summary>
[System.Serializable]
public class GameData
{
    public string worldName;
    public int worldSeed;
    public PlayerData playerData;
    public List<BlockData> placedBlocks;
    public List<SerializableVector3> brokenBlocks;
    public SunData sunData;
    /// <summary>
    /// Local time formatted as "yyyy-MM-dd HH:mm:ss", for display only; nothing here reads it back.
    /// </summary>
    public string saveTimestamp;
}

/// <summary>
/// Player position plus body and camera rotations, each stored as four quaternion components;
/// filled and applied by the player controller.
/// </summary>
[System.Serializable]
public class PlayerData
{
    public float positionX;
    public float positionY;
    public float positionZ;
    public float rotationX;
    public float rotationY;
    public float rotationZ;
    public float rotationW;
    public float cameraRotationX;
    public float cameraRotationY;
    public float cameraRotationZ;
    public float cameraRotationW;
}

[System.Serializable]
public class BlockData
{
    public float positionX;
    public float positionY;
    public float positionZ;
    /// <summary>
    /// The name that LoadPlacedBlocksCoroutine passes to Resources.Load to find the prefab again.
    /// </summary>
    public string blockType;
}
