/*
 * Confirm popup with a title, two description parts, a pin, an OK action and an optional cancel
 * action. Whether a cancel action is set decides the layout. Without one, the cancel button is
 * hidden, OK moves to x = 0 and the close button shows. With one, the close button hides and OK
 * returns to the x it had when the panel awoke. AddOkAction and AddCancelAction each rerun that
 * layout.
 */
using System;
using TMPro;
using UnityEngine;

public class GametesterConfirmPopupPanel : BasePanel
{
    private Action onOkAction;
    private Action onCancelAction;
    /// <summary>
    /// OK's local x as laid out before any layout change.
    /// </summary>
    private float okDefaultXPosition;

    [SerializeField]
    private TextMeshProUGUI titleField;
    [SerializeField]
    private TextMeshProUGUI descriptionField;
    [SerializeField]
    private TextMeshProUGUI pinField;
    [SerializeField]
    private TextMeshProUGUI descriptionFieldPart2;
    [SerializeField]
    private TextMeshProUGUI okButtonTitle;
    [SerializeField]
    private TextMeshProUGUI cancelButtonTitle;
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

    protected override void Awake()
    {
        base.Awake();
        // Must be read before RefreshPanel, which moves OK to x = 0 when no cancel action is set;
        // reading it afterwards would record 0.
        okDefaultXPosition = buttonOk.transform.localPosition.x;

        RefreshPanel();
        _isPopup = true;
        _isUnique = true;
    }

    public void Init(string titleFieldText, string descriptionFieldText, string descriptionFieldPart2Text, string pin)
    {
        titleField.text = titleFieldText;
        descriptionField.text = descriptionFieldText;
        descriptionFieldPart2.text = descriptionFieldPart2Text;
        pinField.text = pin;
    }

    public override void CloseByInputButton()
    {
        // While a cancel action is set, closing by input is ignored, so the player has to press OK
        // or Cancel.
        if (onCancelAction == null)
        {
            base.CloseByInputButton();
        }
    }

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
        // Closes first, then runs the action, if one is set.
        Close();
        if (onOkAction != null)
        {
            onOkAction.Invoke();
        }
    }

    public void OnCancel()
    {
        Close();
        if (onCancelAction != null)
        {
            onCancelAction.Invoke();
        }
    }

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
