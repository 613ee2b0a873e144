using UnityEngine;

/// <summary>
/// Makes a dialog from its prefab in Resources/Prefabs, kept hidden under the main game object
/// until the dialog queue shows it.
/// </summary>
public class EMDialogCreator : MonoBehaviour
{
	public EMModalDialog CreateDialog(string dialogName)
	{
		GameObject dialogObject = (GameObject)Instantiate(Resources.Load("Prefabs/" + dialogName));
		dialogObject.name = dialogName;
		dialogObject.SetActive(false);
		dialogObject.transform.parent = transform;
		return dialogObject.GetComponent<EMModalDialog>();
	}

	public EMModalDialog CreateDialog(string dialogName, string text)
	{
		EMModalDialog dialog = CreateDialog(dialogName);
		dialog.text = text;
		return dialog;
	}
}
