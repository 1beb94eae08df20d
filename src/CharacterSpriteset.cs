/// <summary>
/// Inspector data behind GamestyleManager.sprites; nothing reads its members.
/// </summary>
[System.Serializable]
public class CharacterSpriteset
{
}
