/*
 * Shows a battle type's caption, shows or hides a description panel, and passes button presses to
 * an optional callback.
 */
using TMPro;
using UnityEngine;
using System;
using Effects;
using Specials.Enums;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class BattleTypeItem : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI caption;
    [SerializeField]
    private RectTransform descriptionPanel;

    public Action OnClick;

    public void Init(string caption, string lockedDescription = null)
    {
        this.caption.text = caption;
        // Only null or non-null decides the panel here; an empty string still shows it.
        if (lockedDescription == null)
        {
            descriptionPanel.gameObject.SetActive(false);
        }
        else
        {
            descriptionPanel.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// A press with no OnClick handler assigned does nothing.
    /// </summary>
    public void OnClickPressed()
    {
        if (OnClick != null)
        {
            OnClick();
        }
    }
}
