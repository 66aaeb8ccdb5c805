using System;

/// <summary>
/// The name popup used to name or rename a pet: the same checks, with the OK action given at once.
/// </summary>
public class ChangePetNamePanel : NamePopupPanel
{
	public void Init(string title, string description, string info, Action<string> onOk, string okCaption)
	{
		Init(title, description, info);
		AddOkAction(onOk, okCaption);
		AddCancelAction(null, string.Empty);
	}
}
