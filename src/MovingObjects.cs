using UnityEngine;

/// <summary>
/// Moves its object along its path (points relative to where it starts), back to the start after
/// the last one, while entity movement is on.
/// </summary>
public class MovingObjects : MonoBehaviour
{
    public Vector3[] path;
    public float speed = 1f;
    Vector3 origin;
    int target;

    void Start()
    {
        origin = transform.position;
    }

    void Update()
    {
        if (!GameManager.allowEntityMovement || path.Length == 0)
            return;
        Vector3 point = origin + path[target];
        transform.position = Vector3.MoveTowards(transform.position, point, speed * Time.deltaTime);
        if (transform.position == point)
            target = (target + 1) % path.Length;
    }
}
