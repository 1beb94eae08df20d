/*
 * Lets each placed tile react to the mouse. While the left button is held, or on the frame it is
 * released, the tile casts at the cursor's world point, and if its own collider is hit it acts on
 * the manager's pointer mode.
 */
using UnityEngine;

public class MakerTile : MonoBehaviour
{
    public string identifier;
    public Vector2 position;
    public MakerManager.Chunk parentChunk;

    void Update()
    {
        if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0))
        {
            var mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            RaycastHit2D hit = Physics2D.Raycast(new Vector2(mousePos.x, mousePos.y), Vector2.zero);
            if (hit.collider != null && hit.collider.gameObject == gameObject)
            {
                MouseAction(Input.GetMouseButton(0));
            }
        }
    }

    void MouseAction(bool state)
    {
        switch (MakerManager.instance.pointerMode)
        {
            case MakerManager.PointerMode.Place:
                break;
            case MakerManager.PointerMode.Select:
                break;
            case MakerManager.PointerMode.Erase:
                // Unregistering before Destroy keeps the chunk lists from holding a destroyed
                // tile.
                MakerManager.instance.RemoveTile(this);
                Destroy(gameObject);
                break;
        }
    }

    public enum TileLayer
    {
        Independent,
        Ground,
        Semi
    }
}
