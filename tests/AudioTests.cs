using System.Linq;
using Cinemachine;
using StandIn;
using UnityEngine;
using Xunit;

public class AudioTests
{
    /// <summary>
    /// Effects get a half-second clip and do not loop, while music gets a sixty-second looping
    /// clip, so a track outlives every wait in these tests. All sounds start at volume and pitch 1
    /// and follow the global pitch.
    /// </summary>
    static Sound S(string name, bool sfx, bool preventOverlap = false) =>
        new Sound { name = name, file = new AudioClip { length = sfx ? 0.5f : 60f }, isSFX = sfx, loop = !sfx, preventOverlap = preventOverlap, volume = 1f, pitch = 1f, isAffectedByGlobalPitch = true };

    // An audio manager with an SMB set and an SMAS set that lacks most sounds.
    static AudioManager Styles()
    {
        Game.Reset();
        Host.Build(() =>
        {
            Scenes.Add<GameManager>(Scenes.Obj("GameManager"));
            // Only Ground exists in both sets, so every other name must resolve to the SMB copy
            // when the SMAS style is active.
            Scenes.Add<AudioManager>(Scenes.Obj("Audio"), a => a.files = new[]
            {
                new SoundSet { game = "SMB", sounds = new[] { S("Ground", false), S("Star", false), S("Coin", true, true), S("Note", true), S("Note2", true), S("Note3", true) } },
                new SoundSet { game = "SMAS", sounds = new[] { S("Ground", false) } },
            });
        });
        return AudioManager.instance;
    }

    /// <summary>
    /// First throws if the style or name is absent, so a typo in a test fails loudly instead of
    /// reading a wrong source.
    /// </summary>
    static Sound Sound(string style, string name) => AudioManager.instance.files.First(f => f.game == style).sounds.First(s => s.name == name);

    [Fact]
    public void SoundsPlayByStyleWithTheSmbSetBehind()
    {
        AudioManager audio = Styles();
        // Ground is found in the SMAS set, so that copy plays and SMB's stays silent. Coin exists
        // only under SMB, so it plays from there.
        GameManager.gamestyle = "SMAS";
        audio.PlaySound("Ground");
        audio.PlaySound("Coin");
        Assert.True(Sound("SMAS", "Ground").source.isPlaying && !Sound("SMB", "Ground").source.isPlaying);
        Assert.True(Sound("SMB", "Coin").source.isPlaying);

        // After 0.25 s the half-second Coin is still sounding. The test expects the repeat calls
        // not to restart either sound, since both clocks stay above 0.2 s.
        Host.RunSeconds(0.25f);
        audio.PlaySound("Coin");
        audio.PlaySound("Ground");
        Assert.True(Sound("SMB", "Coin").source.time > 0.2f && Sound("SMAS", "Ground").source.time > 0.2f);
        // The asserts expect StopSound to end the effect while the SMAS music keeps playing.
        audio.StopSound("Ground");
        audio.StopSound("Coin");
        Assert.True(Sound("SMAS", "Ground").source.isPlaying && !Sound("SMB", "Coin").source.isPlaying);

        // Starting another music track silences the current one. An unknown name such as None then
        // stops Star without starting anything, and Star can be started again afterwards.
        audio.PlaySound("Star");
        Assert.True(!Sound("SMAS", "Ground").source.isPlaying && Sound("SMB", "Star").source.isPlaying);
        audio.PlaySound("None");
        Assert.False(Sound("SMB", "Star").source.isPlaying);
        audio.PlaySound("Star");
        Assert.True(Sound("SMB", "Star").source.isPlaying);

        // The second note arrives while Note is still sounding, so the test expects it on Note2,
        // with Note's pitch still 2 and Note3 unused.
        audio.PlaySound("SMB", "Note", Music.stringToPitchShift("C5"));
        audio.PlaySound("SMB", "Note", Music.stringToPitchShift("D5"));
        Assert.Equal((2f, true), (Sound("SMB", "Note").source.pitch, Sound("SMB", "Note2").source.isPlaying));
        Assert.False(Sound("SMB", "Note3").source.isPlaying);

        // Neither an unknown sound nor a style with no set may log an error.
        audio.PlaySound("Kazoo");
        audio.PlaySound("NES", "Coin");
        Assert.Empty(Host.Errors);
    }

    [Fact]
    public void TheFirstAudioManagerStaysAcrossScenes()
    {
        // The title scene's manager must be the only one after the level loads and two frames run,
        // and it must already be playing the level's Ground music.
        Game.Load(Scenes.TitleScene);
        AudioManager first = AudioManager.instance;
        UnityEngine.SceneManagement.SceneManager.LoadScene(Scenes.LevelScene);
        Host.Run(2);
        Assert.Same(first, Object.FindObjectsOfType<AudioManager>().Single());
        Assert.True(Game.Playing("Ground"));
    }

