/*
 * Builds an endless level out of chunks. Each chunk waits until the main camera nears the end of
 * the generated ground, then spawns one randomly picked successor directly after itself. The
 * static fields are shared by every chunk: the total distance generated so far and the distances
 * at which the next powerup and moon variants are due. Each new chunk keeps one of its specialGens
 * variants and destroys the others. A chunk destroys itself once the camera is 100 units past its
 * end, and it refreshes its child tilemaps shortly after it is created.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class InfiniteModeGeneration : MonoBehaviour
{
    /// <summary>
    /// Shared by all chunks. It is the sum of every spawned chunk's length, and Update compares it
    /// with the camera position to decide when to spawn.
    /// </summary>
    public static int distanceGenerated = 0;
    public int length;

    [Tooltip("Objects in [0] will only be generated if powerups and moons are not enabled. [1] will generate if powerups should appear, [2] if moons should appear.")]
    public GameObject[] specialGens;
    public GameObject[] nextGeneration;
    /// <summary>
    /// Makes sure each chunk spawns at most one successor, however long it stays alive.
    /// </summary>
    bool generatedNext = false;

    //Location: X = distance generated, Y = added distance, Z = variation from Y
    public static Vector3 powerupSpawn = new Vector3(0, 100, 25);
    /// <summary>
    /// Works the same way as powerupSpawn. The first moon chunk comes once more than 150 has been
    /// generated, the next past 350 (150+200), and the one after past 560, because the gap grows by
    /// 10 each time.
    /// </summary>
    public static Vector3 moonSpawn = new Vector3(150, 200, 10);

    GameObject mainCam;

    private void Awake()
    {
        mainCam = GameObject.FindWithTag("MainCamera");
        // Refreshes the child tilemaps a tenth of a second after creation; RefreshTiles is invoked
        // by its name string.
        Invoke("RefreshTiles", 0.1f);
    }

    private void Update()
    {
        // Spawns ahead of the camera. With length 20 and distanceGenerated 100, the next chunk
        // appears once the camera x passes 50, since 50 + 20 > 100 - 30.
        if (!generatedNext && mainCam.transform.position.x + length > distanceGenerated - 30)
        {
            //Instantiates the next generation
            InfiniteModeGeneration next = Instantiate(nextGeneration[Random.Range(0, nextGeneration.Length)], transform.position + (Vector3.right * length), transform.rotation).GetComponent<InfiniteModeGeneration>();

            //Determines if the powerup generation should be used instead
            if (distanceGenerated > powerupSpawn.x && next.specialGens.Length > 1)
            {
                // The powerup check runs first, so when both thresholds have been passed the moon
                // variant waits for a later chunk. This branch needs at least two specialGens on
                // the new chunk.
                next.specialGens[1].SetActive(true);
                Destroy(next.specialGens[0]);
                if (next.specialGens.Length > 2)
                    Destroy(next.specialGens[2]);
                //Determines the next appearance of a powerup generation
                powerupSpawn.x += powerupSpawn.y;
                // With the starting values the due distance goes 0 → 100 → 225 while the gap goes
                // 100 → 125 → 150, so powerup chunks get steadily rarer.
                powerupSpawn.y += powerupSpawn.z;
            }
            else if (distanceGenerated > moonSpawn.x && next.specialGens.Length > 2)
            {
                next.specialGens[2].SetActive(true);
                Destroy(next.specialGens[0]);
                Destroy(next.specialGens[1]);
                //Determines the next appearance of a moon generation
                moonSpawn.x += moonSpawn.y;
                moonSpawn.y += moonSpawn.z;
            }
            else
            {
                // The fallback keeps variant [0], so every chunk prefab needs at least one entry
                // in specialGens.
                next.specialGens[0].SetActive(true);
                if (next.specialGens.Length > 1)
                    Destroy(next.specialGens[1]);
                if (next.specialGens.Length > 2)
                    Destroy(next.specialGens[2]);
            }

            generatedNext = true;
            // The total advances by the length of the chunk this one is, and it raises the spawn
            // threshold for whichever chunk checks next.
            distanceGenerated += length;
        }

        // Removes chunks more than 100 units behind the camera, measured from the chunk's far end.
        if (mainCam.transform.position.x > transform.position.x + length + 100)
        {
            Destroy(gameObject);
        }
    }


    void RefreshTiles()
    {
        foreach (Tilemap tm in GetComponentsInChildren<Tilemap>())
        {
            tm.RefreshAllTiles();
        }
    }
}
