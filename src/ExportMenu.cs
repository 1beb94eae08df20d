/*
 * Runs a panel that either imports a save from pasted text or exports the current save as text,
 * depending on mode (true means import). Update fills the fields once each time the panel is
 * shown, guarded by active. ButtonClicked returns to the main menu and clears active, so the next
 * showing fills them again.
 */
using UnityEngine;
using UnityEngine.UI;

public class ExportMenu : MonoBehaviour
{
	public GameObject mainMenu;
	public SpriteFontDisplay label;
	public InputField inputField;
	public SpriteFontDisplay button;
	public SpriteFontDisplay copyButton;
	public bool mode = true;
	/// <summary>
	/// Stays false until the first Update after the panel is shown, so the setup runs once instead
	/// of overwriting typed text every frame.
	/// </summary>
	private bool active = false;

	private void Start()
	{
		// if this is an html build, get rid of paste button
		if(copyButton != null && GameManager.platform == GameManager.Platform.HTML)
		{
			Destroy(copyButton.transform.parent.parent.gameObject);
			copyButton = null;
		}
	}

	public void Update()
	{
		if(mode) // import
		{
			if(!active)
			{
				label.text = "{align=center}IMPORT FILE";
				inputField.text = "";
				inputField.readOnly = false;
				if(copyButton != null)
					copyButton.text = "{align=center}PASTE";
			}
			// if text length > 6
			if(inputField.text.Length > 6)
				button.text = "{align=center}IMPORT";
			else
				button.text = "{align=center}CANCEL";
		}
		else // export
		{
			if(!active)
			{
				label.text = "{align=center}EXPORT FILE";
				inputField.text = SaveManager.ExportFile(SaveManager.currentSaveFile);
				inputField.readOnly = true;
				button.text = "{align=center}DONE";
				if(copyButton != null)
					copyButton.text = "{align=center}COPY";
			}
		}
		active = true;
	}

	public void ButtonClicked()
	{
		SaveManager saveManager = FindObjectOfType<SaveManager>();
		// Text of six characters still counts as too short; seven or more shows IMPORT and lets
		// the import run.
		if(mode && saveManager != null && inputField.text.Length > 6)
			SaveManager.ImportFile(inputField.text,SaveManager.currentSaveFile);
		mainMenu.SetActive(true);
		gameObject.SetActive(false);
		active = false;
		if(saveManager != null)
			saveManager.selectFileAction = "open";
	}

	public void CopyButtonClicked()
	{
		if(mode)
			inputField.text = GUIUtility.systemCopyBuffer;
		else
			GUIUtility.systemCopyBuffer = inputField.text;
	}
}
