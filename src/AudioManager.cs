/*
 * Keeps one persistent manager that gives every Sound in every SoundSet its own AudioSource and
 * plays sounds by style and name. Awake builds the sources on the first instance and destroys
 * later copies. Each frame, Update follows the pause menu, applies fade, volume and global pitch,
 * starts the hurry-up jingle once the timer reaches 100, and lets PassControl choose an override
 * track. Starting a music track stops all other music and records its name, so asking for it again
 * does nothing. Sounds missing from a style are looked up again in the SMB set.
 */
using UnityEngine;
using System.Collections;

public class AudioManager : MonoBehaviour
{
    public SoundSet[] files;

    public static AudioManager instance;

    /// <summary>
    /// Name of the music track last started; PlaySound and StopSound return early when asked for
    /// it.
    /// </summary>
    string currentSound;

    /// <summary>
    /// Music volume multiplier, clamped to 0..1 by Update; fadeDir is its change per second and
    /// drops to 0 at either end.
    /// </summary>
    float fadeFactor = 1f;
    float fadeDir;
    /// <summary>
    /// Cleared while the hurry-up jingle plays, so PassControl neither starts override tracks nor
    /// sets bgmDefault back to true.
    /// </summary>
    [HideInInspector]
    public bool allowExternalBGMControl = true;

    public static bool bgmDefault = true;
    public static bool music = true;
    public static bool sfx = true;
    public static bool playedHurryUp = false;
    /// <summary>
    /// Pitch multiplier for music marked isAffectedByGlobalPitch; 1 normally and 1.1 after
    /// hurry-up.
    /// </summary>
    public static float globalPitch = 1f;

