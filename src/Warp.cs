using UnityEngine;

public class Warp : MonoBehaviour
{
    public WarpType type;
    public Warp link;                       // The warp connected to this warp
    [HideInInspector]
    public SubareaZone subarea;             // The subarea that this warp belongs to, if any
    [HideInInspector]
    public Vector3 inDir;                   // The warp direction, converted from serialized enum
    public string tsDestination;            // Destination used by Tilemap-based warps.

    public int tsID;
    public bool allowEntrance = true;       // If false, just don't allow the player to warp from this end of a warp.

    public enum WarpType {PipeDown, PipeUp, PipeRight, PipeLeft, WarpDoor, BossDoor, Automatic, Vine};

    // Start is called before the first frame update
    void Start()
    {
        // An unlinked warp with no tilemap destination links to itself, so using it leaves the
        // player where they are.
        if (link == null && tsDestination == "") {
            Debug.LogWarning("Unlinked warp found at (" + transform.position.x + ", " + transform.position.y + ").");
            link = this;
        }

        // A global zone is the default here; OnTriggerStay2D replaces it with any zone the warp
        // overlaps.
        foreach (SubareaZone zone in FindObjectsOfType<SubareaZone>()) {
            if (zone.global) subarea = zone;
        }
            
        // Side pipes use half-unit steps and up and down pipes a full unit; doors, vines and
        // automatic warps have no entry direction.
        switch (type) {
            case WarpType.PipeDown:
                inDir = Vector3.down;
                return;
            case WarpType.PipeLeft:
                inDir = Vector3.left * 0.5f;
                return;
            case WarpType.PipeRight:
                inDir = Vector3.right * 0.5f;
                return;
            case WarpType.PipeUp:
                inDir = Vector3.up;
                return;
            default:
                inDir = Vector3.zero;
                return;
        }
    }


    void OnTriggerStay2D(Collider2D collision) {
        SubareaZone zone;
        if (collision.gameObject.TryGetComponent(out zone)) {
            subarea = zone;
        }
    }
}
