using System;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class EntityTests
{
    static PlayerBehavior player;

    static PlayerBehavior Level()
    {
        Game.Load(Scenes.LevelScene);
        return player = UnityEngine.Object.FindObjectOfType<PlayerBehavior>();
    }

    static GameObject Prefab(string name, string entityName, float vel = 1f, params float[] metadata)
    {
        GameObject go = Host.Prefab(Scenes.Obj(name, tag: "Entity"));
        Scenes.Entity(go, entityName, vel, metadata);
        Scenes.Add<ThemeApplier>(go);
        return go;
    }

    // An enemy at x, 0 beside the player, loaded and past its first frames.
    static EntityController Enemy(string entityName, float x, params float[] metadata) => Enemy(entityName, x, null, metadata);
    static EntityController Enemy(string entityName, float x, Action<EntityController> set, params float[] metadata)
    {
        EntityController e = null;
        Host.Build(() =>
        {
            GameObject go = Scenes.Obj(entityName + x, tag: "Entity");
            go.transform.position = new Vector3(x, 0, 0);
            e = Scenes.Entity(go, entityName, -1f, metadata);
            Scenes.Add<ThemeApplier>(go);
            set?.Invoke(e);
        });
        Host.Run(12);
        return e;
    }

    static void Stomp(EntityController e)
    {
        player.transform.position = e.transform.position + Vector3.up;
        Host.Step(() => Host.Touch(player.gameObject, e.gameObject));
    }

    static void Meet(EntityController e)
    {
        player.transform.position = e.transform.position + Vector3.left * 0.5f;
        Host.Step(() => Host.Touch(player.gameObject, e.gameObject));
    }

    static void Wait() => Host.RunSeconds(2.1f);

    [Fact]
    public void StompsFlattenGoombasAndSideHitsHurt()
    {
        Level();
        EntityController goomba = Enemy("Goomba", 3);
        Stomp(goomba);
        Assert.True(!goomba.alive && Game.Playing("Stomp"));
        Assert.Equal((12f, 1), (player.GetComponent<Rigidbody2D>().velocity.y, player.jumpCombo));
        Assert.True(goomba.GetComponent<Animator>().IsTriggerSet("Stomped"));
        Host.RunSeconds(0.6f);
        Assert.True(goomba == null);

        player.Powerup(2);
        Meet(Enemy("Goomba", 6));
        Assert.Equal(1, player.powerup);
    }

    [Fact]
    public void KoopasShellAndParatroopasDropTheirNextForm()
    {
        Level();
        GameObject shell = Prefab("Shell", "Shell", 8f, 0f);
        EntityController koopa = Enemy("Koopa", 3, k => k.references.Add(shell), -1f);
        Stomp(koopa);
        Assert.InRange(koopa.metadata[0], 9.9f, 10f);
        Host.RunSeconds(0.5f);
        Meet(koopa);
        Host.Step();
        EntityController kicked = GameObject.Find("Shell(Clone)").GetComponent<EntityController>();
        Assert.True(koopa == null && kicked.vel == 8f);
        Assert.InRange(kicked.metadata[0], 0.4f, 0.5f);

        GameObject walker = Prefab("Walker", "Koopa", 1f, -1f);
        EntityController para = Enemy("Paratroopa", 8, p => p.references.Add(walker));
        Stomp(para);
        Host.Step();
        Assert.True(para == null);
        Assert.Equal(-1f, GameObject.Find("Walker(Clone)").GetComponent<EntityController>().vel);
    }

    [Fact]
    public void GaloombasFlipBobOmbsLightAndExplodeAndBulletsFallAway()
    {
        Level();
        EntityController galoomba = Enemy("Galoomba", 3, 0f);
        Stomp(galoomba);
        Host.Step();
        Assert.Equal(0f, galoomba.vel);
        Host.RunSeconds(0.2f);
        Meet(galoomba);
        Assert.Equal(8f, galoomba.GetComponent<Rigidbody2D>().velocity.x);

        GameObject blast = Host.Prefab(Scenes.Obj("Blast"));
        EntityController bomb = Enemy("Bob-omb", 6, b => b.references.Add(blast), 0f);
        Stomp(bomb);
        Assert.True(bomb.metadata[0] == 1f && bomb.GetComponent<Animator>().GetBool("Lit"));
        Host.RunSeconds(4.2f);
        Assert.True(bomb == null && GameObject.Find("Blast(Clone)") != null);

        EntityController bullet = Enemy("Bullet", 9, b =>
        {
            Scenes.Obj("PlayerCollision", b.transform);
            Scenes.Obj("EntityCollision", b.transform);
        });
        Stomp(bullet);
        Assert.True(!bullet.alive && bullet.GetComponent<Rigidbody2D>().gravityScale == 6f && bullet.GetComponent<Collider2D>() == null);
    }

    [Fact]
    public void SpikyEnemiesHurtUnlessAYoshiRiderStompsThem()
    {
        Level();
        player.Powerup(2);
        EntityController spiny = Enemy("Spiny", 3);
        Stomp(spiny);
        Assert.Equal(1, player.powerup);
        Wait();
        player.Mount("Yoshi");
        Stomp(spiny);
        Assert.Equal(("Yoshi", 1), (player.mount, player.powerup));
        Assert.NotNull(GameObject.Find("HitCloud(Clone)"));
        Assert.NotNull(GameObject.Find("YoshiStomp(Clone)"));

        EntityController bones = Enemy("DryBones", 6, -1f);
        player.mount = null;
        Stomp(bones);
        Assert.True(bones.metadata[0] > 9.9f && Game.Playing("DryBones"));
        Host.RunSeconds(10.1f);
        Assert.True(bones.metadata[0] < 0f && bones.alive);
    }

    [Fact]
    public void StarPowerKnocksAndAGroundPoundBreaksShellsOutright()
    {
        Level();
        player.GainInvincibility();
        EntityController spiny = Enemy("Spiny", 3);
        Meet(spiny);
        Assert.True(!spiny.alive && Game.Playing("Knock"));
        Assert.Equal(15f, spiny.GetComponent<Rigidbody2D>().velocity.y);

        player.invincibility = 0f;
        EntityController koopa = Enemy("Koopa", 6, -1f);
        player.crouch = true;
        player.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;
        player.GetComponent<Rigidbody2D>().velocity = Vector2.down * 5;
        player.transform.position = koopa.transform.position + Vector3.up;
        Host.Contact(player.gameObject, koopa.gameObject, Host.Phase.Stay);
        Assert.False(koopa.alive);
    }

    [Fact]
    public void ItemsGivePowersStarPowerAndAMount()
    {
        Level();
        Meet(Enemy("Powerup", 3, 3f));
        Assert.Equal(3, player.powerup);
        Meet(Enemy("1up", 5));
        Assert.Equal(1, GameManager.powerupsHeld.Sum());
        EntityController star = Enemy("Starman", 7);
        Meet(star);
        Host.Run(2);
        Assert.True(player.invincibility > 9f && Game.Playing("Star"));
        EntityController yoshi = Enemy("Yoshi", 9);
        Meet(yoshi);
        Assert.Null(player.mount);
        player.GetComponent<Rigidbody2D>().velocity = Vector2.down * 3;
        player.GetComponent<Rigidbody2D>().constraints = RigidbodyConstraints2D.None;
        Host.Contact(player.gameObject, yoshi.gameObject, Host.Phase.Enter);
        Host.Step();
        Assert.True(player.mount == "Yoshi" && yoshi == null);
    }
}
