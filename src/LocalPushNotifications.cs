/*
 * Schedules Android local notifications while the app is out of focus and withdraws them when it
 * returns. On Start, ids saved as JSON in PlayerPrefs are restored and cancelled, clearing what an
 * earlier session left. Losing focus runs InitAllNotifications, which checks each per-profile
 * toggle against game state and schedules at most one notification per category through a Java
 * class. Every scheduled id goes into the shared ids list, which is then saved under the
 * NotificationIds key. Regaining focus cancels each listed id and deletes the key.
 */
using System.Collections.Generic;
using UnityEngine;

public class LocalPushNotifications : MonoBehaviour
{

    /// <summary>
    /// Multiplying a value by 100 gives the id base that InitAllNotifications uses for that
    /// category, such as 100 for buildings and 800 for the season end.
    /// </summary>
    enum NotificationTypes
    {
        ConstructingBuilding = 1,
        GymingPet = 2,
        LearningAbility = 3,
        PetMaxHealth = 4,
        QuestInProgress = 5,
        NewQuest = 6,
        RestoreFights = 7,
        SeasonEnd = 8,
        SeasonStart = 9
    }
    /// <summary>
    /// Java class name handed to AndroidJavaObject whenever a notification is scheduled or
    /// cancelled.
    /// </summary>
    readonly string MainActivity = "welrevan.localnotification.MainActivity";
    /// <summary>
    /// Ids scheduled and not yet cancelled. InitNotification adds to it and CancelNotification
    /// removes from it.
    /// </summary>
    List<int> ids = new List<int>();
    readonly string NotificationIds = "NotificationIds";


    void Start()
    {
        if (PlayerPrefs.HasKey(NotificationIds))
        {
            // An empty stored string is skipped, so the list stays empty rather than being
            // decoded.
            string storedIds = PlayerPrefs.GetString(NotificationIds, string.Empty);
            if (storedIds != string.Empty)
            {
                ids = JsonParser.Decode<List<int>>(storedIds);
            }
        }

        // Cancels ids restored from the last session so that stale notifications do not fire while
        // the app is in use.
        CancelAllNotifications();
    }

    void OnApplicationFocus(bool focusStatus)
    {
        // Focus lost schedules; focus regained cancels, so notifications only appear while the
        // player is away.
        if (!focusStatus)
        {
            InitAllNotifications();
        }
        else
        {
            CancelAllNotifications();
        }
    }

