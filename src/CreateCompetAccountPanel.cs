/*
 * Popup whose LinkAccount opens the link-account popup and then closes this one.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateCompetAccountPanel : BasePanel
{
    protected override void Awake()
    {
        base.Awake();
		_isPopup = true;
    }

    public void LinkAccount()
    {
        ScreenController.Instance.Show<LinkAccountPopup>(true);
        Close();
    }
}
