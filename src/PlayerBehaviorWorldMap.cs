using UnityEngine;

/// <summary>
/// The player on the world map. spawnPos of Vector3.forward means the map's own start.
/// </summary>
public class PlayerBehaviorWorldMap : MonoBehaviour
{
    public static Vector3 spawnPos = Vector3.forward;

    void Start()
    {
        if (spawnPos != Vector3.forward)
            transform.position = spawnPos;
    }
}
