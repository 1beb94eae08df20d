/*
 * Serializable settings for one gamestyle, set in the Inspector: checkpoint and flag sprites with
 * animators, allowed jump moves, and per-character spritesets.
 */
using UnityEngine;

[System.Serializable]
public class GamestyleManager
{
    [Tooltip("The name of this gamestyle.")]
    public string name;

    //Configure Properties
    public Sprite checkpoint;
    public RuntimeAnimatorController checkpointAnimation;
    public Sprite flag;
    public RuntimeAnimatorController flagAnimation;
    public bool wallJumps;
    public bool spinJumps;
    public bool twirls;
    public int doubleJumps;
    public int chargeJumpTime = -1;

    public CharacterSpriteset[] sprites;
}
