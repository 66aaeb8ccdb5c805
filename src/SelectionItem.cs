/*
 * Slot card filled in a single Refresh call. It shows a title, an optional timer, either the item
 * sprite or a placeholder, either an unlock button or locked info, a description, and a close
 * button while it holds an object. The close button and action button both call OnClick, passing
 * false and true; OnItemClick calls OnEmptyClickAction.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SelectionItem : MonoBehaviour 
{
    [SerializeField]
    TextMeshProUGUI title;
    [SerializeField]
    TextMeshProUGUI timeText;
    [SerializeField]
    TextMeshProUGUI unlockValue;
    [SerializeField]
    TextMeshProUGUI description;
    [SerializeField]
    Image itemImage;
    [SerializeField]
    Image lockImage;
    [SerializeField]
    Image emptyImage;
    [SerializeField]
    Image timeImage;
    [SerializeField]
    Button unlockButton;
    [SerializeField]
    GameObject closeButton;
    [SerializeField]
    GameObject lockedInfo;

    public	Action<SelectionItem, bool> OnClick;
    public  Action                      OnEmptyClickAction;

    /// <summary>
    /// The object passed to Refresh, exposed through ControllItem so OnClick handlers can tell
    /// which object the slot holds.
    /// </summary>
    private object controllItem;

    public object ControllItem
    {
        get
        {
            return controllItem;
        }
    }

    /// <summary>
    /// Refreshes an empty slot: no title, timer, item, unlock text or held object. The close button
    /// and unlock button are therefore hidden, and the card turns grey.
    /// </summary>
    public void Refresh(string descriptionString, Sprite defaultSprite, bool isLocked)
    {
        this.Refresh (null, null, null, defaultSprite, null, descriptionString, null, isLocked);
    }
    
	public	void	Refresh (string titleString, string timeString, Sprite itemSprite, Sprite itemDefaultSprite, string unlockString, string descriptionString, object selectItem, bool isLocked)
    {
        this.title.text = titleString;

        if (string.IsNullOrEmpty(timeString))
        {
            this.timeText.enabled = false;
            this.timeImage.enabled = false;
        }
        else
        {
            this.timeText.enabled = true;
            this.timeImage.enabled = true;
            this.timeText.text = timeString;
        }
        // With no item sprite, the placeholder image shows the default sprite instead.
        if (itemSprite == null)
        {
            this.emptyImage.enabled = true;
            this.emptyImage.sprite = itemDefaultSprite;
            this.itemImage.enabled = false;
        }
        else
        {
            this.itemImage.enabled = true;
            this.itemImage.sprite = itemSprite;
            this.emptyImage.enabled = false;
        }
        // Empty unlock text hides the unlock button and greys the card and locked info; any unlock
        // text shows the button and clears both materials.
        if (string.IsNullOrEmpty(unlockString))
        {
            this.unlockValue.enabled = false;
            this.unlockButton.gameObject.SetActive(false);
            // The visibility set here is replaced by isLocked further down; only the material
            // change lasts.
            this.lockedInfo.SetActive (true);
            this.gameObject.GetComponent<Image>().material = ResourcesManager.GetGrayscale();
            this.lockedInfo.GetComponent<Image>().material = ResourcesManager.GetGrayscale();
        }
        else
        {
            this.unlockValue.enabled = true;
            this.unlockButton.gameObject.SetActive(true);
            this.lockedInfo.SetActive (false);
            this.unlockValue.text = unlockString;
            this.gameObject.GetComponent<Image> ().material = null;
            this.lockedInfo.GetComponent<Image> ().material = null;
        }
        if (string.IsNullOrEmpty(descriptionString))
        {
            this.description.enabled = false;
        }
        else
        {
            this.description.enabled = true;
            this.description.text = descriptionString;
            // A description hides the placeholder even when there is no item sprite.
            this.emptyImage.enabled = false;
        }
        this.controllItem = selectItem;

        this.closeButton.gameObject.SetActive(true);
        // The close button shows only while an object is held.
        if (this.controllItem == null)
        {
            this.closeButton.gameObject.SetActive(false);
        }

        // isLocked decides last: a locked slot hides the item image's object even if it was
        // enabled above.
        this.lockImage.gameObject.SetActive (isLocked);
        this.itemImage.gameObject.SetActive (!isLocked);
        this.lockedInfo.SetActive (isLocked);

        // Also sets the override, so a null sprite clears any earlier override.
        this.itemImage.overrideSprite = itemSprite;
        // Turning the object off and on runs its OnDisable and OnEnable handlers once each, and
        // leaves the card active even if it was inactive.
        this.gameObject.SetActive(false);
        this.gameObject.SetActive(true);
    }
    public void CloseClicked()
    {
        // With no OnClick handler, the close and action buttons do nothing.
        if (this.OnClick != null)
        {
            this.OnClick.Invoke (this, false);
        }
    }
    public void ActionClicked()
    {
        if (this.OnClick != null)
        {
            this.OnClick.Invoke (this, true);
        }
    }
    public	void	OnItemClick()
    {
        if (this.OnEmptyClickAction != null)
        {
            this.OnEmptyClickAction.Invoke();
        }
    }
}
