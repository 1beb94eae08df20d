/*
 * Tiles a repeating background around the camera. Start clones the first tile prefab nine times
 * and records the starting column. Update picks the scroll direction from an override or the
 * subarea's background. FixedUpdate moves the grid index with the camera, advances the scroll
 * phase and places every tile through SetTilePos, which also gives each row its theme sprite or
 * animation.
 */
using System.Collections.Generic;
using UnityEngine;

public class BackdropManager : MonoBehaviour
{
    /// <summary>
    /// Size of one tile in world units, used for both axes.
    /// </summary>
    public float xDifference = 30.7148f;
    public GameObject[] tile;

    List<GameObject> tiles = new List<GameObject>();

    Vector2 scroll;
    /// <summary>
    /// (-9, -9) means no override; any other value replaces the scroll every frame.
    /// </summary>
    public Vector2 overrideScroll = new Vector2(-9f, -9f);

    [HideInInspector]
    public SubareaZone connectedSubarea;

    /// <summary>
    /// Share of camera movement the backdrop follows; SMAS uses 0.5 on x, so the backdrop moves at
    /// half the camera's speed.
    /// </summary>
    Vector2 parralax = new Vector2(0, 0);

    /// <summary>
    /// Scroll offset built up in FixedUpdate and reset to 0 after one tile in either direction.
    /// </summary>
    Vector2 phase = Vector2.zero;

    public ThemeApplier[] appliers;

    /// <summary>
    /// Grid cell of the tile at offset (0, 0); ym starts at 0.
    /// </summary>
    int xm;
    int ym;

    Vector2 camPos;

    #region Startup
    // Start is called before the first frame update
    void Start()
    {
        // Example: camera x 61.4 divided by 30.7148 rounds to column 2.
        xm = (int)Mathf.Round(GameObject.FindWithTag("MainCamera").transform.position.x / xDifference);

        if (connectedSubarea == null) connectedSubarea = FindObjectOfType<SubareaZone>();

        for (int i = 0; i < 9; i++)
        {
            GameObject newTile = Instantiate(tile[0]);
            newTile.transform.SetParent(this.gameObject.transform, false);
            tiles.Add(newTile);
        }

        foreach (GameObject t in tile)
        {
            Destroy(t);
        }

        if (GameManager.gamestyle == "SMAS") parralax = new Vector2(0.5f, 0);
    }
    #endregion
    #region Update
    // Update is called once per frame
    void Update()
    {
        //Scroll Direction
        if(overrideScroll != new Vector2(-9f, -9f))
        {
            scroll = overrideScroll;
            return;
        }

        if (connectedSubarea != null)
        {
            if (connectedSubarea.background == "Sky" || connectedSubarea.background == "DesertSky")
            {
                scroll = new Vector2(-1f, 0f);
            }
            else scroll = new Vector2(0f, 0f);
        }
        else
        {
            scroll = new Vector2(0f, 0f);
        }
    }

    private void FixedUpdate()
    {
        camPos = new Vector2(GameObject.FindWithTag("MainCamera").transform.position.x, GameObject.FindWithTag("MainCamera").transform.position.y);
        while (camPos.x > (xm + 1) * xDifference + camPos.x * parralax.x) xm++;
        while (camPos.x < xm * xDifference + camPos.x * parralax.x) xm--;
        while (camPos.y > (ym + 1.5) * xDifference + camPos.y * parralax.y) ym++;
        while (camPos.y < (ym + 0.5) * xDifference + camPos.y * parralax.y) ym--;

        phase += new Vector2(scroll.x * Time.deltaTime, scroll.y * Time.deltaTime);

        // Resetting after a full tile does not show, since the tiles repeat every xDifference.
        if (phase.x < -xDifference) phase = new Vector2(0, phase.y);
        else if (phase.x > xDifference) phase = new Vector2(0, phase.y);

        if (phase.y < -xDifference) phase = new Vector2(phase.x, 0);
        else if (phase.y > xDifference) phase = new Vector2(phase.x, 0);

        // Tiles 0 to 3 form a 2x2 block. Tiles 4 to 8 add a column, a row and a corner on the side
        // the scroll comes from, which is the left or bottom when scroll is positive.
        SetTilePos(0, 0, 0);
        SetTilePos(1, 1, 0);
        SetTilePos(2, 0, 1);
        SetTilePos(3, 1, 1);
        SetTilePos(4, scroll.x > 0 ? -1 : 2, 0);
        SetTilePos(5, scroll.x > 0 ? -1 : 2, 1);
        SetTilePos(6, 0, scroll.y > 0 ? -1 : 2);
        SetTilePos(7, 1, scroll.y > 0 ? -1 : 2);
        SetTilePos(8, scroll.x > 0 ? -1 : 2, scroll.y > 0 ? -1 : 2);
    }

    void SetTilePos(int index, int dx, int dy)
    {
        if (tiles.Count > index)
        {
            tiles[index].transform.localPosition = new Vector3(xDifference * (xm + dx) + phase.x + camPos.x * parralax.x, xDifference * (ym + dy) + phase.y + camPos.y * parralax.y, 0);
            // A scene with no subarea zone shows the "Ground" backdrop, a zone's default theme.
            string background = connectedSubarea != null ? connectedSubarea.background : "Ground";
            // An animation takes priority over a sprite. Rows above 0 use the second applier when
            // it has one. The controller is assigned only when it differs, so playback does not
            // restart every physics step.
            if (appliers[0].GetThemeAnimation(background) != null)
            {
                if (ym + dy > 0 && appliers[1].GetThemeAnimation(background) != null)
                {
                    if (tiles[index].GetComponent<Animator>().runtimeAnimatorController != appliers[1].GetThemeAnimation(background))
                        tiles[index].GetComponent<Animator>().runtimeAnimatorController = appliers[1].GetThemeAnimation(background);
                }
                else
                {
                    if (tiles[index].GetComponent<Animator>().runtimeAnimatorController != appliers[0].GetThemeAnimation(background))
                        tiles[index].GetComponent<Animator>().runtimeAnimatorController = appliers[0].GetThemeAnimation(background);
                }
            }
            else
            {
                // The controller is cleared so it cannot replace the static sprite.
                tiles[index].GetComponent<Animator>().runtimeAnimatorController = null;

                if (ym + dy > 0 && appliers[1].GetThemeSprite(background) != null)
                {
                    tiles[index].GetComponent<SpriteRenderer>().sprite = appliers[1].GetThemeSprite(background);
                }
                else tiles[index].GetComponent<SpriteRenderer>().sprite = appliers[0].GetThemeSprite(background);
            }
        }
    }
    #endregion
}
