using UnityEngine;

/// <summary>
/// A selectable panel of a menu. panelMetadataString is data for the menu that holds it.
/// </summary>
public class MenuPanel : MonoBehaviour
{
    public static MenuPanel currentSelection;
    public static bool allowSelection;
    public string panelMetadataString;

    public void ResetSelection()
    {
        // The menu's first active panel is selected again.
        MenuPanel[] panels = transform.parent != null ? transform.parent.GetComponentsInChildren<MenuPanel>() : FindObjectsOfType<MenuPanel>();
        currentSelection = panels.Length > 0 ? panels[0] : this;
        allowSelection = true;
    }
}
