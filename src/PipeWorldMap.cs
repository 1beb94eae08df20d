/*
 * A LevelDiorama with no added behaviour, used as its own type.
 */
using UnityEngine;

public class PipeWorldMap : LevelDiorama {

}
