/*
 * Binds the title and action from a ChooseItemTemplate to a selectable button row. Init rewires
 * the button so each press calls OnClick, which reports the row through selectAction and then runs
 * the template's action. Active switches the selected marker and the green light together.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class ChooseItemTemplate
{
    public string title;
    public Action action;

    public ChooseItemTemplate(string title, Action action)
    {
        this.title = title;
        this.action = action;
    }
}

public class ChooseItemUIBehaviour : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private Image greenLight;
    [SerializeField]
    private GameObject selected;
    [SerializeField]
    public Button button;
    Action<ChooseItemUIBehaviour> selectAction;

    public string Title
    {
        get
        {
            return title.text;
        }
    }

    ChooseItemTemplate template;

    public ChooseItemUIBehaviour Init(ChooseItemTemplate template, Action<ChooseItemUIBehaviour> selectAction)
    {
        title.text = template.title;
        this.template = template;
        this.selectAction = selectAction;
        // Clearing listeners first stops a reused row from also running handlers added earlier.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
        {
            OnClick();
        });
        return this;
    }

    public void OnClick()
    {
        // A template without an action makes presses do nothing, and the selection callback is not
        // called either.
        if (template.action != null)
        {
            if (selectAction != null)
            {
                selectAction(this);
            }
            template.action();
        }
    }

    public void Active(bool state)
    {
        selected.SetActive(state);
        greenLight.enabled = state;
    }
}
