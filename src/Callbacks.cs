/*
 * Declares the delegate types that the management classes take as success and failure callbacks:
 * parameterless completion, bool and string results, the raw failure response, and typed
 * collections parsed from server replies.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Callbacks
{
    public delegate void EmptyCallback();
    public delegate void BoolCallback(bool responce);
    public delegate void StringCallback(string responce);
    /// <summary>
    /// The failure delegate that every request in the management classes accepts. BattleManagement
    /// feeds it ErrorResponce.GetData output, while the business and city classes pass the raw
    /// failure.
    /// </summary>
    public delegate void RawRespoceCallback(RawResponce responce);

    public delegate void AccountInfoCallback(AccountInfo responce);
    public delegate void CashPacksCallback(Dictionary<int, CashPack> responce);
    public delegate void PetsCallback(Dictionary<int, Pet> responce);
    public delegate void PetCallback(Pet responce);
    public delegate void CityCallback(List<Building> responce);

    public delegate void ConnectionListCallback(Dictionary<string, ConnectionRecord> effectsLeft);
    public delegate void AvaibleForRaidCallback(List<RaidPlayer> responce);
    /// <summary>
    /// Used by CheckAvailableForRaid, which delivers a map from string keys to bool flags.
    /// </summary>
    public delegate void CheckAvaibleForRaidCallback(Dictionary<string, bool> responce);

    public delegate void NewsListCallback(List<NewsArticle> responce);
    public delegate void FriendsCallback(List<Friend> responce);
    public delegate void FriendRequestsCallback(List<FriendRequest> responce);

    public delegate void LeaderboardsCallback(Dictionary<LeaderboardRecordType, List<LeaderboardRecord>> responce);

    public delegate void FightEffectsCallback(List<BattleEffect> effectsLeft);
    public delegate void TurnFightDataCallback(TurnFightData responce);
    public delegate void BattlePacksCallback(Dictionary<string, BattlePack> responce);

    public delegate void LogsCallback(List<FightLog> responce);

    public delegate void JackpotListCallback(List<JackpotRecord> responce);

    public delegate void SeasonsListCallback(List<ActiveSeasonRecord> responce);
    public delegate void PurchasesListCallback(List<PurchaseRecord> responce);
}
