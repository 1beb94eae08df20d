/*
 * Keeps a frozen block in place of a referenced entity. Start sizes the collider and sprites to
 * the entity's sprite size and starts a 12-second Unfreeze countdown. The countdown and the
 * collision callbacks share the stable, submerged and unfreezeTime state, so the block shakes near
 * the end, falls once it is unsupported after 4 seconds, rests on ground or floats in water. It
 * ends either in Shatter, which kills the entity, or when the countdown runs out, which releases
 * the entity at the block's position.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FrozenEnemy : MonoBehaviour
{
    public SpriteRenderer enemy;
    public GameObject reference;
    public GameObject breakParticles;
    public Sprite breakSprite;
    public Vector2[] sizes;
    public ThemeApplier[] frozenSprites;
    public SpriteRenderer[] spriteRenderers;
    
    private bool stable;
    private bool submerged;
    private Rigidbody2D rb;

    // Start is called before the first frame update
    void Start()
    {
        rb = GetComponent<Rigidbody2D>();

        EntityController refController = reference.GetComponent<EntityController>();
        if (refController != null)
        {
            refController.timeDrop = 0f;
            Destroy(refController.GetComponent<SpawnBonusParticle>());

            // sizes and frozenSprites are read with the same index, so they must be parallel
            // arrays, and spriteRenderers needs at least two entries; if no size matches, the
            // collider and sprites keep their prefab values.
            for (int i = 0; i < sizes.Length; i++)
            {
                if (refController.spriteSize == sizes[i])
                {
                    BoxCollider2D col = GetComponent<BoxCollider2D>();
                    // For a 2x2 entity the collider becomes 2.125x2.125 with offset (0.5, 0.5); a
                    // 1x1 entity gets offset zero.
                    col.size = sizes[i] + new Vector2(0.125f, 0.125f);
                    col.offset = (sizes[i] - new Vector2(1, 1)) / 2;

                    spriteRenderers[0].sprite = frozenSprites[i].GetThemeSprite();
                    spriteRenderers[0].transform.localPosition = new Vector3(col.offset.x, col.offset.y, 0f);
                    spriteRenderers[1].transform.localScale = sizes[i];
                    spriteRenderers[1].transform.localPosition = new Vector3(col.offset.x, col.offset.y, 0f);
                }
            }
        }
        StartCoroutine(Unfreeze());
    }

    // Update is called once per frame
    void Update()
    {
        float x = 0f;
        // Shakes by up to 0.1 units during the last 3 seconds, and between 2.5 and 4 seconds after
        // spawning while not yet resting on ground.
        if (unfreezeTime < 3f || (unfreezeTime > 8f && unfreezeTime < 9.5f && !stable))
        {
            x = 0.1f * Mathf.Sin(Time.time * 50f);
        }
        // Only x is driven here, shaking around the collider's offset set in Start. Each
        // renderer's y keeps the offset set in Start.
        x += GetComponent<BoxCollider2D>().offset.x;
        foreach (SpriteRenderer sprite in spriteRenderers)
        {
            sprite.transform.localPosition = new Vector3(x, sprite.transform.localPosition.y, 0f);
        }
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Shatters only when the block is falling and the player or entity it hits is more than
        // half a unit below its centre, so side or upward contacts leave it whole.
        if (!stable && (collision.gameObject.tag == "Player" || collision.gameObject.tag == "Entity") && 
            collision.gameObject.transform.position.y < this.transform.position.y - 0.5f && rb.velocity.y < 0)
        {
            Shatter();
        }
    }

    private void OnCollisionStay2D(Collision2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Ground"))
        {
            // Reads as (unfreezeTime < 8 && !stable) || submerged: touching ground while
            // unsupported after the 4-second mark, or touching ground after entering water, breaks
            // it; otherwise it locks in place.
            if (unfreezeTime < 8f && !stable || submerged)
            {
                Shatter();
            }
            else
            {
                stable = true;
                rb.constraints = RigidbodyConstraints2D.FreezeAll;
            }
        }
        if (collision.gameObject.layer == LayerMask.NameToLayer("Water"))
        {
            stable = true;
            submerged = true;
            // Only downward motion is damped, by 25% per contact step, and gravity is switched off
            // so the block drifts up at half a unit per second.
            if (rb.velocity.y < 0f)
            {
                rb.velocity = new Vector2(0f, rb.velocity.y * 0.75f);
                rb.gravityScale = 0f;
            }
            transform.position += Vector3.up / 2 * Time.deltaTime;
        }
    }

    void Shatter()
    {
        // Stops Unfreeze so its release sequence cannot also run. Destroy is deferred to the end
        // of the frame, so transform is still readable below.
        StopAllCoroutines();
        Destroy(gameObject);
        foreach (SpriteRenderer particle in Instantiate(breakParticles, transform.position, transform.rotation).GetComponentsInChildren<SpriteRenderer>())
        {
            particle.sprite = breakSprite;
        }
        reference.transform.position = transform.position;
        if (reference.GetComponent<EntityController>() != null)
        {
            reference.GetComponent<EntityController>().Die();
        }
        AudioManager.instance.PlaySound("Knock");
    }

    private void OnCollisionExit2D(Collision2D collision)
    {
        if (collision.gameObject.layer == LayerMask.NameToLayer("Ground"))
        {
            // Leaving ground lets it move only vertically and marks it unsupported, so Unfreeze
            // can turn gravity back on.
            rb.constraints = RigidbodyConstraints2D.FreezeRotation | RigidbodyConstraints2D.FreezePositionX;
            stable = false;
        }
    }

    private void OnTriggerStay2D(Collider2D collider)
    {
        if (collider.gameObject.tag == "MovingPlatform")
        {
            transform.parent = collider.gameObject.transform;
        }
    }

    private void OnTriggerExit2D(Collider2D collider)
    {
        if (collider.gameObject.tag == "MovingPlatform")
        {
            transform.parent = null;
        }
    }

    private float unfreezeTime = 12f;
    IEnumerator Unfreeze()
    {
        while (unfreezeTime > 0f)
        {
            // Ticks once per frame; time only counts down while GameManager allows entity
            // movement, so pauses lengthen the freeze.
            yield return new WaitForEndOfFrame();
            if (GameManager.allowEntityMovement)
            {
                unfreezeTime -= Time.deltaTime;
            }
            // After 4 seconds an unsupported block, or one moving upward, gets full gravity.
            if (unfreezeTime < 8f && !stable || rb.velocity.y > 0f)
            {
                stable = false;
                rb.gravityScale = 4.5f;
            }
        }

        Destroy(gameObject);
        foreach(SpriteRenderer particle in Instantiate(breakParticles, transform.position, transform.rotation).GetComponentsInChildren<SpriteRenderer>())
        {
            particle.sprite = breakSprite;
        }
        // Releases the entity at the block's position by clearing its frozen flag instead of
        // killing it.
        if (reference != null)
        {
            reference.transform.position = transform.position;
            if (reference.GetComponent<EntityController>() != null)
                reference.GetComponent<EntityController>().frozen = false;
        }
    }
}
