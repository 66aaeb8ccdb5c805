/*
 * Shows a localized rare-pet title and closes itself two seconds after each Show, through Invoke
 * by method name.
 */
using TMPro;
using UnityEngine;

public class RarePetPopup : BasePanel {

    [SerializeField]
    private TextMeshProUGUI title;

    public override void Show()
    {
        base.Show();
        Invoke("Close", 2);
    }

    public override void OnLocalizationUpdated()
    {
        title.text = LocalizationProvider.GetString(StringKey.RARE_PET_POPUP);
    }
}
