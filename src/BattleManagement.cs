/*
 * Builds JSON request bodies for arena matchmaking, turn actions, raids and beast fights. Each
 * body goes to the shared ConnectionManager.Instance.SendMessageToServer along with a success
 * lambda and a failure lambda. Every failure lambda converts the failure with
 * ErrorResponce.GetData before it reaches the caller's RawRespoceCallback. Every callback is
 * null-checked, so a caller may pass null to ignore an outcome. Joining, confirming, connecting to
 * and leaving the arena are tagged ServerRequestType.Arena, while turn actions, raids and beast
 * fights use ServerRequestType.Fight. Manual raid and beast starts parse a fight id from the reply
 * and hand it back as a string, while their AI variants only signal completion.
 */
using System.Collections.Generic;
using UnityEngine;

public static class BattleManagement
{
    /// <summary>
    /// The request is collected into a dictionary that JsonParser.Encode turns into the body. The
    /// pet and battlepack lists go in as given, and autoFight becomes the useAI flag, so
    /// SearchOponentAutofight is this same call with true.
    /// </summary>
    public static void SearchOponent(List<string> petIds, List<int> battlepackIds, string opponentId, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback calbackFail, bool autoFight = false)
    {
        Dictionary<string, object> body = new Dictionary<string, object>();
        body.Add("petIds", petIds);
        body.Add("battlepackIds", battlepackIds);
        body.Add("useAI", autoFight);
        // opponentId is added only when non-null, so a null leaves the key out entirely instead of
        // sending a null value. For example, petIds [p1], battlepackIds [4] and no opponent
        // produce a body with just petIds, battlepackIds and useAI.
        if (opponentId != null)
            body.Add("opponentId", opponentId);
        string bodyJson = JsonParser.Encode(body);
        // ClearQueue is invoked on the connection singleton right before the join request is sent.
        // LeaveArena, StartRaid and StarAutoRaid keep the same order, while the other requests in
        // this class send without it.
        ConnectionManager.Instance.ClearQueue();
        // The success payload is discarded; only completion is reported to the caller. The false
        // argument and ServerRequestType.Arena are passed straight through to SendMessageToServer.
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.JoinArena,
                                                       bodyJson,
                                                       (responceOk) => {
                                                           if (callbackOk != null)
                                                               callbackOk();
                                                       },
                                                       (responceFail) => {
                                                           // The failure is converted by ErrorResponce.GetData
                                                           // before it reaches the caller. The business and
                                                           // city classes forward the raw failure unchanged
                                                           // instead.
                                                           if (calbackFail != null)
                                                               calbackFail(ErrorResponce.GetData(responceFail));
                                                       },
                                                       false,
                                                       ServerRequestType.Arena);
    }

    /// <summary>
    /// recordId is sent under the key entryId, encoded through the same dictionary path as
    /// SearchOponent. For example, recordId r7 gives a body whose single key entryId holds r7. No
    /// ClearQueue call precedes this send.
    /// </summary>
    public static void ConfirmArenaMatch(string recordId, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback callbackFail)
    {
        Dictionary<string, object> body = new Dictionary<string, object>();
        body.Add("entryId", recordId);
        string bodyJson = JsonParser.Encode(body);
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.ConfirmArenaMatch,
                                                       bodyJson,
                                                       (responceOk) => {
                                                           if (callbackOk != null)
                                                               callbackOk();
                                                       },
                                                       (responceFail) => {
                                                           if (callbackFail != null)
                                                               callbackFail(ErrorResponce.GetData(responceFail));
                                                       },
                                                       false,
                                                       ServerRequestType.Arena);
    }

    /// <summary>
    /// This wrapper forwards every argument to SearchOponent with autoFight fixed to true, so the
    /// join body always carries useAI true.
    /// </summary>
    public static void SearchOponentAutofight(List<string> petId, List<int> battlepackIds, string opponentId, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        SearchOponent(petId, battlepackIds, opponentId, callbackOk, calbackFail, true);
    }

    /// <summary>
    /// The body is built by string concatenation rather than JsonParser, with fightId wrapped in
    /// quotes under the key fid. For example, fightId f1 gives {"fid":"f1"}.
    /// </summary>
    public static void ConnectToFight(string fightId, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.ConnectToFight,
                                                       "{\"fid\":\"" + fightId +"\"}",
                                                       (responceOk) => {
                                                           if (callbackOk != null)
                                                               callbackOk();
                                                       },
                                                       (responceFail) => {
                                                            if (calbackFail != null)
                                                               calbackFail(ErrorResponce.GetData(responceFail));
                                                       },
                                                       false,
                                                       ServerRequestType.Arena);
    }

    /// <summary>
    /// abilityMetaId is appended without quotes, so it goes out as a JSON number; for example, 12
    /// yields {"abilityMetaId":12}. The request is tagged Fight, and a success reply returns no
    /// data to the caller.
    /// </summary>
    public static void Attack(int abilityMetaId, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.Attack,
                                                       "{\"abilityMetaId\":" + abilityMetaId + "}",
                                                       (responceOk) => {
                                                           if (callbackOk != null)
                                                               callbackOk();
                                                       },
                                                       (responceFail) => {
                                                            if (calbackFail != null)
                                                               calbackFail(ErrorResponce.GetData(responceFail));
                                                       },
                                                       false,
                                                       ServerRequestType.Fight);
    }

    /// <summary>
    /// Only the SkipTurn code is sent, with an empty JSON object as body, and success is reported
    /// as plain completion.
    /// </summary>
    public static void SkipTurn(Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.SkipTurn,
                                                       "{}",
                                                       (responceOk) => {
                                                           if (callbackOk != null)
                                                               callbackOk();
                                                       },
                                                       (responceFail) => {
                                                            if (calbackFail != null)
                                                               calbackFail(ErrorResponce.GetData(responceFail));
                                                       },
                                                       false,
                                                       ServerRequestType.Fight);
    }

    /// <summary>
    /// This has the same shape as SkipTurn, except that the fourth argument to SendMessageToServer
    /// is the literal true here, where the other fight actions pass false.
    /// </summary>
    public static void GiveUp(Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.GiveUp,
                                                       "{}",
                                                       (responceOk) => {
                                                           if (callbackOk != null)
                                                               callbackOk();
                                                       },
                                                       (responceFail) => {
                                                            if (calbackFail != null)
                                                               calbackFail(ErrorResponce.GetData(responceFail));
                                                       },
                                                       true,
                                                       ServerRequestType.Fight);
    }

    /// <summary>
    /// asFirst defaults to false and is forwarded as the fourth argument of SendMessageToServer, so
    /// callers choose the value that the other methods fix. ClearQueue again runs before the send.
    /// </summary>
    public static void LeaveArena(Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback calbackFail, bool asFirst = false)
    {
        ConnectionManager.Instance.ClearQueue();
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.LeaveArena,
                                                       "{}",
                                                       (responceOk) => {
                                                           if (callbackOk != null)
                                                               callbackOk();
                                                       },
                                                       (responceFail) => {
                                                            if (calbackFail != null)
                                                               calbackFail(ErrorResponce.GetData(responceFail));
                                                       },
                                                       asFirst,
                                                       ServerRequestType.Arena);
    }

    /// <summary>
    /// seenIds is serialized with LitJson's JsonMapper into a JSON array nested under seen. For
    /// example, ids a and b give {"seen":["a","b"]}, and an empty list gives {"seen":[]}.
    /// </summary>
    public static void GetPlayersForRaid(List<string> seenIds, Callbacks.AvaibleForRaidCallback callbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.BrowseAccoutnsForRaid,
                                                       "{\"seen\":" + LitJson.JsonMapper.ToJson(seenIds) +"}",
                                                       (responceOk) => {
                                                           // The reply is parsed into RaidPlayer records before
                                                           // the null check, so parsing runs even when no
                                                           // success callback was supplied.
                                                           List<RaidPlayer> responce = RaidPlayersResponce.GetData(responceOk);
                                                           if (callbackOk != null)
                                                               callbackOk(responce);
                                                       },
                                                       (responceFail) => {
                                                            if (calbackFail != null)
                                                               calbackFail(ErrorResponce.GetData(responceFail));
                                                       },
                                                       false,
                                                       ServerRequestType.Fight);
    }

    /// <summary>
    /// petId and oponentId are quoted under the keys petId and opponent, with useAI fixed to false.
    /// For example, pet p1 against o2 sends {"petId":"p1","opponent":"o2", "useAI": false}. The
    /// queue is cleared first, as in StarAutoRaid.
    /// </summary>
    public static void StartRaid(string petId, string oponentId, Callbacks.StringCallback callbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.ClearQueue();
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.StartRaid,
                                                       "{\"petId\":\""+petId+"\",\"opponent\":\""+ oponentId + "\", \"useAI\": false}",
                                                       (responceOk) => {
                                                           // ParseFightId reads the fight id from the reply's
                                                           // Message, and that string is what the
                                                           // StringCallback receives. This is how the caller
                                                           // learns which fight was started; StarAutoRaid skips
                                                           // this parse.
                                                           string responce = ServerResponceDeserializing.ParseFightId(responceOk.Message);
                                                           if (callbackOk != null)
                                                               callbackOk(responce);
                                                       },
                                                       (responceFail) => {
                                                            if (calbackFail != null)
                                                               calbackFail(ErrorResponce.GetData(responceFail));
                                                       },
                                                       false,
                                                       ServerRequestType.Fight);
    }   
    /// <summary>
    /// The ids list is placed under accountIds and encoded with JsonParser, the same way
    /// SearchOponent builds its body.
    /// </summary>
    public static void CheckAvailableForRaid(List<string> ids, Callbacks.CheckAvaibleForRaidCallback callbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        Dictionary<string, object> body = new Dictionary<string, object>();
        body.Add("accountIds", ids);
        string bodyJson = JsonParser.Encode(body);
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.CheckRaidPlayer,
                                                       bodyJson,
                                                       (responceOk) => {
                                                           // CheckAvaibleForRaidResponce turns the reply into a
                                                           // map from string keys to availability flags, before
                                                           // the callback is checked.
                                                           Dictionary<string, bool> responce = CheckAvaibleForRaidResponce.GetData(responceOk);
                                                           if (callbackOk != null)
                                                               callbackOk(responce);
                                                       },
                                                       (responceFail) => {
                                                            if (calbackFail != null)
                                                               calbackFail(ErrorResponce.GetData(responceFail));
                                                       },
                                                       false,
                                                       ServerRequestType.Fight);
    }

    /// <summary>
    /// This uses the same request code and body as StartRaid but sets useAI to true. The success
    /// reply is not parsed, so the caller only learns that the request completed.
    /// </summary>
    public static void StarAutoRaid(string petId, string oponentId, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.ClearQueue();
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.StartRaid,
                                                       "{\"petId\":\"" + petId + "\",\"opponent\":\"" + oponentId + "\", \"useAI\": true}",
                                                       (responceOk) => {
                                                            if (callbackOk != null)
                                                               callbackOk();
                                                       },
                                                       (responceFail) => {
                                                            if (calbackFail != null)
                                                               calbackFail(ErrorResponce.GetData(responceFail));
                                                       },
                                                       false,
                                                       ServerRequestType.Fight);
    }

    /// <summary>
    /// chapter and chapterBeast are converted with ToString and inserted unquoted as JSON numbers.
    /// For example, pet p1, chapter 2, beast 5 sends {"petId": "p1", "chapter": 2, "chapterBeast":
    /// 5, "useAI": false}. Unlike the raid starts, no ClearQueue call precedes this send.
    /// </summary>
    public static void StartBeastsFight(string petId, int chapter, int chapterBeast, Callbacks.StringCallback callbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.StartBeastsFight,
                                                       "{\"petId\": \"" + petId + "\", \"chapter\": " + chapter.ToString() + ", \"chapterBeast\": " + chapterBeast.ToString() + ", \"useAI\": false}",
                                                       (responceOk) =>
                                                       {
                                                           // As in StartRaid, the fight id parsed from the
                                                           // reply Message is passed to the StringCallback.
                                                           string responce = ServerResponceDeserializing.ParseFightId(responceOk.Message);
                                                           if (callbackOk != null)
                                                               callbackOk(responce);
                                                       },
                                                       (responceFail) =>
                                                       {
                                                            if (calbackFail != null)
                                                               calbackFail(ErrorResponce.GetData(responceFail));
                                                       },
                                                       false,
                                                       ServerRequestType.Fight);
    }

    /// <summary>
    /// This is the AI counterpart of StartBeastsFight: the body is identical apart from useAI true,
    /// and the success reply is used only to signal completion.
    /// </summary>
    public static void StartAutoBeastsFight(string petId, int chapter, int chapterBeast, Callbacks.EmptyCallback callbackOk, Callbacks.RawRespoceCallback calbackFail)
    {
        ConnectionManager.Instance.SendMessageToServer(ServerRequestsCodes.StartBeastsFight,
                                                       "{\"petId\": \"" + petId + "\", \"chapter\": " + chapter.ToString() + ", \"chapterBeast\": " + chapterBeast.ToString() + ", \"useAI\": true}",
                                                       (responceOk) =>
                                                       {
                                                            if (callbackOk != null)
                                                                callbackOk();
                                                       },
                                                       (responceFail) =>
                                                       {
                                                            if (calbackFail != null)
                                                               calbackFail(ErrorResponce.GetData(responceFail));
                                                       },
                                                       false,
                                                       ServerRequestType.Fight);
    }
}
