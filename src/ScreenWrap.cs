/*
 * Teleports players and entities that touch this trigger to the other side of the screen, 13.5
 * units left or right of this object's x. Example: with this object at x 0, a player at x 2 is
 * moved to x -13.5.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScreenWrap : MonoBehaviour
{
    /// <summary>
    /// Objects already handled this frame. Update empties the list, so each object wraps at most
    /// once between Updates even if it fires several trigger events.
    /// </summary>
    private List<GameObject> marked = new List<GameObject>();

    private void Update() {
        marked.RemoveRange(0, marked.Count);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        GameObject go = other.gameObject;
        foreach (GameObject m in marked)
            if (m == go)
                return;
        marked.Add(go);

        if (go.GetComponentInChildren<PlayerBehavior>() != null || go.GetComponentInChildren<EntityController>() != null)
        {
            if (go.transform.position.x > this.transform.position.x)
                go.transform.position = new Vector3(this.transform.position.x - 13.5f, go.transform.position.y, go.transform.position.z);
            else
                go.transform.position = new Vector3(this.transform.position.x + 13.5f, go.transform.position.y, go.transform.position.z);
        }
    }
}
