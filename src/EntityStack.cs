/*
 * Keeps a column of entities standing on one another and moving as one. At start it parents each
 * member to this object, records its edge behaviour, turns that off and takes a common speed. Each
 * frame it drops dead members, places each live member above the one below, spreads the loaded
 * flag downward and forces every member onto one shared speed. Only the bottom member gets back
 * the first recorded edge behaviour. With no members left the stack object destroys itself, and a
 * stack of type "Pokey" kills all its members once its top member is lost.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntityStack : MonoBehaviour {
    public List<GameObject> stackComponents = new List<GameObject>();
    /// <summary>
    /// Filled in the starting order of stackComponents and never trimmed when members leave; only
    /// entry 0 is read afterwards.
    /// </summary>
    private List<EntityController.EdgeAction> edgeActions = new List<EntityController.EdgeAction>();
    public string type;
    private float vel;
    /// <summary>
    /// Counts down only while entity movement is allowed. It also sets the phase of the sideways
    /// wobble.
    /// </summary>
    private float velChangeDelay;
    public float yOffset = 1f;

    private void Start() {
        velChangeDelay = .2f;
        // -999 marks "no speed yet". StartStackMembers replaces it with the negated absolute speed
        // of the first member that has an EntityController, so the stack starts toward negative x;
        // with no such member the speed becomes 0.
        vel = -999f;
        StartStackMembers();
        if (vel == -999f)
            vel = 0f;
        UpdateStackMembers();
    }

    private void Update() {
        if (GameManager.allowEntityMovement) {
            velChangeDelay -= Time.deltaTime;
        }
        if (stackComponents.Count == 0)
            Destroy(gameObject);
        UpdateStackMembers();
    }

    private void StartStackMembers() {
        foreach (GameObject go in stackComponents) {
            go.transform.SetParent(transform);
            EntityController ec = go.GetComponent<EntityController>();
            if (ec != null) {
                if (vel == -999f)
                    vel = -Mathf.Abs(ec.vel);
                // Colliders exactly one unit tall are cut to 0.9 units high.
                foreach (BoxCollider2D collider in go.GetComponentsInChildren<BoxCollider2D>())
                    if (collider.size.y == 1)
                        collider.size = new Vector2(collider.size.x, 0.9f);
                edgeActions.Add(ec.edgeAction);
                // Members stop handling edges themselves; UpdateStackMembers hands edgeActions[0]
                // back to whichever member is at index 0.
                ec.edgeAction = EntityController.EdgeAction.None;
            }
            else edgeActions.Add(EntityController.EdgeAction.None);
        }
    }

    private void UpdateStackMembers() {
        for (int i = 0; i < stackComponents.Count; i++) {
            GameObject go = stackComponents[i];
            if (IsDead(go)) {
                if (go != null && go.transform.parent == gameObject.transform)
                    go.transform.SetParent(null);
                // The loop steps back after removing, so the member that slid into this index is
                // checked too.
                stackComponents.RemoveAt(i);
                i--;
                // After the step back, i equals Count - 1 only when the removed member was the top
                // one. With 3 members, losing index 2 leaves Count 2 and i 1, so all die; losing
                // index 0 leaves i at -1 and the stack goes on.
                if (type == "Pokey" && i == stackComponents.Count - 1) {
                    KillAll();
                    return;
                }
            } else {
                // x follows the member below, plus a wobble of ±0.0625 units that alternates sign
                // by index and is scaled by sin(velChangeDelay * 4). y is lifted to at least
                // yOffset above the member below but is never pulled down.
                if (i != 0)
                    go.transform.position = new Vector3(stackComponents[i - 1].transform.position.x + (i % 2 == 0 ? 0.0625f : -0.0625f) * Mathf.Sin(velChangeDelay * 4f),
                        Mathf.Max(stackComponents[i - 1].transform.position.y + yOffset, go.transform.position.y),
                        go.transform.position.z);
                EntityController member = go.GetComponent<EntityController>();
                if (member != null) {
                    if (i == 0)
                        member.edgeAction = edgeActions[0];
                    else
                        member.edgeAction = EntityController.EdgeAction.None;
                    // A loaded member marks the members below it as loaded, walking down until it
                    // meets one that already is. Members without an EntityController are passed
                    // over.
                    if (member.loaded)
                        for (int j = i - 1; j >= 0; j--) {
                            EntityController lowerMember = stackComponents[j].GetComponent<EntityController>();
                            if (lowerMember != null) {
                                if (lowerMember.loaded) break;
                                else lowerMember.loaded = true;
                            }
                        }
                    // Once velChangeDelay has run out, the first member with a different speed
                    // sets a new shared speed and restarts the 0.2 s countdown. Until then, stray
                    // members are forced back to the shared speed.
                    if (member.vel != vel) {
                        if (velChangeDelay < 0f) {
                            vel = member.vel;
                            velChangeDelay = 0.2f;
                        } else {
                            member.vel = vel;
                            Vector3 scale = go.transform.localScale;
                            // A shared speed of zero has no side, so the member keeps its facing.
                            if (vel != 0f)
                                scale.x = -Mathf.Abs(scale.x) * Mathf.Abs(vel) / vel;
                            go.transform.localScale = scale;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unparents each remaining member first, then lets members with an EntityController die
    /// through Die, and destroys the others outright.
    /// </summary>
    private void KillAll() {
        foreach (GameObject go in stackComponents) {
            if (go == null) continue;
            if (go.transform.parent == gameObject.transform)
                go.transform.SetParent(null);
            EntityController ec = go.GetComponent<EntityController>();
            if (ec != null) ec.Die();
            else Destroy(go);
        }
    }

    /// <summary>
    /// A member also counts as dead once it is no longer parented to this stack or has fallen below
    /// y = -99.
    /// </summary>
    private bool IsDead(GameObject o) {
        return o == null ||
            o.transform.parent != gameObject.transform ||
            (o.GetComponent<EntityController>() != null && !o.GetComponent<EntityController>().alive) ||
            o.transform.position.y < -99f;
    }
}
