/*
 * Popup announcing a rating division change. Init looks up the previous, new and next divisions by
 * id, fills the sprites and texts through Refresh, then picks upgrade or downgrade wording and
 * hides the other background. Equal ids destroy the panel instead of showing it. The continue
 * button text is set on localization updates.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewRankReseivedPanel : BasePanel {

    [SerializeField]
    TMPro.TextMeshProUGUI title;
    [SerializeField]
    TMPro.TextMeshProUGUI descriptionField;
    [SerializeField]
    TMPro.TextMeshProUGUI newRankName;
    [SerializeField]
    TMPro.TextMeshProUGUI nextRankDescription;
    [SerializeField]
    TMPro.TextMeshProUGUI arrow;
    [SerializeField]
    TMPro.TextMeshProUGUI continueButtonTitle;

    [SerializeField]
    Image decreaseDivisionBackground;
    [SerializeField]
    Image upgradeDivicsionbackground;
    [SerializeField]
    Image prevRank;
    [SerializeField]
    Image newRank;

    [SerializeField]
    GameObject buttonOk;
    [SerializeField]
    GameObject buttonClose;

    /// <summary>
    /// Filled by Init and read by Refresh, so Refresh must run after these lookups.
    /// </summary>
    RatingDivision receivedDividion;
    RatingDivision previousDividion;
    RatingDivision nextDividion;

    public void Init(int prevRankId, int newRankId){
        // No change in rank: the panel's object is destroyed and nothing else runs.
        if(newRankId == prevRankId){
            GameObject.Destroy(this.gameObject);
            return;
        }
        // Both ids must exist in RatingDivisions, since the indexer throws on a missing key.
        previousDividion = SettingsProvider.Instance.RatingDivisions[prevRankId];
        receivedDividion = SettingsProvider.Instance.RatingDivisions[newRankId];
        // The next division is the one at id plus one: from 4 it is 5 if present, otherwise null,
        // which makes Refresh show the top-rank message.
        nextDividion = SettingsProvider.Instance.RatingDivisions.ContainsKey(newRankId+1) ? SettingsProvider.Instance.RatingDivisions[newRankId+1] : null;
        
        Refresh();
        // Any rise in id counts as an upgrade; a lower id takes the downgrade texts.
        if(newRankId > prevRankId){
            title.text = LocalizationProvider.GetString(StringKey.NEW_RANK_RECEIVED_TITLE_UPGRADE);
            descriptionField.text = LocalizationProvider.GetString(StringKey.NEW_RANK_RECEIVED_DESCRIPTION_UPGRADE);
            decreaseDivisionBackground.gameObject.SetActive(false);
        }
        else{
            title.text = LocalizationProvider.GetString(StringKey.NEW_RANK_RECEIVED_TITLE_DEGRADE);
            descriptionField.text = LocalizationProvider.GetString(StringKey.NEW_RANK_RECEIVED_DESCRIPTION_DEGRADE);
            upgradeDivicsionbackground.gameObject.SetActive(false);
        }
        
    }

    void Refresh(){
        
        // overrideSprite replaces the displayed sprite without changing the Image's assigned
        // sprite.
        prevRank.overrideSprite = previousDividion.Image;
        newRank.overrideSprite = receivedDividion.Image;

        prevRank.material = ResourcesManager.GetDivisionBadgesUIMaterial();
        newRank.material = ResourcesManager.GetDivisionBadgesUIMaterial();

        newRankName.text = receivedDividion.Name;
        // The next division's name and minPointsNeeded fill format slots 0 and 1 of the localized
        // string.
        if(nextDividion != null)
            nextRankDescription.text = string.Format(LocalizationProvider.GetString(StringKey.NEW_RANK_RECEIVED_NEXT_RANK_DESCRIPTON), nextDividion.Name, nextDividion.minPointsNeeded);
        else
            nextRankDescription.text = LocalizationProvider.GetString(StringKey.NEW_RANK_RECEIVED_MAX_RANK_EXIDED);

    }

    public override void OnLocalizationUpdated(){
        base.OnLocalizationUpdated();
        continueButtonTitle.text = LocalizationProvider.GetString(StringKey.NEW_RANK_RECEIVED_BUTTON_TEXT);
    }
}
