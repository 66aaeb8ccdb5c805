/*
 * One raid target in a selectable list. Init stores the player and Refresh fills the name, guard
 * pet, reward and labels. A click raises RaidPlayerSelected when the item is available, or shows a
 * not-available popup when it is not. DisablePlayer and EnablePlayer switch availability and
 * grayscale, and Select toggles the highlight.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Raid player.
/// </summary>
/// 
public class RaidPlayerItem : MonoBehaviour
{
    [SerializeField]
    private Text playerNameLabel;
    [SerializeField]
    private Image petImage;
    [SerializeField]
    private Image levelImage;
    [SerializeField]
    private Image ratingDivisionImage;
    [SerializeField]
    private Image background;
    [SerializeField]
    private TextMeshProUGUI petName;
    [SerializeField]
    private TextMeshProUGUI petLevel;
    [SerializeField]
    private TextMeshProUGUI raidReward;
    [SerializeField]
    GameObject                  selected;
    [SerializeField]
    TextMeshProUGUI				notAvailalbeText;
    [SerializeField]
    GameObject                  notAvailalbe;
    [SerializeField]
    UnityEngine.RectTransform	petLevelPanel;

    /// <summary>
    /// Starts as true; only DisablePlayer and EnablePlayer change it.
    /// </summary>
    private bool IsAvailable = true;
    public RaidPlayer player;
    /// <summary>
    /// Receives the clicked item. With no subscriber, a click on an available item does nothing.
    /// </summary>
    public Action<RaidPlayerItem> RaidPlayerSelected;

    public void	Init(RaidPlayer player)
    {
        this.player = player;
        Refresh();
    }

    public	void	OnClick()
    {
        if (this.IsAvailable)
        {
            if (this.RaidPlayerSelected != null)
            {
                this.RaidPlayerSelected (this);
            }
        }
        else
        {
            MainController.Instance.ShowConfirmPopup (LocalizationProvider.GetString (StringKey.NOT_AVAILABLE_RAID_PLAYER_TITLE), LocalizationProvider.GetString (StringKey.NOT_AVAILABLE_RAID_PLAYER_DESCRIPTION), false);
        }
    }
    public	void	Refresh()
    {
        this.playerNameLabel.text = this.player.name;

        // The division image is hidden on every refresh.
        this.ratingDivisionImage.gameObject.SetActive(false);

        // Without a guard pet, the pet image and level panel are hidden and the name shows the
        // no-guard text. The background keeps whatever override sprite it had before.
        if (this.player.guardPet != null)
        {
            this.petImage.gameObject.SetActive(true);
            this.petImage.overrideSprite = this.player.guardPet.ImageSmall;
            this.background.overrideSprite = this.player.guardPet.BackgroundSmall;
            this.petName.text = this.player.guardPet.Name;
            this.petLevelPanel.gameObject.SetActive (true);
            this.petLevel.text = this.player.guardPet.Level.ToString();
        }
        else
        {
            this.petImage.gameObject.SetActive(false);
            this.petName.text = LocalizationProvider.GetString (StringKey.GUARD_3D_TITLE_NOGUARD);
            this.petLevelPanel.gameObject.SetActive (false);
        }

        this.raidReward.text = this.player.avaibleResources.ToString();

        // This text is set on every refresh, but it only shows while DisablePlayer has activated
        // notAvailalbe.
        this.notAvailalbeText.text = LocalizationProvider.GetString (StringKey.NOT_AVAILABLE_RAID_PLAYER_TEXT);
    }
    public void DisablePlayer()
    {
        IsAvailable = false;

        // The pet and level images go grey, and any selection highlight is cleared.
        petImage.material = ResourcesManager.GetGrayscale ();
        levelImage.material = ResourcesManager.GetGrayscale ();
        notAvailalbe.SetActive (true);
        selected.SetActive (false);
    }
    public void EnablePlayer()
    {
        IsAvailable = true;

        // A null material returns the images to the default UI material.
        petImage.material = null;
        levelImage.material = null;
        // The selection highlight is not restored here; call Select to show it again.
        notAvailalbe.SetActive (false);
    }
    public void Select(bool state)
    {
        selected.SetActive (state);
    }
}
