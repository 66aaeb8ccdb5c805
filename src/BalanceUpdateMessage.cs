/*
 * Reacts to a server balance update whose body holds a cash amount. Parse fills the sender fields
 * and Cash, and logs and returns null if anything throws. OnReceived looks for a configured money
 * pack that rewards exactly that amount. On the first match it reports the purchase through the
 * analytics calls and AppsFlyerStarter and returns without reloading; with no match it reloads the
 * account.
 */
using System;
using LitJson;

public class BalanceUpdateMessage : BaseMessage
{
	public BalanceUpdateMessage ()
	{
		this.Type = BaseMessage.MessageType.BalanceUpdate;
	}


    public Cash Cash { get; set; }


	public override BaseMessage Parse (JsonData jtoken)
	{
		try{
			senderId = jtoken["from"]["id"] != null ? (string)jtoken["from"]["id"] : string.Empty;
			senderName = jtoken["from"]["name"] != null ? (string)jtoken["from"]["name"] : string.Empty;
			// The body is itself a JSON string, so it is parsed a second time into a Cash; a null
			// body yields an empty Cash.
			Cash = jtoken["body"] != null ? Cash.Parse(LitJson.JsonMapper.ToObject((String)jtoken["body"])) : new Cash();

			return this;
		}
		catch (Exception ex){
			Logger.Log(LogMode.Error, LoggerLogType.Parsing, ex);
		}
		return null;
	}

	public override void OnReceived ()
	{
        foreach (var cashPack in SettingsProvider.Instance.MoneyPacksSettings.Values)
        {
            // A pack counts as a PED pack when its reward has any PED; only packs with no PED are
            // compared by diamonds. For example, a received Cash with PED 500 matches a pack
            // rewarding 500 PED, while a pack rewarding 0 PED and 50 diamonds matches only when
            // Diamonds is 50.
            if (cashPack.rewardCash.PED > 0)
            {
                if (cashPack.rewardCash.PED == Cash.PED)
                {
                    MyGAWrapper.NewBusinessEvent("PEDS:ID-" + cashPack.id, cashPack.priceInCents, "USD", Profile.ProfileManager.PurchasesDone);
                    MyGAWrapper.NewDesignEvent("PEDS_RECEIVED:Buy cash pack:" + cashPack.id, cashPack.rewardCash.PED);
                    MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Source, 
                                                 "peds", 
                                                 cashPack.rewardValue, 
                                                 "Buy cash pack", 
                                                 cashPack.id.ToString());
                    AppsFlyerStarter.SendMoneyPayed(cashPack.priceInCents);
                    return;
                }
            }
            else if (cashPack.rewardCash.Diamonds > 0)
            {
                if (cashPack.rewardCash.Diamonds == Cash.Diamonds)
                {
                    MyGAWrapper.NewBusinessEvent("DIAMONDS:ID-" + cashPack.id, cashPack.priceInCents, "USD", Profile.ProfileManager.PurchasesDone);
                    MyGAWrapper.NewDesignEvent("DIAMONDS_RECEIVED:Buy cash pack:" + cashPack.id, cashPack.rewardCash.Diamonds);
                    MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Source,
                                                 "diamonds",
                                                 cashPack.rewardValue,
                                                 "Buy cash pack",
                                                 cashPack.id.ToString());
                    AppsFlyerStarter.SendMoneyPayed(cashPack.priceInCents);
                    return;
                }
            }
        }

		Account.Instance.Reload();
	}
}