    void Awake()
    {
        bgmDefault = true;
        DontDestroyOnLoad (this.gameObject);
        // A later copy destroys itself, so each sound gets exactly one AudioSource.
        if (instance == null)
        {
            instance = this;
            foreach (SoundSet soundSet in files)
            {
                foreach (Sound s in soundSet.sounds)
                {
                    // Each sound has its own source on this object, so several can play at once.
                    s.source = gameObject.AddComponent<AudioSource>();
                    s.source.clip = s.file;
                    s.source.volume = s.volume;
                    s.source.pitch = s.pitch;
                    s.source.loop = s.loop;
                }
            }
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Update()
    {
        // Unpausing resumes every source, while pausing holds only playing music, so sound effects
        // run to their end.
        PauseSounds(PauseMenu.paused);
        // Example: with fadeDir -0.5 and fadeFactor 1, the music reaches silence after two
        // seconds, then the fade stops.
        fadeFactor += Time.deltaTime * fadeDir;
        if (fadeFactor < 0)
        {
            fadeFactor = 0;
            fadeDir = 0;
        }
        if (fadeFactor > 1)
        {
            fadeFactor = 1;
            fadeDir = 0;
        }

        foreach (SoundSet soundSet in files)
        {
            foreach (Sound s in soundSet.sounds)
            {
                if (!s.isSFX)
                {
                    // Example: volume 0.8, music setting 0.5 and fade 0.5 give 0.2.
                    s.source.volume = s.volume * Settings.musicVolume * fadeFactor;
                    if (s.name == "clear") Debug.Log(s.source.volume);
                    if (s.isAffectedByGlobalPitch) s.source.pitch = s.pitch * globalPitch;
                    else s.source.pitch = s.pitch;
                }
                else
                {
                    // Sound effects ignore the fade and the global pitch.
                    s.source.volume = s.volume * Settings.sfxVolume;
                }
            }
        }
        #region Pitch Control
        if (!playedHurryUp)
        {
            // After playedHurryUp is set this branch is skipped, so globalPitch keeps the 1.1 set
            // by PlayHurryUp; nothing here clears the flag.
            if (GameManager.timer <= 100)
            {
                playedHurryUp = true;
                StartCoroutine(PlayHurryUp());
            }
            else globalPitch = 1;
        }
        #endregion

        #region Music Control
        PassControl();
        #endregion
    }

    void PassControl()
    {
        bool invincible = false;
        foreach (PlayerBehavior player in GameManager.instance.players)
        {
            // Invincibility of 1 or less does not count here.
            if (player.invincibility > 1f)
            {
                invincible = true;
                break;
            }
        }

        // Priority: P-switch music unless a player is invincible, then the collection timer track,
        // then the star track, otherwise the default music.
        if (!invincible && GameManager.pSwitchActive)
        {
            bgmDefault = false;
            if (allowExternalBGMControl) PlaySound("PSwitch");
        }
        else if (CollectionTimerManager.currentTrack != null)
        {
            bgmDefault = false;
            if (allowExternalBGMControl) PlaySound(CollectionTimerManager.currentTrack);
        }
        else if (invincible)
        {
            bgmDefault = false;
            if (allowExternalBGMControl) PlaySound("Star");
        }
        else
        {
            if (allowExternalBGMControl) bgmDefault = true;
        }
    }

    public void PauseSounds(bool p)
    {
        foreach (SoundSet soundSet in files)
        {
            foreach (Sound s in soundSet.sounds)
            {
                if (!p)
                {
                    s.source.UnPause();
                    continue;
                }
                if (s.source.isPlaying && !s.isSFX)
                {
                    s.source.Pause();
                }
            }
        }
    }
    public void PlaySound(string name)
    {
        // "None", a null or an empty name stops the music instead of looking up a sound.
        if (name == "None" || string.IsNullOrEmpty(name))
        {
            MuteOtherSounds();
            // Nothing plays now, so any track asked for next starts.
            currentSound = null;
            return;
        }

        PlaySound(GameManager.gamestyle, name);
    }
    public void PlaySound(string name, float pitch)
    {
        PlaySound(GameManager.gamestyle, name, pitch);
    }

    public void PlaySound(string style, string name)
    {
        // Update asks for the same override track every frame, and this early return keeps it from
        // restarting.
        if (currentSound == name) return;

        SoundSet soundset = System.Array.Find(files, (SoundSet soundset) => soundset.game == style);
        if (soundset == null)
        {
            Debug.LogWarning("Sound Set for the  style not found!");
            return;
        }

        Sound s = System.Array.Find(soundset.sounds, sound => sound.name == name);
        if (s == null)
        {
            // Falls back to the SMB set when the style lacks this name.
            if (checkOtherSounds(style, name) == null)
            {
                Debug.LogWarning("Sound " + name + " not found!");
                return;
            }
            else s = checkOtherSounds(style, name);
        }
        // Music stops every other music source first; sound effects leave the music playing.
        if (!s.isSFX) MuteOtherSounds();
        // A preventOverlap sound that is already playing is left alone; any other sound restarts.
        if (!s.preventOverlap || !s.source.isPlaying) s.source.Play();
        if (!s.isSFX) currentSound = name;
    }

    public void PlaySound(string style, string name, float pitch)
    {
        if (currentSound == name) return;

        SoundSet soundset = System.Array.Find(files, (SoundSet soundset) => soundset.game == style);
        if (soundset == null) { Debug.LogWarning("Sound Set for the  style not found!"); return; }

        Sound s = System.Array.Find(soundset.sounds, sound => sound.name == name);
        if (s == null) { Debug.LogWarning("Sound " + name + " not found!"); return; }

        if (!s.isSFX) MuteOtherSounds();

        // While one Note plays, the next request moves on to Note2, then Note3, up to Note5, so
        // quick repeats overlap on separate sources.
        if (name == "Note" && s.source.isPlaying) { PlaySound(style, "Note2", pitch); return; }
        if (name == "Note2" && s.source.isPlaying) { PlaySound(style, "Note3", pitch); return; }
        if (name == "Note3" && s.source.isPlaying) { PlaySound(style, "Note4", pitch); return; }
        if (name == "Note4" && s.source.isPlaying) { PlaySound(style, "Note5", pitch); return; }

        // Update rewrites music pitch every frame, so this pitch lasts only on sound-effect
        // sources.
        s.source.pitch = pitch;
        if (!s.preventOverlap || !s.source.isPlaying) s.source.Play();
        if (!s.isSFX) currentSound = name;
    }

    public void StopSound(string name)
    {
        StopSound(GameManager.gamestyle, name);
    }
    public void StopSound(string style, string name)
    {
        // The current music track is not stopped by this call.
        if (currentSound == name) return;

        SoundSet soundset = System.Array.Find(files, (SoundSet soundset) => soundset.game == style);
        if (soundset == null)
        {
            Debug.LogWarning("Sound Set for the  style not found!");
            return;
        }

        Sound s = System.Array.Find(soundset.sounds, sound => sound.name == name);
        if (s == null)
        {
            s = checkOtherSounds(style, name);
            if (s == null)
            {
                Debug.LogWarning("Sound " + name + " not found!");
                return;
            }
        }

        if (s != null && s.source != null && s.source.isPlaying) s.source.Stop();
    }

    /// <summary>
    /// SMAS and SMB3 map to SMB. Any other style missing the set or the sound retries once with
    /// SMB, and a miss in SMB returns null, so the search goes at most two levels deep. Example: a
    /// missing "Coin" in set "SMW" becomes checkOtherSounds("SMB", "Coin").
    /// </summary>
    public Sound checkOtherSounds(string style, string name)
    {
        bool exitCon = false;
        if (style == "SMAS" || style == "SMB3") style = "SMB";
        if (style == "SMB") exitCon = true;
        SoundSet soundset = System.Array.Find(files, (SoundSet soundset) => soundset.game == style);
        if (soundset == null)
        {
            if (exitCon) return null;
            return checkOtherSounds("SMB", name);
        }

        Sound s = System.Array.Find(soundset.sounds, sound => sound.name == name);
        if (s == null)
        {
            if (exitCon) return null;
            return checkOtherSounds("SMB", name);
        }

        return s;
    }

    /// <summary>
    /// dir is the change in fadeFactor per second: positive fades in, negative fades out.
    /// </summary>
    public void Fade(float dir)
    {
        fadeDir = dir;
    }

    void MuteOtherSounds()
    {
        foreach (SoundSet soundSet in files)
        {
            foreach (Sound s in soundSet.sounds)
            {
                if (s.source != null && !s.isSFX) s.source.Stop();
            }
        }
    }

    /// <summary>
    /// Blocks PassControl's overrides, waits briefly, then plays the hurry-up jingle at pitch 1.1
    /// and hands control back after 2.5 seconds.
    /// </summary>
    IEnumerator PlayHurryUp()
    {
        allowExternalBGMControl = false;
        bgmDefault = false;

        yield return new WaitForSeconds(0.01f);

        globalPitch = 1.1f;
        PlaySound("Hurry Up");
        yield return new WaitForSeconds(2.5f);
        allowExternalBGMControl = true;
    }
}