    [Fact]
    public void VolumesFadesAndPauseFollowTheSettings()
    {
        AudioManager audio = Styles();
        audio.PlaySound("Ground");
        audio.PlaySound("Coin");
        Settings.musicVolume = 0.5f;
        Settings.sfxVolume = 0.25f;
        Host.Step();
        Assert.Equal((0.5f, 0.25f), (Sound("SMB", "Ground").source.volume, Sound("SMB", "Coin").source.volume));
        audio.Fade(-0.5f);
        Host.RunSeconds(1f);
        Assert.Equal(0.25f, Sound("SMB", "Ground").source.volume, 2);
        Host.RunSeconds(1.1f);
        Assert.Equal(0f, Sound("SMB", "Ground").source.volume);

        audio.PlaySound("Coin");
        audio.PauseSounds(true);
        Assert.True(!Sound("SMB", "Ground").source.isPlaying && Sound("SMB", "Coin").source.isPlaying);
        audio.PauseSounds(false);
        Assert.True(Sound("SMB", "Ground").source.isPlaying);
    }

    [Fact]
    public void TheMusicFollowsHurryStarPSwitchAndChallenges()
    {
        Game.Load(Scenes.LevelScene);
        AudioManager audio = AudioManager.instance;
        PlayerBehavior player = Object.FindObjectOfType<PlayerBehavior>();
        // The timer starts half a second above 100. The asserts expect the Hurry Up jingle after
        // one second, then a global pitch of 1.1 with Ground back three seconds later.
        GameManager.timer = 100.5f;
        Host.RunSeconds(1f);
        Assert.True(Game.Playing("Hurry Up"));
        Host.RunSeconds(3f);
        Assert.Equal(1.1f, AudioManager.globalPitch);
        Assert.True(Game.Playing("Ground"));

        // With star and p-switch both active, Star wins. A challenge track set in
        // CollectionTimerManager outranks Star. Once invincibility reaches zero, the p-switch
        // music takes over. Clearing both returns to Ground within two frames.
        player.GainInvincibility();
        GameManager.instance.PSwitch();
        Host.Step();
        Assert.True(Game.Playing("Star"));
        CollectionTimerManager.currentTrack = "TakingNotes";
        Host.Step();
        Assert.True(Game.Playing("TakingNotes"));
        player.invincibility = 0f;
        Host.Step();
        Assert.True(Game.Playing("PSwitch"));
        CollectionTimerManager.currentTrack = null;
        GameManager.pSwitchActive = false;
        Host.Run(2);
        Assert.True(Game.Playing("Ground"));
    }

    [Fact]
    public void ZonesSetTheMusicStyleCameraAndBackdrop()
    {
        Game.Reset();
        GameObject player = null, bounds = null, inner = null, warp = null;
        Host.Build(() =>
        {
            Scenes.Add<GameManager>(Scenes.Obj("GameManager"));
            Scenes.Add<AudioManager>(Scenes.Obj("Audio"), a => a.files = new[] { new SoundSet { game = "SMB3", sounds = new[] { S("Ground", false), S("Cave", false) } } });
            // A global zone locks the style to SMB3, and after two frames both Settings and
            // GameManager report that style.
            Scenes.Add<SubareaZone>(Scenes.Obj("Global"), z => { z.global = true; z.lockGamestyle = "SMB3"; });
            inner = Scenes.Obj("Inner");
            Scenes.Add<BoxCollider2D>(inner, c => c.isTrigger = true);
            bounds = Scenes.Obj("Bounds");
            Scenes.Add<SubareaZone>(inner, z => { z.theme = "Underground"; z.file = "Cave"; z.cameraBounds = Scenes.Add<PolygonCollider2D>(bounds); });
            Scenes.Add<CinemachineConfiner>(Scenes.Obj("Confiner"));
            Scenes.Add<BackdropManager>(Scenes.Obj("Backdrop"), b => b.tile = new[] { Host.Prefab(Scenes.Obj("Tile")) });
            player = Scenes.Obj("Player", tag: "Player");
            Scenes.Add<BoxCollider2D>(player);
            warp = Scenes.Obj("Pipe");
            Scenes.Add<BoxCollider2D>(warp);
            Scenes.Add<Warp>(warp, w => w.type = Warp.WarpType.PipeDown);
        });
        Host.Run(2);
        Assert.Equal(("SMB3", "SMB3"), (Settings.gamestyle, GameManager.gamestyle));
        Assert.True(Sound("SMB3", "Ground").source.isPlaying);

        // Both Stay contacts land in the same step, so one frame must switch to Cave, point the
        // confiner at the zone's polygon and link the zone to the backdrop and the warp.
        Host.Step(() => { Host.Contact(inner, player, Host.Phase.Stay); Host.Contact(inner, warp, Host.Phase.Stay); });
        Assert.True(Sound("SMB3", "Cave").source.isPlaying);
        Assert.Same(bounds.GetComponent<PolygonCollider2D>(), Object.FindObjectOfType<CinemachineConfiner>().m_BoundingShape2D);
        Assert.Same(inner.GetComponent<SubareaZone>(), Object.FindObjectOfType<BackdropManager>().connectedSubarea);
        Assert.Same(inner.GetComponent<SubareaZone>(), warp.GetComponent<Warp>().subarea);
    }
}
