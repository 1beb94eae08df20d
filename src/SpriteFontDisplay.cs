/*
 * Renders a tagged string as one child object per character, with glyph sprites, colors and
 * materials from the FontManager. GetLiteral strips {tags} and line breaks out of the text into
 * the shared effects and effectIndeces lists. ReloadText then walks the literal characters,
 * applies each effect at its position, reuses existing character objects, and creates or destroys
 * objects as the length changes. Update rebuilds whenever text differs from the last rebuilt
 * string, but never on the first frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteFontDisplay : MonoBehaviour
{
    public GameObject baseSprite;
    public float spacing = 1;
    [TextArea(10, 5)]
    public string text;
    private List<GameObject> characters = new List<GameObject>();
    private List<string> effects = new List<string>();
    private List<int> effectIndeces = new List<int>();

    /// <summary>
    /// Holds the last text rebuilt; because it starts empty, the first rebuild creates every
    /// character.
    /// </summary>
    private string reloadTextCheck;
    private string reloadTextCheckLiteral, textLiteral;
    private bool loaded;

    void Start()
    {
        reloadTextCheck = "";
        baseSprite.SetActive(false);
    }
    
    void Update()
    {
        // loaded is set only after this check, so the first Update never rebuilds.
        if (text != reloadTextCheck && loaded)
        {
            ReloadText();
        }
        loaded = true;
    }

    private void ReloadText()
    {
        // Defaults before any tag: the style's Default font, the Default color and left alignment.
        string font = GameManager.gamestyle + "/Default";
        string color = "Default";
        string align = "left";
        Vector2 nPos = Vector2.zero;
        // Order matters: both calls share effects and effectIndeces and each clears them, so the
        // effects used below come from the new text.
        reloadTextCheckLiteral = GetLiteral(reloadTextCheck);
        textLiteral = GetLiteral(text);
        // Runs to the longer of the old and new lengths: indices present in both reuse their
        // object, extra new indices are created, and extra old ones are destroyed.
        for (int i = 0; i < reloadTextCheckLiteral.Length || i < textLiteral.Length; i++)
        {
            for (int j = 0; j < effectIndeces.Count; j++)
            {
                // An effect recorded at literal index i applies from character i onward.
                if (effectIndeces[j] == i)
                {
                    string effect = effects[j];
                    if (effect.Substring(0, 4) == "font")
                    {
                        if (effect.Substring(5, 1) == "*")
                        {
                            font = GameManager.gamestyle + effect.Substring(6);
                        } else
                        {
                            font = effect.Substring(5);
                        }
                    } else if (effect.Substring(0, 5) == "color")
                    {
                        if (effect.Substring(6, 1) == "*")
                        {
                            if (GameManager.gamestyle == "SMB3")
                            {
                                color = "SMB" + effect.Substring(7);
                            }
                            else
                            {
                                color = GameManager.gamestyle + effect.Substring(7);
                            }
                        } else
                        {
                            color = effect.Substring(6).ToLower();
                        }
                    } else if (effect.Substring(0, 5) == "align")
                    {
                        align = effect.Substring(6);
                    } else if (effect.Substring(0, 7) == "newline")
                    {
                        // A line break returns to column 0 one row down before the character at
                        // this index is placed.
                        nPos = new Vector2(0, nPos.y - 1);
                    }
                }
            }
            if (i >= textLiteral.Length) Destroy(characters[i]);
            else
            {
                if (i >= reloadTextCheckLiteral.Length)
                {
                    GameObject character = Instantiate(baseSprite, transform.position, transform.rotation);
                    characters.Add(character);
                    character.SetActive(true);
                    if (character.GetComponent<RectTransform>() != null)
                    {
                        character.GetComponent<RectTransform>().SetParent(gameObject.GetComponent<RectTransform>());
                    }
                    else
                    {
                        character.transform.SetParent(gameObject.transform);
                    }
                }
                UnityEngine.UI.Image image = characters[i].GetComponent<UnityEngine.UI.Image>();
                if (image != null)
                {
                    image.sprite = FindObjectOfType<FontManager>().GetSprite(font, textLiteral.Substring(i, 1));
                    image.color = FindObjectOfType<FontManager>().GetColor(color);
                    image.material = FindObjectOfType<FontManager>().GetMaterial(color);
                    // Characters whose font has no sprite are hidden but still take up a column.
                    characters[i].SetActive(image.sprite != null);
                    if (align == "center")
                    {
                        // Centering uses the whole literal's length, not the line's: 4 characters
                        // at spacing 1 sit at -1.5, -0.5, 0.5 and 1.5.
                        image.rectTransform.localPosition = new Vector3(spacing * (-textLiteral.Length / 2f + 0.5f + nPos.x), spacing * nPos.y, 0);
                    } else if (align == "right")
                    {
                        // Right alignment ends the text at the origin: 3 characters at spacing 1
                        // sit at -2, -1 and 0.
                        image.rectTransform.localPosition = new Vector3(spacing * (nPos.x - textLiteral.Length + 1), spacing * nPos.y, 0);
                    } else
                    {
                        image.rectTransform.localPosition = new Vector3(spacing * nPos.x, spacing * nPos.y, 0);
                    }
                    image.rectTransform.localScale = new Vector3(1, 1, 1);
                }

                SpriteRenderer spriteRenderer = characters[i].GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    spriteRenderer.sprite = FindObjectOfType<FontManager>().GetSprite(font, textLiteral.Substring(i, 1));
                    spriteRenderer.color = FindObjectOfType<FontManager>().GetColor(color);
                    spriteRenderer.material = FindObjectOfType<FontManager>().GetMaterial(color);
                    characters[i].SetActive(spriteRenderer.sprite != null);
                    if (align == "center")
                    {
                        spriteRenderer.transform.localPosition = new Vector3(spacing * (-textLiteral.Length / 2f + 0.5f + nPos.x), spacing * nPos.y, 0);
                    } else if (align == "right")
                    {
                        spriteRenderer.transform.localPosition = new Vector3(spacing * (nPos.x - textLiteral.Length + 1), spacing * nPos.y, 0);
                    } else
                    {
                        spriteRenderer.transform.localPosition = new Vector3(spacing * nPos.x, spacing * nPos.y, 0);
                    }
                }
            }
            nPos += Vector2.right;
        }
        // The destroyed trailing objects are dropped from the list so its indices match the new
        // literal.
        while (characters.Count > textLiteral.Length)
        {
            characters.RemoveAt(characters.Count - 1);
        }
        reloadTextCheck = text;
    }

    private string GetLiteral(string tagged)
    {
        effects.Clear();
        effectIndeces.Clear();
        string literal = "";
        for (int i = 0; i < tagged.Length; i++)
        {
            // Text between { and } becomes one effect, tagged at the current literal length; a {
            // inside a tag is added to the literal rather than to the effect.
            if (tagged.Substring(i, 1) == "{")
            {
                i++;
                string effect = "";
                while (tagged.Substring(i, 1) != "}")
                {
                    if (tagged.Substring(i, 1) == "{")
                    {
                        literal += "{";
                    }
                    else
                    {
                        effect += tagged.Substring(i, 1);
                    }
                    i++;
                }
                effects.Add(effect);
                effectIndeces.Add(literal.Length);
            }
            else if (tagged.Substring(i, 1) == "\n")
            {
                effects.Add("newline");
                effectIndeces.Add(literal.Length);
            }
            else
            {
                literal += tagged.Substring(i, 1);
            }
            // The newest effect is post-processed: n is shorthand for newline, and playername is
            // replaced by Settings.characterSelection[0] in upper case, so "HI {playername}"
            // becomes "HI MARIO" with the default selection.
            if (effects.Count > 0)
            {
                int j = effects.Count - 1;
                if (effects[j] == "n")
                {
                    effects[j] = "newline";
                }
                if (effects[j] == "playername")
                {
                    literal += Settings.characterSelection[0].ToUpper();
                    effects.RemoveAt(j);
                    effectIndeces.RemoveAt(j);
                }
            }
        }
        return literal;
    }
}
