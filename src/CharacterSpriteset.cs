/// <summary>
/// Inspector data behind GamestyleManager.sprites; nothing reads its members yet.
/// </summary>
[System.Serializable]
public class CharacterSpriteset
{
}
