using UnityEngine;

/// <summary>
/// Holds a grabbed entity (EntityController keeps it under the claw) and lets it go after a while.
/// No grab happens while grabDelay is 0 or more.
/// </summary>
public class SwingingClaw : MonoBehaviour
{
    // An entity is held for 3 s; the claw then waits 1 s before it grabs again.
    const float HOLD_TIME = 3f;
    const float GRAB_DELAY = 1f;

    [HideInInspector]
    public GameObject occupant;
    [HideInInspector]
    public float grabDelay;
    float holdTime;

    void Update()
    {
        if (!GameManager.allowEntityMovement)
            return;
        grabDelay -= Time.deltaTime;
        if (occupant != null)
        {
            holdTime -= Time.deltaTime;
            if (holdTime <= 0f)
                Release();
        }
    }

    public void Grab(GameObject entity)
    {
        occupant = entity;
        holdTime = HOLD_TIME;
    }

    void Release()
    {
        EntityController entity = occupant.GetComponent<EntityController>();
        if (entity != null)
        {
            entity.physicsMode = "default";
            entity.swingingClaw = null;
        }
        occupant.transform.SetParent(null);
        occupant = null;
        grabDelay = GRAB_DELAY;
    }
}
