using UnityEngine;

/// <summary>
/// A dialog made by EMDialogCreator and shown by EMDialogQueue. Each button sends OnButton
/// with itself; the dialog raises buttonPressed with the button's name, then
/// closes.
/// </summary>
public class EMModalDialog : MonoBehaviour
{
	public delegate void EMModalDialogButtonPressed(EMModalDialog dialog, string buttonName);
	public delegate void EMModalDialogClosed(EMModalDialog dialog);

	public event EMModalDialogButtonPressed buttonPressed;
	public event EMModalDialogClosed dialogClosed;
	public event EMModalDialogClosed dialogForceClosed;

	public UILabel textLabel;

	public bool canShowBeforeGameStarts { get; set; }
	public bool canShowDuringCinematic { get; set; }
	public object extraData { get; set; }

	public string text
	{
		get { return textLabel.text; }
		set { textLabel.text = Localization.Get(value); }
	}

	void OnButton(GameObject button)
	{
		if (buttonPressed != null)
		{
			buttonPressed(this, button.name);
		}
		Close();
	}

	public void Close()
	{
		EMDialogQueue.mainQueue.DialogClosed(this);
		Destroy(gameObject);
		if (dialogClosed != null)
		{
			dialogClosed(this);
		}
		EMDialogQueue.mainQueue.ShowNextDialogInQueueIfPossible();
	}

	public void ForceClose()
	{
		EMDialogQueue.mainQueue.DialogClosed(this);
		Destroy(gameObject);
		if (dialogForceClosed != null)
		{
			dialogForceClosed(this);
		}
	}
}
