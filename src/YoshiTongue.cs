/*
 * A tongue that grabs the first eligible object it touches, strips its physics and carries it at
 * the tongue tip, then in Deactivate hands the catch to the player that is its parent and destroys
 * itself. Entities become the player's eaten prefab, berries are eaten and collectables are
 * collected; eatenEntity ensures only one object is taken.
 */
using UnityEngine;

public class YoshiTongue : MonoBehaviour
{
    public GameObject tongueTip;
    public float timeActive = 0.5f;

    /// <summary>
    /// Null until something is caught; once set, every later overlap is ignored.
    /// </summary>
    GameObject eatenEntity;

    void Start() {
        // Delivery happens once, timeActive seconds after the tongue spawns.
        Invoke("Deactivate", timeActive);
    }
    /// <summary>
    /// Runs for each overlapping collider every physics step. An object qualifies if it is tagged
    /// Entity or its entity is a Powerup, Shell or SpinyShell, has a Berry, or has a
    /// CollectableController; the branches are checked in that order and each checks eatenEntity,
    /// so at most one runs per catch.
    /// </summary>
    void OnTriggerStay2D(Collider2D other) {
        GameObject thing = other.gameObject;
        if (thing.TryGetComponent<EntityController>(out EntityController thingEntity)) {
            if (thing.tag == "Entity" || thingEntity.entityName == "Powerup" || thingEntity.entityName == "Shell" || thingEntity.entityName == "SpinyShell") {
                if (eatenEntity == null) {
                    // a fire snake tail hands over to its parent entity
                    if (thing.TryGetComponent<FireSnakeTail>(out FireSnakeTail thingFireSnakeTail)) {
                        thingEntity = thingFireSnakeTail.parent;
                        thing = thingEntity.gameObject;
                    }

                    // Removing colliders, joints and bodies stops further triggers and physics, so
                    // the object simply follows the tip after being parented at local zero.
                    foreach (Collider2D collider in thing.GetComponentsInChildren<Collider2D>()) {
                        Destroy(collider);
                    }
                    foreach (Joint2D joint in thing.GetComponentsInChildren<Joint2D>()) {
                        Destroy(joint);
                    }
                    foreach (Rigidbody2D body in thing.GetComponentsInChildren<Rigidbody2D>()) {
                        Destroy(body);
                    }

                    // When a fire snake tail was caught, its parent is the one disabled and carried.
                    thingEntity.enabled = false;
                    thing.transform.SetParent(tongueTip.transform);
                    thing.transform.localPosition = Vector3.zero;

                    eatenEntity = thing;
                }
            }
        }
        if (thing.GetComponent<Berry>() != null && eatenEntity == null) {
            foreach (Collider2D collider in thing.GetComponentsInChildren<Collider2D>()) {
                Destroy(collider);
            }
            foreach (Rigidbody2D body in thing.GetComponentsInChildren<Rigidbody2D>()) {
                Destroy(body);
            }

            thing.transform.SetParent(tongueTip.transform);
            thing.transform.localPosition = Vector3.zero;

            eatenEntity = thing;
        }
        // Besides colliders and bodies, PSwap components are removed here.
        if (thing.GetComponent<CollectableController>() != null && eatenEntity == null) {
            foreach (Collider2D collider in thing.GetComponentsInChildren<Collider2D>()) {
                Destroy(collider);
            }
            foreach (Rigidbody2D body in thing.GetComponentsInChildren<Rigidbody2D>()) {
                Destroy(body);
            }
            foreach (PSwap swap in thing.GetComponentsInChildren<PSwap>()) {
                Destroy(swap);
            }

            thing.transform.SetParent(tongueTip.transform);
            thing.transform.localPosition = Vector3.zero;

            eatenEntity = thing;
        }
    }

    void Deactivate() {
        // Expects the tongue to sit under a parent transform; if that parent has no
        // PlayerBehavior, nothing is delivered.
        PlayerBehavior playerBehavior = transform.parent.GetComponent<PlayerBehavior>();

        if (eatenEntity != null && playerBehavior != null) {
            EntityController eatenEntityController = eatenEntity.GetComponent<EntityController>();
            if (eatenEntityController != null) {
                if (eatenEntity.tag == "Entity") {
                    eatenEntityController.DropTimers();
                }

                if (eatenEntityController.entityName == "Powerup") {
                    // The first metadata value is the index into the player's powerup prefabs,
                    // e.g. 2 selects the third entry.
                    int powerupIndex = (int) eatenEntityController.metadata[0];
                    playerBehavior.eaten = playerBehavior.GetComponent<PlayerPrefabs>().powerups[powerupIndex];
                }
                else if (eatenEntityController.entityName == "Koopa" || eatenEntityController.entityName == "Bro" || eatenEntityController.entityName == "Spiny") {
                    playerBehavior.eaten = eatenEntityController.references[0];
                }
                // by default, the shell is an entitycontroller that holds a prefab anyway
                else if (eatenEntityController.entityName == "Paratroopa" || eatenEntityController.entityName == "SpinyEgg" || eatenEntityController.entityName == "Shell" || eatenEntityController.entityName == "SpinyShell") {
                    // These entities hold a prefab whose own EntityController's first reference is
                    // what the player gets, one level deeper than Koopa, Bro and Spiny.
                    playerBehavior.eaten = eatenEntityController.references[0].GetComponent<EntityController>().references[0];
                }

                // Sprites are refreshed for any caught entity, even when no name matched and eaten
                // is unchanged.
                playerBehavior.RefreshSprites();
            }

            Berry berry = eatenEntity.GetComponent<Berry>();
            if (berry != null) {
                playerBehavior.EatBerry(berry);
            }

            CollectableController collectable = eatenEntity.GetComponent<CollectableController>();
            if (collectable != null) {
                collectable.CheckCollected(playerBehavior.gameObject);
            }
        }

        // Runs whether or not anything was caught.
        Destroy(gameObject);
    }
}
