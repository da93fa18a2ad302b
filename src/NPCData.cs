/*
 * Serializable record of a named NPC prefab and its spawn count range.
 */
using UnityEngine;

[System.Serializable]
public class NPCData
{
    public string npcName;
    public GameObject npcPrefab;
    public int minSpawnCount = 1;
    public int maxSpawnCount = 3;
}
