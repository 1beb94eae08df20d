/*
 * Tests drive one PlayerBehavior from Game.Level() through damage and powerup calls, then read
 * back its mount, its powerup and the static GameManager state that a death changes.
 */
using StandIn;
using UnityEngine;
using Xunit;

public class PlayerTests
{
    static PlayerBehavior Player() => Game.Level();

    [Fact]
    public void TakeDamageSpendsStarPowerMountAndPowerInTurnThenKills()
    {
        PlayerBehavior player = Player();
        player.Powerup((int)Utils.Powerup.Fire);
        player.Mount("Yoshi");
        player.GainInvincibility();
        // While the player is invincible, the hit leaves both the mount and the Fire powerup in
        // place; that powerup reads back as 2.
        player.TakeDamage();
        Assert.Equal(("Yoshi", 2), (player.mount, player.powerup));

        player.invincibility = 0f;
        player.TakeDamage();
        Assert.Null(player.mount);
        // The hit right after the mount is lost still leaves powerup at 2, so each later hit waits
        // 2.1 seconds first.
        player.TakeDamage();
        Assert.Equal(2, player.powerup);

        Host.RunSeconds(2.1f);
        player.TakeDamage();
        Assert.Equal(1, player.powerup);
        Host.RunSeconds(2.1f);
        player.TakeDamage();
        Assert.Equal(0, player.powerup);
        // Coins are set before the killing hit so that the 5-second run can show three things:
        // coins zeroed, movement allowed again and a different player instance.
        GameManager.coins = 30;
        Host.RunSeconds(2.1f);
        player.TakeDamage();
        Assert.False(GameManager.allowEntityMovement);
        Host.RunSeconds(5f);
        Assert.Equal(0, GameManager.coins);
        Assert.True(GameManager.allowEntityMovement);
        Assert.NotSame(player, Object.FindObjectOfType<PlayerBehavior>());
    }

    [Fact]
    public void ASuperMushroomKeepsABiggerPower()
    {
        PlayerBehavior player = Player();
        player.Powerup((int)Utils.Powerup.Ice);
        player.Powerup((int)Utils.Powerup.Super);
        Assert.Equal((int)Utils.Powerup.Ice, player.powerup);
        player.Powerup((int)Utils.Powerup.Mini);
        player.Powerup((int)Utils.Powerup.Super);
        Assert.Equal((int)Utils.Powerup.Super, player.powerup);
    }
}
