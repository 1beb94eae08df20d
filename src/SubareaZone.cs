using Cinemachine;

using UnityEngine;
using UnityEngine.Tilemaps;

// ===== CONTENTS =====
// PUBLIC CLASSES
// SubareaZone: represents a particular subarea of the game.

// PUBLIC CLASSES
// --------------------------------------------------------
// SubareaZone: represents a particular subarea of the game.
// --------------------------------------------------------
public class SubareaZone : MonoBehaviour
{
    // Components
    public string theme = "Ground";
    /// <summary>
    /// Empty means no lock. The lock is applied only by global zones.
    /// </summary>
    public string lockGamestyle = "";
    public string background;
    public string file;
    BackdropManager bg;

    /// <summary>
    /// Global zones start their music from Start and replay it each frame. Non-global zones act
    /// only through player triggers.
    /// </summary>
    public bool global;

    /// <summary>
    /// Only non-global zones look up cam in Start, so Activate on a global zone never changes
    /// camera bounds.
    /// </summary>
    public PolygonCollider2D cameraBounds;
    public bool disableCameraCollision;
    CinemachineConfiner cam;

    void Awake()
    {
        // Set the background and music to the theme if there's no seperate ones provided.
        if (background == null || background == "")
            background = theme;

        // Awake runs before Start, so both fall back to theme before RestartBGM or the backdrop
        // manager reads them.
        if (file == null || file == "")
            file = theme;

        // If there is a gamestyle locked, set it.
        if (lockGamestyle != "" && global)            
            Settings.gamestyle = lockGamestyle;

        // Runs in every zone, so GameManager mirrors Settings even when no lock is set.
        GameManager.gamestyle = Settings.gamestyle;
    }

    // --------- INITIALIZATION ----------
    void Start()
    {
        // Grab the backdrops
        bg = FindObjectOfType<BackdropManager>();

        if (global)
        {
            Invoke("RestartBGM", 0);

            // Activate the backdrop manager.
            if (bg != null)
                bg.connectedSubarea = this;
        }
        else
            cam = FindObjectOfType<CinemachineConfiner>();
    }

    // ============= BGM SWITCHING =============
    void Update()
    {
        // Runs every frame while movement is allowed, so PlaySound must tolerate repeated calls
        // for a track that is already playing.
        if (global && GameManager.allowEntityMovement)
            RestartBGM();
    }

    /// <summary>
    /// Called by name through Invoke, so renaming this method breaks those calls without a compile
    /// error.
    /// </summary>
    void RestartBGM()
    {
        // Restart BGM.
        if (AudioManager.bgmDefault)
            FindObjectOfType<AudioManager>().PlaySound(file);
    }

    // ============= TRIGGERS =============

    // --------- TRIGGER: Non-Global ---------
    void OnTriggerStay2D(Collider2D other)
    {
        // PHYSICAL TRIGGERS FOR CAMERA/SOUNDTRACK

        // Only do this if the player has entered and it is a physical trigger.
        if (other.gameObject.tag == "Player" && !global && GameManager.allowEntityMovement)
            Activate();
        else if (other.gameObject.GetComponent<Warp>() != null)
            other.gameObject.GetComponent<Warp>().subarea = this;
    }

    // --------- LOGIC ---------
    public void Activate()
    {
        Invoke("RestartBGM", 0);

        // Activate the camera stuff.
        if (cameraBounds != null && cam != null)
        {
            // Set the camera bounds.
            cam.m_BoundingShape2D = cameraBounds;

            // Either activate or deactivate the overarching bounding environment.
            GameObject mainBounds = GameObject.FindGameObjectWithTag("CamBounds");

            // Any zone with disableCameraCollision unset turns the shared CamBounds collider back
            // on.
            if (mainBounds != null)
                mainBounds.GetComponent<Collider2D>().enabled = !disableCameraCollision;
        }

        // Target the backdrop manager to load this subarea's style.
        if (bg != null)
            bg.connectedSubarea = this;
    }

    // --------- TRIGGER: Non-Global ---------
    void OnTriggerExit2D(Collider2D other)
    {
        // Only do this if the player has entered and it is a physical trigger.
        if (other.gameObject.tag == "Player" && !global && GameManager.allowEntityMovement)
            Deactivate();
    }

    // --------- TRIGGER: Non-Global ---------
    public void Deactivate()
    {
    }
}
