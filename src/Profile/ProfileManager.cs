/*
 * Keeps a capped set of locally remembered accounts as Profile objects in a dictionary keyed by
 * account id. LitJson serialises the dictionary as one JSON string in PlayerPrefs, next to the id
 * of the current account. InitProfiles restores both at startup, and ProcessProfile records a
 * login by creating or refreshing an entry and making it current. Every change to local settings
 * or notification flags goes through the current profile and then calls SaveProfiles, which evicts
 * the least recently used entry once the store is full before writing. With no current profile,
 * the settings getters return defaults and their setters do nothing.
 */
using Facebook.Unity;
using Google;
using LitJson;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace Profile
{
    /// <summary>
    /// Its public fields and properties are what JsonMapper writes into the stored JSON. Members
    /// marked JsonIgnore are computed from the others and are left out.
    /// </summary>
    public class Profile
    {
        public LastLoginMethod lastLoginMethod;
        public DateTime lastUsedTime;
        public LocalSettings localSettings;

        /// <summary>
        /// The parameterless constructor lets JsonMapper rebuild profiles from the stored JSON.
        /// </summary>
        public Profile() { }

        public Profile(string id, string name, string nameTag, string token, bool isAdmin)
        {
            Id = id;
            Name = name;
            NameTag = nameTag;

            Email = string.Empty;
            Token = token;

            FbToken = string.Empty;
            FbName = string.Empty;

            GoogleToken = string.Empty;
            GoogleName = string.Empty;

            IsAdmin = isAdmin;
            lastLoginMethod = LastLoginMethod.Token;
            EmailVarificated = false;

            localSettings = new LocalSettings();
            // lastUsedTime is the key SaveProfiles uses to choose which profile to evict.
            lastUsedTime = DateTime.Now;
        }

        public string Id { get; set; }
        public string Name { get; set; }
        public string NameTag { get; set; }
        public string Email { get; set; }
        public string Token { get; set; }
        public string FbToken { get; set; }
        public string FbName { get; set; }
        public string GoogleToken { get; set; }
        public string GoogleName { get; set; }
        public bool IsAdmin { get; set; }

        public bool EmailVarificated { get; set; }

        public bool AllNotifications { get; set; }
        public bool BuildingConstructed { get; set; }
        public bool BuildingUpgrade { get; set; }
        public bool AbilityResearch { get; set; }
        public bool PetRestoresFullHp { get; set; }
        public bool QuestCompletion { get; set; }
        public bool NewQuestGenerated { get; set; }
        public bool BeastFightsRestored { get; set; }
        public bool SeasonEnded { get; set; }

        [JsonIgnore]
        public bool IsEmailLinked
        {
            get { return !string.IsNullOrEmpty(Email); }
        }

        [JsonIgnore]
        public bool IsFacebookLinked
        {
            get { return !string.IsNullOrEmpty(FbName); }
        }

        [JsonIgnore]
        public bool IsGoogleLinked
        {
            get { return !string.IsNullOrEmpty(GoogleName); }
        }

        /// <summary>
        /// This checks EmailVarificated rather than IsEmailLinked, so an email that is set but
        /// unverified does not count as a linked account.
        /// </summary>
        [JsonIgnore]
        public bool IsAccountLinked
        {
            get { return IsGoogleLinked || IsFacebookLinked || EmailVarificated; }
        }

        /// <summary>
        /// This refreshes lastUsedTime, so the profile becomes the least likely to be evicted on
        /// the next save.
        /// </summary>
        public void UpdateToken(string token, bool admin)
        {
            Token = token;
            IsAdmin = admin;
            lastUsedTime = DateTime.Now;
        }

        /// <summary>
        /// This does not touch EmailVarificated, so the account counts as linked only once that
        /// flag is set elsewhere.
        /// </summary>
        public void LinkEmail(string email)
        {
            Email = email;
            lastLoginMethod = LastLoginMethod.Email;
        }

        public void LinkFacebookToken(string token, string name)
        {
            FbToken = token;
            FbName = name;
            lastLoginMethod = LastLoginMethod.Facebook;
        }

        /// <summary>
        /// Resets lastLoginMethod to Token even when a Google link is still present.
        /// </summary>
        public void UnlinkFacebookToken()
        {
            FbToken = string.Empty;
            FbName = string.Empty;
            lastLoginMethod = LastLoginMethod.Token;
        }

        public void LinkGooglePlusToken(string token, string googleName)
        {
            GoogleToken = token;
            GoogleName = googleName;
            lastLoginMethod = LastLoginMethod.Google;
        }

        public void UnLinkGooglePlus()
        {
            GoogleToken = string.Empty;
            GoogleName = string.Empty;
            lastLoginMethod = LastLoginMethod.Token;
        }
    }

    public static class ProfileManager
    {
        /// <summary>
        /// Once the count reaches this value, each save removes one profile first, so at most four
        /// remain in what gets written.
        /// </summary>
        const int MAX_AMOUNT_OF_STORRED_ACCOUNTS = 5;

        private static readonly string CURRENT_PROFILE = "@#idCurrentProfileId";
        private static readonly string ALL_PROFILES = "@#allProfiles";
        private static readonly string CURRENT_PROFILE_FILE_NAME = "\\current.txt";
        private static readonly string ALL_PROFILES_FILE_NAME = "\\allProfiles.txt";

        private static Dictionary<string, Profile> profiles = new Dictionary<string, Profile>();
        private static string currentProfileId = string.Empty;

        /// <summary>
        /// Returns null when currentProfileId is missing from the dictionary, for example after
        /// Logout sets it to an empty string.
        /// </summary>
        private static Profile currentProfile
        {
            get
            {
                if (profiles != null && profiles.ContainsKey(currentProfileId))
                    return profiles[currentProfileId];
                else
                    return null;
            }
        }

        #region ProfilesState
        /// <summary>
        /// Must run before any profile lookup, because until then the dictionary is empty and every
        /// settings getter returns its default. If the current id key is absent,
        /// PlayerPrefs.GetString yields an empty string, so no profile is current.
        /// </summary>
        public static void InitProfiles()
        {
            if (PlayerPrefs.HasKey(ALL_PROFILES))
            {
                string allProfiles = PlayerPrefs.GetString(ALL_PROFILES);
                ProccessDataText(allProfiles, PlayerPrefs.GetString(CURRENT_PROFILE));
            }
            else
            {
                UnityEngine.Debug.Log("Profile data is empty");
                LocalizationProvider.SetDefaultLanguage();
            }
        }

        /// <summary>
        /// Returns an empty string when the file does not exist under persistentDataPath.
        /// </summary>
        private static string LoadFromFile(string fileName)
        {
            string result = string.Empty;
            string path = Application.persistentDataPath + "\\" + fileName;
            if (File.Exists(path))
            {
                using (StreamReader r = new StreamReader(path))
                {
                    result = r.ReadToEnd();
                }
            }
            return result;
        }

        private static void WriteToFile(string fileName, string text)
        {
            using (StreamWriter outputFile = new StreamWriter(Application.persistentDataPath + "\\" + fileName))
            {
                outputFile.WriteLine(text);
            }
        }

        /// <summary>
        /// Replaces the whole dictionary with the parsed JSON rather than merging into it.
        /// </summary>
        private static void ProccessDataText(string jsonToProcess, string profileId)
        {
            profiles = JsonMapper.ToObject<Dictionary<string, Profile>>(jsonToProcess);
            currentProfileId = profileId;
        }

        /// <summary>
        /// Eviction example with five stored profiles: the loop starts from the current time and
        /// keeps the entry with the strictly earliest lastUsedTime. That entry is removed and the
        /// other four are written. If no profile is older than now, the id stays empty, matches no
        /// key and nothing is removed.
        /// </summary>
        public static void SaveProfiles()
        {
            if (profiles.Count >= MAX_AMOUNT_OF_STORRED_ACCOUNTS)
            {
                string accountIdToRemove = string.Empty;
                DateTime lastUsedTime = DateTime.Now;
                foreach (var profile in profiles)
                {
                    if (profile.Value.lastUsedTime < lastUsedTime)
                    {
                        accountIdToRemove = profile.Key;
                        lastUsedTime = profile.Value.lastUsedTime;
                    }
                }
                profiles.Remove(accountIdToRemove);
            }

            string jsonToSave = JsonMapper.ToJson(profiles);

            // Both keys are written together so that the stored current id refers to a profile in
            // the same saved set. PlayerPrefs.Save then flushes them to disk.
            PlayerPrefs.SetString(ALL_PROFILES, jsonToSave);
            PlayerPrefs.SetString(CURRENT_PROFILE, currentProfileId);
            PlayerPrefs.Save();
        }
        #endregion

        #region ProfileOperations
        public static Profile GetCurrentProfile()
        {
            return currentProfile;
        }

        /// <summary>
        /// Only sets the key; it is flushed to disk by the next PlayerPrefs.Save, such as the one
        /// in SaveProfiles.
        /// </summary>
        public static void Logout()
        {
            currentProfileId = string.Empty;
            PlayerPrefs.SetString(CURRENT_PROFILE, currentProfileId);
        }

        /// <summary>
        /// The given id always becomes the current id, so the lookup that follows decides between
        /// creating a new profile and refreshing an existing one.
        /// </summary>
        public static Profile ProcessProfile(string name, string nameTag, string token, string id, bool isAdmin)
        {
            if (!currentProfileId.Equals(id))
                currentProfileId = id;

            if (string.IsNullOrEmpty(currentProfileId))
                profiles.Add(id, new Profile(id, name, nameTag, token, isAdmin));
            else
            {
                if (profiles.ContainsKey(currentProfileId))
                {
                    profiles[currentProfileId].UpdateToken(token, isAdmin);
                    // Language reads the refreshed profile's stored language, so a returning
                    // account gets its saved language back. A newly created profile does not apply
                    // a language here.
                    LocalizationProvider.CurrentLanguage = Language;
                }
                else
                    profiles.Add(id, new Profile(id, name, nameTag, token, isAdmin));
            }

            // The save can evict a profile, because the new entry is counted when checking the
            // cap.
            SaveProfiles();

            return currentProfile;
        }
        #endregion

        #region LocalSettings
        /// <summary>
        /// The getter returns full volume, 1, when there is no current profile. Setting a value
        /// without one is ignored and nothing is saved.
        /// </summary>
        public static float PlaySounds
        {
            get
            {
                if (currentProfile == null)
                    return 1;

                return currentProfile.localSettings.playSounds;
            }
            set
            {
                if (currentProfile == null)
                    return;

                currentProfile.localSettings.playSounds = value;
                SaveProfiles();
            }
        }

        public static float PlayEnviromentSounds
        {
            get
            {
                if (currentProfile == null)
                    return 1;

                return currentProfile.localSettings.playEnviromentSounds;
            }
            set
            {
                if (currentProfile == null)
                    return;

                currentProfile.localSettings.playEnviromentSounds = value;
                SaveProfiles();
                // The volume update comes after the save, so the provider sees the new value once
                // it is stored.
                EnviromentSoundProvider.Instance.UpdateVolume();
            }
        }

        /// <summary>
        /// Without a current profile the getter returns EN. ProcessProfile reads this getter to
        /// restore a returning account's language.
        /// </summary>
        public static LocalizationProvider.LanguageKey Language
        {
            get
            {
                if (currentProfile == null)
                    return LocalizationProvider.LanguageKey.EN;

                return currentProfile.localSettings.language;
            }
            set
            {
                if (currentProfile == null)
                    return;

                currentProfile.localSettings.language = value;
                SaveProfiles();
            }
        }

        /// <summary>
        /// Expects a current profile; unlike the settings above, there is no fallback when none is
        /// set.
        /// </summary>
        public static int PurchasesDone
        {
            get
            {
                return currentProfile.localSettings.purchaseNumber;
            }
            set
            {
                currentProfile.localSettings.purchaseNumber = value;
                SaveProfiles();
            }
        }
        #endregion

        /// <summary>
        /// Overwrites every notification flag at once and saves once, instead of saving after each
        /// flag.
        /// </summary>
        public static void UpdateNotifications(bool all, bool buildingUpgrade, bool buildingConstructed, bool abilityResearch, bool petRestoresFullHp, bool questCompletion,
            bool newQuestGenerated, bool beastFightsRestored, bool seasonEnded)
        {
            currentProfile.AllNotifications = all;
            currentProfile.BuildingUpgrade = buildingUpgrade;
            currentProfile.BuildingConstructed = buildingConstructed;
            currentProfile.AbilityResearch = abilityResearch;
            currentProfile.PetRestoresFullHp = petRestoresFullHp;
            currentProfile.QuestCompletion = questCompletion;
            currentProfile.NewQuestGenerated = newQuestGenerated;
            currentProfile.BeastFightsRestored = beastFightsRestored;
            currentProfile.SeasonEnded = seasonEnded;
            SaveProfiles();
        }
    }
}
