using UnityEngine;

/// <summary>
/// Prefabs the player hands out. powerups holds one prefab per powerup index.
/// </summary>
public class PlayerPrefabs : MonoBehaviour
{
    public GameObject[] powerups;
    public GameObject hitCloud;
    public GameObject yoshiStomp;
}
