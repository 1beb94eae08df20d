using System.Collections;
using UnityEngine;

/// <summary>
/// The item a vine block holds: once spawned, it grows its vine upward one segment at a time.
/// </summary>
public class VineSpawner : MonoBehaviour
{
    public GameObject vineSegment;
    public int length = 6;
    // A segment every 0.1 s.
    const float GROW_TIME = 0.1f;

    IEnumerator Start()
    {
        for (int i = 0; i < length; i++)
        {
            Instantiate(vineSegment, transform.position + Vector3.up * i, Quaternion.identity);
            yield return new WaitForSeconds(GROW_TIME);
        }
    }
}
