using UnityEngine;

/// <summary>
/// The boss the shards belong to. It throws one of its shard prefabs (references) at the player
/// now and then; shards sent back hit it, and after its hits it dies.
/// </summary>
public class ThwompKingController : EntityController
{
    // A shard every 2 s, thrown up at 8; five parried shards defeat it.
    const float THROW_TIME = 2f;
    const float THROW_SPEED = 8f;
    const int HITS = 5;

    int hits;

    protected override void Update()
    {
        base.Update();
        if (alive && loaded && GameManager.allowEntityMovement && timer > THROW_TIME)
        {
            timer = 0f;
            GameObject shard = Instantiate(references[Random.Range(0, references.Count)], transform.position + Vector3.up, Quaternion.identity);
            ThwompShard s = shard.GetComponent<ThwompShard>();
            s.boss = this;
            s.vel = Mathf.Abs(s.vel) * Mathf.Sign(GetClosestPlayer().x);
            shard.GetComponent<Rigidbody2D>().velocity = new Vector2(s.vel, THROW_SPEED);
        }
    }

    public void Parried()
    {
        if (!alive)
            return;
        hits++;
        AudioManager.instance.PlaySound("Knock");
        if (hits >= HITS)
            Die();
    }
}