    void InitAllNotifications()
    {
        if (Profile.ProfileManager.GetCurrentProfile().BuildingUpgrade)
        {
            foreach (Building B in City.Instance.BaseBuildings.Values)
            {
                // Unfinished building with a level above zero counts as an upgrade; the break
                // schedules only the first match. For building id 7 with 90 seconds left, the id
                // is 107 and the delay 90000 ms.
                if (!B.IsCompleted && B.Level > 0)
                {
                    InitNotification(100 + B.id, B.TimeToCompleteLong * 1000,
                                     LocalizationProvider.GetString(StringKey.NOTIFICATION_BUILDING_UPGRADE_FINISHED_TITLE),
                                     string.Format(LocalizationProvider.GetString(StringKey.NOTIFICATION_BUILDING_UPGRADE_FINISHED_BODY), B.Name));
                    break;
                }
            }
        }

        if (Profile.ProfileManager.GetCurrentProfile().BuildingConstructed)
        {
            foreach (Building B in City.Instance.BaseBuildings.Values)
            {
                // A level of zero marks first construction, which uses the same 100 id base as
                // upgrades.
                if (!B.IsCompleted && B.Level == 0)
                {
                    InitNotification(100 + B.id, B.TimeToCompleteLong * 1000,
                                     LocalizationProvider.GetString(StringKey.NOTIFICATION_BUILDING_CONSTRUCTION_FINISHED_TITLE),
                                     string.Format(LocalizationProvider.GetString(StringKey.NOTIFICATION_BUILDING_CONSTRUCTION_FINISHED_BODY), B.Name));
                    break;
                }
            }
        }

        if (Profile.ProfileManager.GetCurrentProfile().AbilityResearch)
        {
            foreach (BattleAbility ability in Account.Instance.AbilityList.Values)
            {
                if (!ability.IsCompleted)
                {
                    InitNotification(300 + ability.AbilityId, ability.SecondsLeft * 1000,
                                     LocalizationProvider.GetString(StringKey.NOTIFICATION_RESEARCH_FINISHED_TITLE),
                                     string.Format(LocalizationProvider.GetString(StringKey.NOTIFICATION_RESEARCH_FINISHED_BODY), ability.Name));
                    break;
                }
            }
        }

        if (Profile.ProfileManager.GetCurrentProfile().PetRestoresFullHp)
        {
            foreach (Pet pet in Account.Instance.Pets.Values)
            {
                // Any pet below max health qualifies, and only the first one found gets a
                // notification.
                if (pet.Stats.Health != pet.Stats.MaxHealth)
                {
                    InitNotification(400 + pet.PrefabId, pet.TimeToMaxHealth * 1000,
                                     LocalizationProvider.GetString(StringKey.NOTIFICATION_RESTORED_PET_HEALTH_TITLE),
                                     string.Format(LocalizationProvider.GetString(StringKey.NOTIFICATION_RESTORED_PET_HEALTH_BODY), pet.Name));
                    break;
                }
            }
        }

        if (Profile.ProfileManager.GetCurrentProfile().QuestCompletion)
        {
            foreach (KeyValuePair<string, Quest> obj in Account.Instance.AvaibleQuests)
            {
                // Only quests in the Late state are scheduled; timeLeft is cast to long before
                // scaling to milliseconds.
                if (obj.Value.State == QuestState.Late)
                {
                    InitNotification(500 + obj.Value.id, (long)obj.Value.timeLeft * 1000,
                                     LocalizationProvider.GetString(StringKey.NOTIFICATION_QUEST_COMPLETED_TITLE),
                                     string.Format(LocalizationProvider.GetString(StringKey.NOTIFICATION_QUEST_COMPLETED_BODY), obj.Value.Name));
                    break;
                }
            }
        }

        if (Profile.ProfileManager.GetCurrentProfile().NewQuestGenerated && Account.Instance.TimeLeftToNewQuest != 0)
        {
            // The time left is passed through without the 1000 factor used in the loops above.
            InitNotification(600, Account.Instance.TimeLeftToNewQuest,
                             LocalizationProvider.GetString(StringKey.NOTIFICATION_NEW_QUEST_GENERATED_TITLE),
                             LocalizationProvider.GetString(StringKey.NOTIFICATION_NEW_QUEST_GENERATED_BODY));
        }

        if (Profile.ProfileManager.GetCurrentProfile().BeastFightsRestored && Account.Instance.Info.TimeToFullRestoreBeastFight > 0)
        {
            InitNotification(700, Account.Instance.Info.TimeToFullRestoreBeastFight,
                             LocalizationProvider.GetString(StringKey.NOTIFICATION_BEAST_FIGHTS_RESTORED_TITLE),
                             LocalizationProvider.GetString(StringKey.NOTIFICATION_BEAST_FIGHTS_RESTORED_BODY));
        }

        // The season check also requires a live connection and no fight running in
        // BattleController.
        if (Profile.ProfileManager.GetCurrentProfile().SeasonEnded && ConnectionManager.Instance.ConnectionEstablished && BattleController.Instance.fight == null)
        {
            SeasonsProvider.Instance.ProvideSeasonsWithoutRequest(delegate(List<ActiveSeasonRecord> responce){
                if(SeasonsProvider.Instance.ClosestSeasonEnd() != null)
                {
                    // Milliseconds until the nearest season end, measured against local
                    // DateTime.Now. A value of zero or less means it has already passed, so
                    // nothing is scheduled.
                    long leftMiliseconds = (long)(SeasonsProvider.Instance.ClosestSeasonEnd().completedAt - System.DateTime.Now).TotalMilliseconds;

                    if(leftMiliseconds > 0)
                    {
                        InitNotification(800, leftMiliseconds,
                                         LocalizationProvider.GetString(StringKey.NOTIFICATION_SEASON_ENDED_TITLE),
                                         LocalizationProvider.GetString(StringKey.NOTIFICATION_SEASON_ENDED_BODY));
                    }
                }
            });
        }

        // Writes only when there are ids. An empty list leaves the key as it is, since Start and
        // regaining focus already delete it.
        if (ids.Count != 0)
        {
            string notificationIds = JsonParser.Encode(ids);
            PlayerPrefs.SetString(NotificationIds, notificationIds);
        }
    }



    void InitNotification(int id, long delay, string title, string content)
    {
        // A new Java object is built for every call, and the using block disposes it afterwards.
        using (AndroidJavaObject notifyObj = new AndroidJavaObject(MainActivity))
        {
            // Arguments go in this order: id, delay in milliseconds, title, body, then the two
            // icon resource names.
            notifyObj.Call("Init", id, delay, title, content, "app_icon", "small_icon");
            ids.Add(id);
        }
    }


    void CancelNotification(int id)
    {
        using (AndroidJavaObject notifyObj = new AndroidJavaObject(MainActivity))
        {
            notifyObj.Call("Cancel", id);
            ids.Remove(id);
        }
    }

    void CancelAllNotifications()
    {
        // Iterates backwards because CancelNotification removes each id from the list. A forward
        // index would skip the element after each removal.
        for (int i = ids.Count - 1; i >= 0; i--)
        {
            CancelNotification(ids[i]);
        }

        if (PlayerPrefs.HasKey(NotificationIds))
        {
            PlayerPrefs.DeleteKey(NotificationIds);
        }
    }
}
