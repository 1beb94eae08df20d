using UnityEngine;

/// <summary>
/// A challenge's reward: hands its powerup to the player it was spawned for.
/// </summary>
public class PowerupReward : MonoBehaviour
{
    public int powerup;

    public void Setup(GameObject player)
    {
        player.GetComponent<PlayerBehavior>().Powerup(powerup);
        Destroy(gameObject);
    }
}
