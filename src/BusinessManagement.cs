/*
 * Sends shop, purchase, collection and listing requests through
 * ConnectionManager.Instance.SendMessageToServer and applies each reply to the shared client
 * singletons before notifying the caller. Purchase calls replace Account.Instance.Info with the
 * AccountInfo parsed from the reply, and CollectGold also pushes the parsed buildings into
 * City.Instance. Listing calls parse a collection and hand it to a typed callback without touching
 * shared state. State is always written first and the success callback runs afterwards, so a
 * callback reading Account or City sees the new values. The update happens even when the callback
 * is null. Failures are forwarded to the RawRespoceCallback exactly as received, without
 * ErrorResponce conversion.
 */
using System.Collections.Generic;
using UnityEngine;

public static class BusinessManagement
{
    /// <summary>
    /// BattlePacksResponce parses the reply into battle packs keyed by string, which are passed on.
    /// No singleton is updated by this call.
    /// </summary>
    public static void ShopBattlepacks(Callbacks.BattlePacksCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.ShopBattlepacks, "{}",
                                                      (responceOk) =>
                                                      {
                                                          Dictionary<string, BattlePack> responce = BattlePacksResponce.GetData(responceOk); 
                                                          if (calbackOk != null)
                                                            calbackOk(responce);
                                                      },
                                                      (responceFail) =>
                                                      {
                                                          // The raw failure goes to the caller unchanged,
                                                          // whereas BattleManagement wraps failures with
                                                          // ErrorResponce.GetData first.
                                                          if (calbackFail != null)
                                                            calbackFail(responceFail);
                                                      },
                                                      false,
                                                      ServerRequestType.Default);
    }

    /// <summary>
    /// battlePackId is a string here but is concatenated without surrounding quotes, so its text
    /// lands in the body as a bare token; for example, 12 gives {"bid":12}.
    /// </summary>
    public static void BuyBattlepack(string battlePackId, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.BuyBattlepack, "{\"bid\":" + battlePackId + "}",
                                                      (responceOk) =>
                                                      {
                                                        // The whole AccountInfo is replaced from the reply
                                                        // before the callback runs, so balances and other
                                                        // account fields come from the server rather than
                                                        // being adjusted locally.
                                                        Account.Instance.Info = AccountResponce.GetData(responceOk);
                                                        if (calbackOk != null)
                                                            calbackOk();
                                                      },
                                                      (responceFail) =>
                                                      {
                                                          if (calbackFail != null)
                                                              calbackFail(responceFail);
                                                      },
                                                      false,
                                                      ServerRequestType.Default);
    }
    
    /// <summary>
    /// This uses the same bid key as BuyBattlepack, but the id is an int and so always becomes a
    /// JSON number; for example, 3 sends {"bid":3}.
    /// </summary>
    public static void SetBattlepack(int battlePackId, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SetBattlepack, "{\"bid\":" + battlePackId + "}",
                                                      (responceOk) =>
                                                      {
                                                          Account.Instance.Info = AccountResponce.GetData(responceOk);
                                                          if (calbackOk != null)
                                                            calbackOk();
                                                      },
                                                      (responceFail) =>
                                                      {
                                                          if (calbackFail != null)
                                                            calbackFail(responceFail);
                                                      },
                                                      false,
                                                      ServerRequestType.Default);
    }

    /// <summary>
    /// This reuses the SetBattlepack request code with an empty body, so no bid key is sent. The
    /// reply is handled exactly like SetBattlepack's, replacing the account info.
    /// </summary>
    public static void RemoveBattlepack(Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SetBattlepack, "{}",
                                                      (responceOk) =>
                                                      {
                                                          Account.Instance.Info = AccountResponce.GetData(responceOk);
                                                          if (calbackOk != null)
                                                              calbackOk();
                                                      },
                                                      (responceFail) =>
                                                      {
                                                          if (calbackFail != null)
                                                              calbackFail(responceFail);
                                                      },
                                                      false,
                                                      ServerRequestType.Default);
    }

    /// <summary>
    /// shieldId is inserted as an unquoted number; for example, 2 sends {"shieldId": 2}. The reply
    /// refreshes Account.Instance.Info before the callback runs.
    /// </summary>
    public static void BuyShield(int shieldId, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.BuyShield, "{\"shieldId\": " + shieldId.ToString() + "}",
                                                      (responceOk) =>
                                                      {
                                                          Account.Instance.Info = AccountResponce.GetData(responceOk);
                                                          if (calbackOk != null)
                                                              calbackOk();
                                                      },
                                                      (responceFail) =>
                                                      {
                                                          if (calbackFail != null)
                                                              calbackFail(responceFail);
                                                      },
                                                      false,
                                                      ServerRequestType.Default);
    }

    /// <summary>
    /// The gold, diamond and money pack purchases share one pattern. Each sends packId as a JSON
    /// number under packId, uses its own request code (BuyGold, BuyDiamonds or BuyPEDs), and
    /// replaces the account info from the reply.
    /// </summary>
    public static void BuyGoldPack(int packId, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.BuyGold, "{\"packId\": " + packId.ToString() + "}",
                                                      (responceOk) =>
                                                      {
                                                          Account.Instance.Info = AccountResponce.GetData(responceOk);
                                                          if (calbackOk != null)
                                                              calbackOk();
                                                      },
                                                      (responceFail) =>
                                                      {
                                                          if (calbackFail != null)
                                                              calbackFail(responceFail);
                                                      },
                                                      false,
                                                      ServerRequestType.Default);
    }

    /// <summary>
    /// This matches BuyGoldPack except for the BuyDiamonds request code; for example, pack 5 sends
    /// {"packId": 5}.
    /// </summary>
    public static void BuyDiamondsPack(int packId, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.BuyDiamonds, "{\"packId\": " + packId.ToString() + "}",
                                                      (responceOk) =>
                                                      {
                                                          Account.Instance.Info = AccountResponce.GetData(responceOk);
                                                          if (calbackOk != null)
                                                              calbackOk();
                                                      },
                                                      (responceFail) =>
                                                      {
                                                          if (calbackFail != null)
                                                              calbackFail(responceFail);
                                                      },
                                                      false,
                                                      ServerRequestType.Default);
    }

    /// <summary>
    /// This sends BuyPEDs with the pack id and updates the account. InitMoneyPurcese uses the same
    /// packId key under InitPedsPurchase, but it returns a string instead of touching the account.
    /// </summary>
    public static void BuyMoneyPack(int packId, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.BuyPEDs, "{\"packId\": " + packId.ToString() + "}",
                                                      (responceOk) =>
                                                      {
                                                          Account.Instance.Info = AccountResponce.GetData(responceOk);
                                                          if (calbackOk != null)
                                                              calbackOk();
                                                      },
                                                      (responceFail) =>
                                                      {
                                                          if (calbackFail != null)
                                                              calbackFail(responceFail);
                                                      },
                                                      false,
                                                      ServerRequestType.Default);
    }

    /// <summary>
    /// CityResponce parses the reply into a pair of building list and account info. The buildings
    /// are always applied to City.Instance, while the account is replaced only when the pair's
    /// value is non-null, so a reply without account data keeps the current info.
    /// CityBuilderManagement handles its replies the same way.
    /// </summary>
    public static void CollectGold(int buildingId, Callbacks.EmptyCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.CollectGold, "{\"buildingId\": " + buildingId.ToString() + "}",
                                                      (responceOk) =>
                                                      {
                                                          KeyValuePair<List<Building>, AccountInfo> responce = CityResponce.GetData(responceOk);
                                                          City.Instance.ApplyBuildings(responce.Key);
                                                          if (responce.Value != null)
                                                            Account.Instance.Info = responce.Value;
                                                          if (calbackOk != null) 
                                                            calbackOk();
                                                      },
                                                      (responceFail) =>
                                                      {
                                                          if (calbackFail != null)
                                                              calbackFail(responceFail);
                                                      },
                                                      false,
                                                      ServerRequestType.Default);
    }

    /// <summary>
    /// Jackpot records parsed from the reply are passed on, and no shared state changes.
    /// </summary>
    public static void GetJackpotLists(Callbacks.JackpotListCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.JackpotsList, "{}",
                                                      (responceOk) =>
                                                      {
                                                          List<JackpotRecord> responce = JackpotsResponce.GetData(responceOk);
                                                          if (calbackOk != null) 
                                                            calbackOk(responce);
                                                      },
                                                      (responceFail) =>
                                                      {
                                                          if (calbackFail != null)
                                                              calbackFail(responceFail);
                                                      },
                                                      false,
                                                      ServerRequestType.Default);
    }

    /// <summary>
    /// PEDsShopResponce parses the reply into a string that reaches the StringCallback as
    /// paymentId. Account is not updated at this step.
    /// </summary>
    public static void InitMoneyPurcese(int pedPackageId, Callbacks.StringCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.InitPedsPurchase, "{\"packId\":" + pedPackageId.ToString() + "}",
                                                      (responceOk) =>
                                                      {
                                                          string paymentId = PEDsShopResponce.GetData(responceOk);
                                                          if (calbackOk != null) 
                                                            calbackOk(paymentId);
                                                      },
                                                      (responceFail) =>
                                                      {
                                                          if (calbackFail != null)
                                                              calbackFail(responceFail);
                                                      },
                                                      false,
                                                      ServerRequestType.Default);
    }

    /// <summary>
    /// packageName, productId and token from the purchase data are sent as quoted strings under
    /// keys of the same names. This is the only request in this class tagged
    /// ServerRequestType.Purchase.
    /// </summary>
    public static void BuyMoneyWithMarketResponce(PurchasesSaver.PurchaseData purcase, Callbacks.BoolCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.BuyPedsGooglePlay, "{\"packageName\":\"" + purcase.packageName + "\",\"productId\":\"" + purcase.productId + "\", \"token\":\"" + purcase.token + "\"}",
                                                      (responceOk) =>
                                                      {
                                                          // Cash is read before Info is overwritten so the
                                                          // comparison below still holds the earlier value.
                                                          // The callback receives true only when that earlier
                                                          // value compares less than the cash read after the
                                                          // update; values that compare equal give false.
                                                          Cash lastMonet = Account.Instance.Cash;
                                                          Account.Instance.Info = AccountResponce.GetData(responceOk);
                                                          if (calbackOk != null) 
                                                            calbackOk(lastMonet < Account.Instance.Cash);
                                                      },
                                                      (responceFail) =>
                                                      {
                                                          if (calbackFail != null)
                                                              calbackFail(responceFail);
                                                      },
                                                      false,
                                                      ServerRequestType.Purchase);
    }

    /// <summary>
    /// SeasonsResponce parses the reply into active season records, which are passed on without
    /// changing client state.
    /// </summary>
    public static void GetSeasonsLists(Callbacks.SeasonsListCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.GetSeasonsList, "{}",
                                                      (responceOk) =>
                                                      {
                                                          List<ActiveSeasonRecord> records = SeasonsResponce.GetData(responceOk);
                                                          if (calbackOk != null)
                                                            calbackOk(records);
                                                      },
                                                      (responceFail) =>
                                                      {
                                                          if (calbackFail != null)
                                                              calbackFail(responceFail);
                                                      },
                                                      false,
                                                      ServerRequestType.Default);
    }

    public static void GetPurchasesHistory(Callbacks.PurchasesListCallback calbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        // The body is fixed at limit 20, offset 0 and reverseOrder false, so every call sends the
        // same values and the method takes no paging arguments.
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.GetPurchaseHistory, "{\"limit\":20,\"offset\":0,\"reverseOrder\":false}",
                                                      (responceOk) =>
                                                      {
                                                          // Parsing runs before the null check, so the reply
                                                          // is converted even when no success callback was
                                                          // given.
                                                          List<PurchaseRecord> responce = PurchasesResponce.GetData(responceOk);
                                                          if (calbackOk != null)
                                                            calbackOk(responce);
                                                      },
                                                      (responceFail) =>
                                                      {
                                                          if (calbackFail != null)
                                                              calbackFail(responceFail);
                                                      },
                                                      false,
                                                      ServerRequestType.Default);
    }
}
