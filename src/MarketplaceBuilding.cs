/*
 * A marketplace building with info, move and shop buttons. OpenMenu, which the shop button also
 * calls, shows PetShopPanel.
 */
using System.Collections.Generic;
using UnityEngine;

public class MarketplaceBuilding : BaseBuilding {
    public MarketplaceBuilding() {
        UpgradeButtons = new List<ClickButton>();
        UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconInfo", ShowInfo, true));
        UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconMove", Move, true));
        UpgradeButtons.Add(new ClickButton("Buttons/HUD_IconStables", OpenMenu, true));
    }

    public override void OpenMenu() {
        ScreenController.Instance.Show<PetShopPanel>(true);
    }
}
