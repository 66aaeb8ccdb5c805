/*
 * Reusable yes/no popup. Init sets the texts and clears both actions; AddOkAction and
 * AddCancelAction then register callbacks and titles, and each calls RefreshPanel to lay out the
 * buttons. Pressing either button closes the popup before its action runs.
 */
using System;
using UnityEngine;

public class ConfirmPopupPanel : BasePanel
{
    [SerializeField]
    private TMPro.TextMeshProUGUI titleField;

    [SerializeField]
    private TMPro.TextMeshProUGUI descriptionField;

    [SerializeField]
    private TMPro.TextMeshProUGUI okButtonTitle;

    [SerializeField]
    private TMPro.TextMeshProUGUI cancelButtonTitle;

    [SerializeField]
    private GameObject buttonOk;

    [SerializeField]
    private GameObject buttonCancel;

    [SerializeField]
    private GameObject buttonClose;

    public GameObject ButtonClose
    {
        get
        {
            return buttonClose;
        }
    }

    public GameObject ButtonOK
    {
        get
        {
            return buttonOk;
        }
    }

    private Action onOkAction;

    private Action onCancelAction;

    protected override void Awake()
    {
        base.Awake();

        // Must be read before RefreshPanel runs, since with no cancel action RefreshPanel moves
        // the OK button to x = 0.
        okDefaultXPosition = buttonOk.transform.localPosition.x;

		RefreshPanel();
		_isPopup = true;
        _isUnique = true;
    }

    public void Init(string titleFieldText, string descriptionFieldText)
    {
        titleField.text = titleFieldText;
        descriptionField.text = descriptionFieldText;
        // The popup is reused: each opening has only the buttons that its own caller sets.
        blockInputClose = false;
        // Callers add their actions after Init; both button titles also fall back to Ok and Cancel
        // here.
        AddOkAction(null);
        AddCancelAction(null);
    }

    /// <summary>
    /// While a cancel action is set, the input close button does nothing, so the popup ends only
    /// through its buttons.
    /// </summary>
    public override void CloseByInputButton()
    {
        if (onCancelAction == null)
            base.CloseByInputButton();
    }

    float okDefaultXPosition;
    public void AddOkAction(Action action, string title = "Ok")
    {
        okButtonTitle.text = title;
        onOkAction = action;
        RefreshPanel();
    }

    public void AddCancelAction(Action action, string title = "Cancel")
    {
        cancelButtonTitle.text = title;
        onCancelAction = action;
        RefreshPanel();
    }

    public void OnOk()
    {
        Close();
        if (onOkAction != null)
            onOkAction();
    }

    public void OnCancel()
    {
        Close();
        if (onCancelAction != null)
            onCancelAction();    
    }

    /// <summary>
    /// Without a cancel action, only OK is shown, centred at x = 0, with the close button. With
    /// one, OK goes back to its Awake position, Cancel is shown and the close button is hidden.
    /// </summary>
    private void RefreshPanel()
    {
        if (onCancelAction == null)
        {
            buttonCancel.SetActive(false);
            buttonOk.transform.localPosition = new Vector3(0.0f, buttonOk.transform.localPosition.y, buttonOk.transform.localPosition.z);
            buttonClose.SetActive(true);
        }
        else
        {
            buttonClose.SetActive(false);
            buttonCancel.SetActive(true);
            buttonOk.transform.localPosition = new Vector3(okDefaultXPosition, buttonOk.transform.localPosition.y, buttonOk.transform.localPosition.z);
        }
    }
}
