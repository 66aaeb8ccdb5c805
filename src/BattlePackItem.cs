/*
 * Shows one battle pack slot in the selection list: name, image, price, owned count and equipped
 * marks, or an empty buy slot when no pack is given. Init derives the slot state from the
 * account's equipped pack and then calls Refresh, which reads Account and SettingsProvider again
 * to fill the view. OnSelected hands the item to ClickAction.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class BattlePackItem : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI label;

    [SerializeField]
    private Image image;

    [SerializeField]
    private RectTransform equippedState;

    [SerializeField]
    private RectTransform buyState;

    [SerializeField]
    private RectTransform amountPanel;

    [SerializeField]
    private Image equippedCurrentPetFlare;

    [SerializeField]
    private Image equippedOtherPetFlare;

    [SerializeField]
    private Image background;

    [SerializeField]
    private TextMeshProUGUI price;

    [SerializeField]
    private TextMeshProUGUI amount;

    [SerializeField]
    private TextMeshProUGUI buyPack;

    [SerializeField]
    private Sprite goldBG;

    private enum PackItemState
    {
        NotEquippedState,
        EquippedState,
        BuyState
    }

    private PackItemState currentState;
    private BattlePack currentBattlePack;
    private int amountOfPacks;

    /// <summary>
    /// Set to true in Refresh once the pack has an effect prefab; nothing here resets it to false.
    /// </summary>
    public bool IsPremium;

    public Action<BattlePackItem> ClickAction;

    public BattlePack BattlePack
    {
        get { return currentBattlePack; }
    }

    public void SetLightState(bool state)
    {
        // Only the current-pet flare changes; the other-pet flare keeps its state.
        this.equippedCurrentPetFlare.enabled = state;
    }

    public void Init(BattlePack battlePack, bool highlight = true)
    {
        this.currentBattlePack = battlePack;

        if (null == battlePack)
            this.currentState = PackItemState.BuyState;
        else
            this.currentState = (this.currentBattlePack.bid == Account.Instance.Info.equippedBattlepack && highlight) ? 
            PackItemState.EquippedState : PackItemState.NotEquippedState;

        this.amountOfPacks = 0;

        if (this.currentBattlePack != null)
        {
            // Counts owned packs sharing this bid, so three owned copies give 3; Refresh recounts
            // the same way.
            foreach (var kvp in Account.Instance.BattlePacks)
            {
                if (kvp.Value.bid == this.currentBattlePack.bid)
                {
                    this.amountOfPacks++;
                }
            }
        }

        this.Refresh();
    }

    public void Refresh()
    {
        // With an active subscription the equipped panel is always shown and both flares are
        // hidden; otherwise it follows the equipped state alone.
        if (!Account.Instance.IsSubscribeActive)
            this.equippedState.gameObject.SetActive(this.currentState == PackItemState.EquippedState);
        else
        {
            this.equippedState.gameObject.SetActive(true);
            this.equippedOtherPetFlare.enabled = false;
            this.equippedCurrentPetFlare.enabled = false;
        }
        this.buyState.gameObject.SetActive(this.currentState == PackItemState.BuyState);

        if (this.currentState != PackItemState.BuyState && null != this.currentBattlePack)
        {
            this.label.text = this.currentBattlePack.Name;
            this.image.overrideSprite = this.currentBattlePack.Image;
            if(this.currentBattlePack.EffectGO != null)
            {
                // Each Refresh with an effect prefab creates a new instance, attaches it to this
                // image and switches the background to the gold sprite.
                var prefab = GameObject.Instantiate(this.currentBattlePack.EffectGO);
                var hold = prefab.GetComponent<BattlePackEffectsHolder>();
                hold.UpdateEffect(this.image.rectTransform.rect.size, this.image.rectTransform, BattlePackEffectItem.ItemInfo.PanelType.ChoosePanel, this.image);
                this.background.overrideSprite = this.goldBG;
                this.IsPremium = true;
            }
            if(!Account.Instance.IsSubscribeActive)
            {
                // The two flares are exclusive: the current-pet one for the equipped pack, the
                // other-pet one for every other pack.
                this.equippedCurrentPetFlare.enabled = this.currentBattlePack.bid == Account.Instance.Info.equippedBattlepack;
                this.equippedOtherPetFlare.enabled = this.currentBattlePack.bid != Account.Instance.Info.equippedBattlepack;
            }
            // A pack missing from the settings shows no price and logs an error instead of
            // throwing.
            if (SettingsProvider.Instance.BattlePacksSettings.ContainsKey(this.currentBattlePack.bid))
                this.price.text = SettingsProvider.Instance.BattlePacksSettings[this.currentBattlePack.bid].cost.ToString();
            else
            {
                this.price.text = string.Empty;
                Debug.LogError("Battle pack settings doesn't contain battle pack with id - " + this.currentBattlePack.bid);
            }

            this.amountOfPacks = 0;
            foreach (var kvp in Account.Instance.BattlePacks)
            {
                if (kvp.Value.bid == this.currentBattlePack.bid)
                {

                    this.amountOfPacks++;
                }
            }

            this.amountPanel.gameObject.SetActive(true);
            this.amount.text = this.amountOfPacks.ToString();
        }
        else
        {
            amountPanel.gameObject.SetActive(false);
            this.image.overrideSprite = null;
            this.label.text = string.Empty;
            this.price.text = string.Empty;
        }

        this.buyPack.text = LocalizationProvider.GetString(StringKey.SELECT_BATTLEPACK_BUY_PACK);
    }

    public void OnSelected()
    {
        if (null != ClickAction)
            ClickAction(this);
    }
}
