/*
 * Looks up sprites for text characters by font, and tints and materials by color name. GetSprite
 * tries the named font first, then falls back to any font that has the character. Unknown color
 * names give white or a null material.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class FontCharacter{
    public string character;
    public Sprite sprite;
}

[System.Serializable]
public class FontColor{
    public string colorName;
    public Color baseColor = new Color(1, 1, 1, 1);
    public Material material;
}

public class FontManager : MonoBehaviour
{
    public Sprite GetSprite(string font, string c){
        // A space has no sprite, so it is rendered as a gap.
        if (c == " "){
            return null;
        }
        foreach (var f in fonts){
            if (f.fontName == font){
                foreach (var g in f.characters){
                    if (g.character == c){
                        return g.sprite;
                    }
                }
                break;
            }
        }
        // This runs when the named font is absent or lacks the character; the first match in list
        // order wins, so fonts listed earlier take priority.
        foreach (var f in fonts){
            foreach (var g in f.characters){
                if (g.character == c){
                    return g.sprite;
                }
            }
        }
        return null;
    }

    public Color GetColor(string fontColor){
        foreach (var f in colors){
            if (f.colorName == fontColor){
                return f.baseColor;
            }
        }
        return new Color(1, 1, 1, 1);
    }

    public Material GetMaterial(string fontColor){
        foreach (var f in colors){
            if (f.colorName == fontColor){
                return f.material;
            }
        }
        return null;
    }

    public List<SpriteFont> fonts = new List<SpriteFont>();
    public List<FontColor> colors = new List<FontColor>();
}
