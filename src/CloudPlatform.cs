/*
 * Replaces a cloud platform with a dust object when DestroyCloud runs.
 */
using UnityEngine;

public class CloudPlatform : MonoBehaviour
{
    public GameObject dust;

    public void DestroyCloud()
    {
        Instantiate(dust, transform.position, transform.rotation);
        Destroy(gameObject);
    }
}
