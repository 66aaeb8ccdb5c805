/*
 * Sends city-building requests to fetch the city, upgrade, move, speed up or cancel a building,
 * and a god-mode action, and handles every reply the same way. Each success lambda parses the
 * reply with CityResponce.GetData into a pair of building list and optional account info. It then
 * passes the buildings to City.Instance.ApplyBuildings, replaces Account.Instance.Info only when
 * the account part is non-null, and finally calls the caller's EmptyCallback if one was given.
 * Failures pass straight to the RawRespoceCallback unchanged. Every request is tagged
 * ServerRequestType.Default and passes false as the fourth argument to SendMessageToServer.
 */
using System.Collections.Generic;
using UnityEngine;

public static class CityBuilderManagement
{
    /// <summary>
    /// This sends an empty body and passes the returned buildings and account to the singletons, so
    /// it is the call here that needs no building id.
    /// </summary>
    public static void GetCity(Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.GetCurrentCity, "{}",
                                                      (responceOk) => {
                                                        KeyValuePair<List<Building>, AccountInfo> responce = CityResponce.GetData(responceOk);
                                                        City.Instance.ApplyBuildings(responce.Key);
                                                        // A null account part is skipped rather than
                                                        // assigned, so a reply carrying only buildings keeps
                                                        // the current Account.Instance.Info.
                                                        if (responce.Value != null)
                                                            Account.Instance.Info = responce.Value;
                                                        // The callback runs last, after both City and
                                                        // Account have been updated, so it can read the new
                                                        // state.
                                                        if (callbackOk != null)
                                                            callbackOk();
                                                      },
                                                      (responceFail) => {
                                                          if (calbackFail != null)
                                                              calbackFail(responceFail);
                                                      },
                                                      false,
                                                      ServerRequestType.Default);
    }

    /// <summary>
    /// buildingId and spotId are inserted as JSON numbers, with the spot under the key spot; for
    /// example, building 3 on spot 7 sends {"buildingId":3,"spot":7}.
    /// </summary>
    public static void UpgradeBuilding(int buildingId, int spotId, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.UpgradeBuilding,
                                                        "{\"buildingId\":" +buildingId.ToString() + ",\"spot\":"+ spotId.ToString() + "}",
                                                        (responceOk) => {
                                                            // The reply is applied in the same order as GetCity:
                                                            // buildings first, then the account if present, then
                                                            // the callback.
                                                            KeyValuePair<List<Building>, AccountInfo> responce = CityResponce.GetData(responceOk);
                                                            City.Instance.ApplyBuildings(responce.Key);
                                                            if (responce.Value != null)
                                                                Account.Instance.Info = responce.Value;
                                                            if (callbackOk != null)
                                                                callbackOk();
                                                        },
                                                        (responceFail) => {
                                                            if (calbackFail != null)
                                                                calbackFail(responceFail);
                                                        },
                                                        false,
                                                        ServerRequestType.Default);
    }
    
    /// <summary>
    /// The body has the same shape as UpgradeBuilding's, and only the MoveBuilding request code
    /// differs; for example, building 3 to spot 2 sends {"buildingId":3,"spot":2}.
    /// </summary>
    public static void MoveBuilding(int buildingId, int spotId, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.MoveBuilding,
                                                        "{\"buildingId\":" +buildingId.ToString() + ",\"spot\":"+ spotId.ToString() + "}",
                                                        (responceOk) => {
                                                            KeyValuePair<List<Building>, AccountInfo> responce = CityResponce.GetData(responceOk);
                                                            City.Instance.ApplyBuildings(responce.Key);
                                                            if (responce.Value != null)
                                                                Account.Instance.Info = responce.Value;
                                                            if (callbackOk != null)
                                                                callbackOk();
                                                        },
                                                        (responceFail) => {
                                                            if (calbackFail != null)
                                                                calbackFail(responceFail);
                                                        },
                                                        false,
                                                        ServerRequestType.Default);
    }

    /// <summary>
    /// timeLeft is a long sent as a plain number under clientTimeLeft, next to buildingId; for
    /// example, building 4 with timeLeft 90 sends {"buildingId":4, "clientTimeLeft":90}.
    /// </summary>
    public static void SpeedUpBuildingUpgrade(int buildingId, long timeLeft, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SpeedUpBuilding,
                                                        "{\"buildingId\":" + buildingId.ToString() + ", \"clientTimeLeft\":" + timeLeft.ToString() + "}",
                                                        (responceOk) => {
                                                            KeyValuePair<List<Building>, AccountInfo> responce = CityResponce.GetData(responceOk);
                                                            City.Instance.ApplyBuildings(responce.Key);
                                                            if (responce.Value != null)
                                                                Account.Instance.Info = responce.Value;
                                                            if (callbackOk != null)
                                                                callbackOk();
                                                        },
                                                        (responceFail) => {
                                                            if (calbackFail != null)
                                                                calbackFail(responceFail);
                                                        },
                                                        false,
                                                        ServerRequestType.Default);
    }

    /// <summary>
    /// Only the building id is sent, and the reply is applied to City and Account like every other
    /// call in this class.
    /// </summary>
    public static void CancelBuildUpgrade(int buildingId, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.CancelBuilding, "{\"buildingId\":" + buildingId.ToString() + "}",
                                                      (responceOk) =>
                                                      {
                                                            KeyValuePair<List<Building>, AccountInfo> responce = CityResponce.GetData(responceOk);
                                                            City.Instance.ApplyBuildings(responce.Key);
                                                            if (responce.Value != null)
                                                                Account.Instance.Info = responce.Value;
                                                            if (callbackOk != null)
                                                                callbackOk();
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
    /// This sends an empty body under the UseGodMode code and applies the returned buildings and
    /// account exactly as GetCity does.
    /// </summary>
    public static void UseGodMode(Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.UseGodMode, "{}",
                                                      (responceOk) =>
                                                      {
                                                            KeyValuePair<List<Building>, AccountInfo> responce = CityResponce.GetData(responceOk);
                                                            City.Instance.ApplyBuildings(responce.Key);
                                                            if (responce.Value != null)
                                                                Account.Instance.Info = responce.Value;
                                                            if (callbackOk != null)
                                                                callbackOk();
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
