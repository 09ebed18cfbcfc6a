using UnityEngine;
using System.Collections.Generic;


public class ChunkSpawnerController : MonoBehaviour 
{

    public GameObject[] chunkPrefabs;
    public GameObject chunkStartPrefab;
    public GameObject chunkEndPrefab;
    public GameObject world;
    public GameObject player;
    public GameObject speedTrails;
    private List<GameObject> chunkInstances = new List<GameObject>();
    private string level;

    public bool endless;

    private int[][] chunksLevels = new int[][]
    {
        new int[] { 0, 1 }, // Level 1
        new int[] { 2, 3 }, // Level 2
        new int[] { 4, 5, 4 }, // Level 3
        new int[] { 6, 7, 7 }, // Level 4
        new int[] { 8, 6, 4, 12 }, // Level 5
        new int[] { 10, 9, 7, 17 }, // Level 6
        new int[] { 11, 5, 16, 15 }, // Level 7
        new int[] { 12, 14, 16, 13 }, // Level 8
        new int[] { 18, 9, 22, 14, 8 }, // Level 9
        new int[] { 19, 21, 15, 23, 18 }, // Level 10
        new int[] { 20, 22, 23, 19, 17 }, // Level 11
        new int[]  { 21, 23, 20, 18, 21, 19 }, // Level 12
    };

    [Range(1, 40)]
    public int maxChunks = 9;
    private int actualChunks;

    // Use this for initialization
    void Start () 
    {
        // Get the level from the PlayerPrefs
        level = PlayerPrefs.GetString("level");
        // Spawn the first chunk, always in the same position
        GameObject chunkStart = Instantiate(chunkStartPrefab, new Vector3(0, -0.715f, 0), world.transform.rotation);
        chunkStart.transform.SetParent(world.transform);
        chunkInstances.Add(chunkStart);
        actualChunks++;

        switch (level)
        {
            case "endless": // If level is a string: we spawn endless mode
                endless = true;
                for (int i = 1; i < 4; i++)
                {
                    spawnChunk(i);
                }
                break;
            case "random": // Shuffle mode
                endless = true;
                for (int i = 1; i < 4; i++)
                {
                    spawnChunk(i);
                }
                break;
            default: // Level is a number
                // Only the first two listed chunks are placed at start; LateUpdate adds the rest
                // as the player moves down.
                for (int i = 1; i < 3; i++)
                {
                    // If level is number, search in the array the level parsed to a number
                    if(i <= chunksLevels[int.Parse(level) - 1].Length)
                    {
                        spawnNonRandomChunk(i, chunksLevels[int.Parse(level) - 1][i - 1]);
                    }                 
                }
                break;
        }
    }

    private void spawnEndChunk(int i)
    {
        // The end chunk uses the same slope as every other chunk, so chunk i sits at i steps down
        // and forward; for i = 3 that is y = -636.936, z = 636.384.
        GameObject chunk = Instantiate(chunkEndPrefab, new Vector3(0, -212.312f * i, 212.128f * i), world.transform.rotation);
        chunk.transform.SetParent(world.transform);
        chunkInstances.Add(chunk);
        actualChunks++;
    }

    // Checks is endless, if not:
    //      If actualChunks is equal or less than the maxChunks, spawn it.
    //      The final iteration, spawns an endChunk, which is always the same.
	private void spawnChunk(int i)
    {
        // In endless mode this branch is never taken, so the end chunk is only placed when endless
        // is false.
        if (!endless && i == maxChunks)
        {
            spawnEndChunk(i);      
        }
        else
        {
            GameObject chunk = Instantiate(chunkPrefabs[Random.Range(0, chunkPrefabs.Length)], new Vector3(0, -212.312f * i, 212.128f * i), world.transform.rotation);
            chunk.transform.SetParent(world.transform);
            chunkInstances.Add(chunk);
            actualChunks++;
        }
       
    }
    private void spawnNonRandomChunk(int i, int chunk)
    {
        GameObject chunkInstance = Instantiate(chunkPrefabs[chunk], new Vector3(0, -212.312f * i, 212.128f * i), world.transform.rotation);
        chunkInstance.transform.SetParent(world.transform);
        chunkInstances.Add(chunkInstance);
        actualChunks++;
    }

    void LateUpdate () 
    {
        if (chunkInstances.Count > 0) 
        {
            // Only one passed chunk is removed per frame, once it is 200 units above the player,
            // so index 0 is always the oldest chunk still alive.
            if (chunkInstances[0].transform.position.y > player.transform.position.y + 200) 
            {
                Destroy(chunkInstances[0]);
                chunkInstances.RemoveAt(0);
            }
        }
        if (chunkInstances.Count > 1) 
        {
            // A new chunk is requested once the player has gone below the second-to-last chunk,
            // which keeps about one chunk spawned ahead.
            if (chunkInstances[chunkInstances.Count - 2].transform.position.y > player.transform.position.y) 
            {
                switch (level)
                {
                    case "endless":
                        // actualChunks counts the start chunk too, so it equals the index of the
                        // next slot along the slope.
                        spawnChunk(actualChunks);
                        break;
                    case "random":
                        // Check, to not spawn the end chunk twice
                        if (actualChunks <= maxChunks) 
                        {
                            spawnChunk(actualChunks);
                        }
                        // If its the last one, spawn the end Chunk
                        if (actualChunks == maxChunks)
                        {                        
                            spawnEndChunk(actualChunks);
                        }
                        break;
                    default:
                        // Level strings are 1-based numbers; a value that does not parse or lies
                        // outside 1 to 12 throws here.
                        int levelIndex = int.Parse(level) - 1;
                        // Check, to not spawn repeated chunks
                        if (actualChunks <= chunksLevels[levelIndex].Length)
                        {
                            // Chunk slot i takes the level entry at i - 1, because slot 0 is the
                            // start chunk.
                            spawnNonRandomChunk(actualChunks, chunksLevels[levelIndex][actualChunks - 1]);
                        }
                        // Check, if is the last chunk, spawn the end one
                        if (actualChunks == chunksLevels[levelIndex].Length + 1)
                        {
                            spawnEndChunk(actualChunks);
                        }
                        break;
                }
            }
        }

	}
	
}
