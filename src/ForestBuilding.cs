/*
 * A building whose only button and whose OpenMenu both open beast chapter selection: they set the
 * BattlePetID screen data to an empty string, then show ChapterSelectPanel.
 */
using System.Collections.Generic;
using UnityEngine;

public class ForestBuilding : BaseBuilding {
    public ForestBuilding() {
        UpgradeButtons = new List<ClickButton>();
        UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconBeasts", OpenBeastsPanel, true));
    }

    public void OpenBeastsPanel() {
        ScreenController.Instance.SetData(DataType.BattlePetID, string.Empty);
        ScreenController.Instance.Show<ChapterSelectPanel>(true);
    }

    public override void OpenMenu() {
        OpenBeastsPanel();
    }

    public override void PlaySound() {
        EnviromentSoundProvider.Instance.OnForestOpened();
    }
}
