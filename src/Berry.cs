/*
 * Holds references to a particle, an egg and powerup numbers, with no logic.
 */
using UnityEngine;

public class Berry : MonoBehaviour
{
    public GameObject particle;

    public GameObject egg;
    public int[] powerups;
}
