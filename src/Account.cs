/*
 * Holds the signed-in player's state as one lazily created instance, with most properties reading
 * and writing fields of a single AccountInfo object that the Info setter can replace as a whole.
 * Sign-in, sign-up, linking and unlinking all go through UserManagement calls and share one pair
 * of login response handlers and a set of link handlers. When no connection exists, the pending
 * sign-in is stored in onConnected and ConnectionManager is asked to open a connection; both login
 * handlers clear onConnected again. AccountError.errorType is set before each request so that
 * failure handlers can show the matching message through AccountError.GetError. Arena subscription
 * state (SubscribedPets, SubscribedBattlepacks, IsSubscribeActive) is filtered against owned pets
 * and battle packs, and it can be saved when a search is aborted and restored later by
 * ContinueSubscribeSearch.
 */
using System;
using System.Collections.Generic;
using Facebook.Unity;
using Profile;
using UnityEngine;

public class Account
{
    #region Fields

    /// <summary>
    /// Backing field for Instance, created on first access.
    /// </summary>
    private static Account instance;
    public DateTime QuestsWillBeAvaibleIn = TimeUtil.Now;
    public Dictionary<string, Quest> AvaibleQuests = new Dictionary<string, Quest>();
    public Dictionary<string, bool> QuestsRewards = new Dictionary<string, bool>();
    /// <summary>
    /// Backing store for most properties below; the constructor creates an empty one, and the Info
    /// setter replaces it.
    /// </summary>
    private AccountInfo info;

    /// <summary>
    /// Pairs of (chapter, position); KeyValuePair&lt;int,int&gt; compares by Key and Value, so
    /// Contains and Remove match by value and not by reference.
    /// </summary>
    private List<KeyValuePair<int, int>> autoFightBeasts = new List<KeyValuePair<int, int>>();

    /// <summary>
    /// Raised by UpdateAccountView, which runs whenever Info is assigned, but only while info is
    /// non-null.
    /// </summary>
    public System.Action AccountUpdated;   

    public bool UserLogedIn;

    public List<Pet> SubscribedPets = new List<Pet>();
    public List<int> SubscribedBattlepacks = new List<int>();
    /// <summary>
    /// Raised near the end of OnLoginResponseOk, after tutorial state, panels and the first pet
    /// purchase have been handled.
    /// </summary>
    public System.Action AccountLogedIn;
    /// <summary>
    /// The pending action for a sign-in that is waiting on a connection; Login clears it first, and
    /// both login response handlers reset it to null.
    /// </summary>
    public System.Action onConnected;
    /// <summary>
    /// Raised by the IsSubscribeActive setter on every assignment, even when the value does not
    /// change.
    /// </summary>
    public System.Action SubscribeChanged;
    private bool isSubscribeActive;
    /// <summary>
    /// Set when the player confirms aborting an active search in AbortSubscribeSearchPopup;
    /// ContinueSubscribeSearch consumes it and resets it.
    /// </summary>
    private bool continueSubscribe;
    private bool opponentReady;

    public bool Raided
    {
        get { return info.raided; }
        set { info.raided = value; }
    }

    public long TimeLeftToNewQuest;

    private List<int> receivedAchievementsIds = new List<int>();

    /// <summary>
    /// Copies of the subscription lists taken before AbortSubscribeSearch clears the live lists;
    /// ContinueSubscribeSearch assigns them back.
    /// </summary>
    private List<Pet> petsForContinueSubscribe;
    private List<int> battlepacksForContinueSubscribe;
    /// <summary>
    /// Set from Info.lastAction in OnLoginResponseOk.
    /// </summary>
    private DateTime signInTime;
    
    #endregion

    /// <summary>
    /// Starts with an empty AccountInfo, so the forwarding properties have an object to read before
    /// any server data arrives.
    /// </summary>
    public Account()
    {
        info = new AccountInfo();
    }

    #region Proporties

    public static Account Instance
    {
        get
        {
            if (instance == null)
                instance = new Account();

            return instance;
        }
    }


    public AccountInfo Info
    {
        get { return info; }
        // Assigning a new info calls UpdateAccountView, which logs the ID and raises
        // AccountUpdated.
        set
        {
            info = value;
            UpdateAccountView();
        }
    }

    public bool ContinueSubscribe
    {
        get { return this.continueSubscribe; }
        set { this.continueSubscribe = value; }
    }

    public bool IsSubscribeActive
    {
        get { return this.isSubscribeActive; }
        // Every write notifies SubscribeChanged listeners, including the writes made in Logout,
        // AbortSubscribeSearch and CheckPets.
        set {
            this.isSubscribeActive = value;
            if (SubscribeChanged != null)
            {
                SubscribeChanged();
            }
        }
    }

    public bool OpponentReady
    {
        get
        {
            return this.opponentReady;
        }
        set
        {
            this.opponentReady = value;
        }
    }
    public ClientData ClientData
    {
        // The getter goes through Info and the setter through info, but both touch the same field.
        get { return Info.clientData; }
        set { info.clientData = value; }
    }

    public string ID
    {
        get { return info.id; }
        set { info.id = value; }
    }

    [Obsolete("Use NameAndTag instead.")]
    public string Name
    {
        get { return info.name; }
        set { info.name = value; }
    }

    public string Tag
    {
        get { return Info.nameTag; } 
    }
    
    public string NameAndTag
    {
        // Joins name and tag with a hyphen, for example name "Fox" and tag "42" give "Fox-42"; it
        // reads through the obsolete Name property.
        get { return string.Format("{0}-{1}", Name, Tag); }
    }

    public bool SearchFriendFight
    {
        get { return info.searchFriendFight; }
        set { info.searchFriendFight = value; }
    }

    public string CountryIso
    {
        get { return info.countryIso; }
        set { info.countryIso = value; }
    }

    public string InviterId
    {
        get { return Info.inviterId; }
    }

    [Obsolete("Use InviterNameAndTag instead.")]
    public string InviterName
    {
        get { return Info.inviterName; }
    }

    public string InviterTag
    {
        get { return Info.inviterTag; }
    }

    public string InviterNameAndTag
    {
        get
        {
            // Only the inviter name is checked, so an inviter with a name but an empty tag gives
            // "name-" with a trailing hyphen.
            if (string.IsNullOrEmpty(Info.inviterName))
                return string.Empty;

            return string.Format("{0}-{1}", InviterName, InviterTag);
        }
    }

    public Cash Cash
    {
        get { return info.cash; }
        set { info.cash = value; }
    }

    public int Donations
    {
        get { return info.donations; }
    }

    public int Xp
    {
        get { return info.xp; }
        set { info.xp = value; }
    }

    public int Level
    {
        // The player level is the level of the Artifactarium base building, or 1 while that
        // building is not in City.Instance.BaseBuildings.
        get
        {
            if (City.Instance.BaseBuildings.ContainsKey((int) BaseBuildingID.Artifactarium))
            {
                return City.Instance.BaseBuildings[(int)BaseBuildingID.Artifactarium].Level;
            }

            return 1;
        }
    }

    public string FightId
    {
        get { return info.fightId; }
        set { info.fightId = value; }
    }

    /// <summary>
    /// Current player achievements
    /// </summary>
    public Dictionary<int, Achievement> AchievementProgress
    {
        get { return Info.achievementProgress; }
    }

    public int AchievementCount
    {
        get
        {
            // Counts only entries whose IsFriendAchievement is false.
            var normalAchievementCount = 0;
            foreach (var pair in AchievementProgress)
            {
                if (!pair.Value.IsFriendAchievement)
                {
                    normalAchievementCount++;
                }
            }
            return normalAchievementCount;
        }
    }

    public Dictionary<int, Achievement> FriendAchievementProgress
    {
        get
        {
            // A new dictionary is built on every read, so adding or removing keys in it does not
            // change AchievementProgress.
            var friendAchievements = new Dictionary<int, Achievement>();
            foreach (var pair in AchievementProgress)
            {
                if (pair.Value.IsFriendAchievement) {
                    friendAchievements.Add(pair.Key, pair.Value);
                }
            }
            return friendAchievements;
        }
    }

    public int MaxAchievementPoints
    {
        get
        {
            // Adds Points over non-friend achievements only; for example, normal ones worth 10 and
            // 25 plus a friend one worth 5 give 35.
            var sumPoints = 0;
            foreach (var pair in AchievementProgress)
            {
                if (!pair.Value.IsFriendAchievement)
                {
                    sumPoints = sumPoints + pair.Value.Points;
                }
            }
            return sumPoints;
        }
    }

    public List<int> SeenPetPrefabs
    {
        get
        {
            // Shop pet prefab ids come first, then the player's own seen prefabs; duplicates are
            // kept.
            var result = new List<int>();

            foreach (var pet in SettingsProvider.Instance.ShopPets.Values)
            {
                result.Add(pet.PrefabId);
            }

            result.AddRange(Info.seenPetPrefabs);
            return result;
        }
    }

    public int AchievementPoints
    {
        get { return Info.achievementPoints; }
    }


    public Dictionary<string, Pet> Pets
    {
        get { return info.pets; }
        set { info.pets = value; }
    }

    public List<string> GuardianPetsIds
    {
        get { return info.cityGuardPetIds; }
        set { info.cityGuardPetIds = value; }
    }

    public List<Pet> CityGuardianPets
    {
        get
        {
            // Looks up each guardian id in Pets in list order; an id that Pets does not contain
            // makes the dictionary indexer throw KeyNotFoundException.
            var result = new List<Pet>();
            foreach (var id in GuardianPetsIds)
            {
                result.Add(Pets[id]);
            }
            return result;
        }
    }

    public Dictionary<int, BattleAbility> AbilityList
    {
        get { return info.abilities; }
        set { info.abilities = value; }
    }

    public Dictionary<string, BattlePack> BattlePacks
    {
        get { return info.battlePacks; }
        set { info.battlePacks = value; }
    }

    public DateTime SignInTime
    {
        get
        {
            return this.signInTime;
        }
        set
        {
            this.signInTime = value;
        }
    }


    #endregion

    #region Login

    /// <summary>
    /// Entry point for token sign-in; it may run twice when it has to wait for a connection,
    /// because it stores itself in onConnected.
    /// </summary>
    public void Login()
    {
        // Profiles must be loaded before GetCurrentProfile is consulted below.
        ProfileManager.InitProfiles();
        onConnected = null;

        if (ProfileManager.GetCurrentProfile() == null)
        {
            #region Connected and no profile

            // With no profile while the offline tutorial is running, it resumes the tutorial once,
            // clears the callback so it cannot run twice, and returns without connecting.
            if (TutorialManager.Instance != null && TutorialManager.Instance.TutorialOfflineInProcess())
            {
                if (TutorialManager.Instance.ContinueTutorial != null)
                {
                    TutorialManager.Instance.ContinueTutorial();
                    TutorialManager.Instance.ContinueTutorial = null;
                }

                return;
            }

            #endregion
        }
        else
        {
            // With a stored profile, any pending tutorial continuation is discarded;
            // TutorialManager.Instance is not null-checked on this branch.
            if (TutorialManager.Instance.ContinueTutorial != null)
            {
                TutorialManager.Instance.ContinueTutorial = null;
            }
        }

        // Without a connection, the whole Login method is stored for replay and the method
        // returns; the profile checks above run again on that second pass.
        if (!ConnectionManager.Instance.ConnectionEstablished)
        {
            onConnected = Login;
            ConnectionManager.Instance.CreateConnection();
            return;
        }

        // Profile check after connecting: no profile sends the player to the start popup,
        // otherwise the saved token is used to sign in.
        if (ProfileManager.GetCurrentProfile() == null)
        {
            Logger.Log(LogMode.Warning, LoggerLogType.Account, "No access token");
            ShowStartPanel();
        }
        else
        {
            UserManagement.SignInWithToken(ProfileManager.GetCurrentProfile().Token, OnLoginResponseOk,
                OnLoginResponseFail);
        }
    }

    /// <summary>
    /// The error type is set before each SignInWithEmail call so that an unmapped failure code in
    /// OnLoginResponseFail shows the email login error text.
    /// </summary>
    public void LoginWithEmail(string email, string password)
    {
        if (!ConnectionManager.Instance.ConnectionEstablished)
        {
            onConnected = () =>
            {
                AccountError.errorType = AccountError.ErrorType.LoginEmailError;
                UserManagement.SignInWithEmail(email, password, OnLoginResponseOk, OnLoginResponseFail);
            };
            ConnectionManager.Instance.CreateConnection();
        }
        else
        {
            AccountError.errorType = AccountError.ErrorType.LoginEmailError;
            UserManagement.SignInWithEmail(email, password, OnLoginResponseOk, OnLoginResponseFail);
        }
    }

    /// <summary>
    /// Same flow as LoginWithEmail, with the Facebook token, name and error type.
    /// </summary>
    public void LoginWithFacebook(string token, string name)
    {
        if (!ConnectionManager.Instance.ConnectionEstablished)
        {
            onConnected = () =>
            {
                AccountError.errorType = AccountError.ErrorType.LoginFacebookError;
                UserManagement.SignInWithFB(token, name, OnLoginResponseOk, OnLoginResponseFail);
            };
            ConnectionManager.Instance.CreateConnection();
        }
        else
        {
            AccountError.errorType = AccountError.ErrorType.LoginFacebookError;
            UserManagement.SignInWithFB(token, name, OnLoginResponseOk, OnLoginResponseFail);
        }
    }

    /// <summary>
    /// Same flow as LoginWithEmail, using the Google token, an empty name and the Google error
    /// type.
    /// </summary>
    public void LoginWithGooglePlus(string token)
    {
        if (!ConnectionManager.Instance.ConnectionEstablished)
        {
            onConnected = () =>
            {
                AccountError.errorType = AccountError.ErrorType.LoginGoogleError;
                UserManagement.SignInWithGPlus(token, string.Empty, OnLoginResponseOk, OnLoginResponseFail);
            };
            ConnectionManager.Instance.CreateConnection();
        }
        else
        {
            AccountError.errorType = AccountError.ErrorType.LoginGoogleError;
            UserManagement.SignInWithGPlus(token, string.Empty, OnLoginResponseOk, OnLoginResponseFail);
        }
    }

    #endregion

    #region Linking

    /// <summary>
    /// Sets the error type first so that OnLinkEmailResponseFail shows the email link message.
    /// </summary>
    public void LinkAccountWithEmail(string email, string password)
    {
        AccountError.errorType = AccountError.ErrorType.LinkEmailError;
        UserManagement.LinkEmail(email, password, OnLinkEmailResponseOk, OnLinkEmailResponseFail);
    }

    public void LinkAccountWithFacebook(string token, string name, Action onComplete)
    {
        AccountError.errorType = AccountError.ErrorType.LinkFacebookError;
        // onComplete runs only on success, after OnLinkFacebookResponseOk; on failure only
        // OnLinkFacebookResponseFail runs.
        UserManagement.LinkFB(token, name, () =>
        {
            OnLinkFacebookResponseOk();

            if (onComplete != null)
            {
                onComplete();
            }
        }, OnLinkFacebookResponseFail);
    }

    public void LinkAccountWithGooglePlus(string token, string name)
    {
        AccountError.errorType = AccountError.ErrorType.LinkGoogleError;
        UserManagement.LinkGPlus(token, name, OnLinkGoogleResponseOk, OnLinkGoogleResponseFail);
    }

    /// <summary>
    /// Unlinking does not set AccountError.errorType; its failure handlers show reason.Message
    /// instead.
    /// </summary>
    public void UnLinkFacebookAccount()
    {
        UserManagement.UnLinkFB(OnUnLinkFacebookResponseOk, OnUnLinkFacebookResponseFail);
    }

    public void UnLinkGoogleAccount()
    {
        UserManagement.UnLinkGPlus(OnUnLinkGoogleResponseOk, OnUnLinkGoogleResponseFail);
    }

    #endregion

    public void SetTutorialStep(int step)
    {
        // Changes the local ClientData first and then sends the whole object; there is no success
        // callback, and errors go to MainController.RequestErrorHappened.
        this.ClientData.TutorialState = step;
        UserManagement.SetClientData(this.ClientData, null, MainController.Instance.RequestErrorHappened);
    }

    public void SetUnlockedBattleType(UnlockedItem unlocked, int step)
    {
        // None returns before anything is saved; any other value, including ones other than Arena
        // or Raid, still updates TutorialState and sends ClientData.
        if (unlocked == UnlockedItem.None)
            return;
        switch (unlocked)
        {
            case UnlockedItem.Arena:
                this.ClientData.ArenaUnlocked = true;
                break;
            case UnlockedItem.Raid:
                this.ClientData.RaidUnlocked = true;
                break;
        }
        this.ClientData.TutorialState = step;
        UserManagement.SetClientData(this.ClientData, null, MainController.Instance.RequestErrorHappened);
    }

    public void SetClientData(ClientData data)
    {
        // Replaces the local copy before sending it, so the local value changes even if the
        // request later fails.
        this.ClientData = data;
        UserManagement.SetClientData(data, null, MainController.Instance.RequestErrorHappened);
    }

    /// <summary>
    /// Shows a name-input popup; on Ok it signs up with the entered name, and Cancel does nothing.
    /// </summary>
    public BasePanel LogInPanel(System.Action signUp = null)
    {
        return MainController.Instance.ShowInputNamePopup(LocalizationProvider.GetString(StringKey.LOG_IN_PANEL_LOGIN),
            LocalizationProvider.GetString(StringKey.LOG_IN_PANEL_ENTER_NAME),
            LocalizationProvider.GetString(StringKey.CHANGE_PET_NAME_INFO),
            (string usrname) =>
            {
                // Both branches run the same sign-up chain: OnLoginResponseOk, then the optional
                // signUp callback, then a referral popup whose closing triggers
                // TutorialEndAchievement.
                if (!ConnectionManager.Instance.ConnectionEstablished)
                {
                    // The sign-up is deferred through onConnected while no connection exists.
                    onConnected = () =>
                    {
                        UserManagement.SignUp(usrname, () =>
                        {
                            OnLoginResponseOk();
                            if (signUp != null)
                                signUp();
                            ScreenController.Instance.Show<EnterReferralIdPopup>(false).AddCloseActions(() =>
                                {
                                    UserManagement.TutorialEndAchievement();
                                });
                        }, OnLoginResponseFail);
                    };
                    ConnectionManager.Instance.CreateConnection();
                }
                else
                {
                    UserManagement.SignUp(usrname, () =>
                        {
                            OnLoginResponseOk();
                            if (signUp != null)
                                signUp();
                            ScreenController.Instance.Show<EnterReferralIdPopup>(false).AddCloseActions(() =>
                                {
                                    UserManagement.TutorialEndAchievement();
                                });
                        }, OnLoginResponseFail);
                }
            }, "Ok", () =>
            {
            }, "Cancel");
    }

    public void ShowStartPanel()
    {
        ScreenController.Instance.Show<StartPopup>();
    }

    public void UpdateAccountView()
    {
        // Save only writes a log line, so this in effect only notifies AccountUpdated listeners.
        Save();

        if (info != null && AccountUpdated != null)
        {
            AccountUpdated();
        }
    }

    public void Reload(Callbacks.EmptyCallback callback = null)
    {
        // While the offline tutorial is running, nothing is requested and the callback is never
        // invoked.
        if (TutorialManager.Instance != null && TutorialManager.Instance.TutorialOfflineInProcess())
        {
            return;
        }

        UserManagement.AccountPreview(callback);
    }

    public void Logout()
    {
        // Clearing the subscription first raises SubscribeChanged before the rest of the logout.
        IsSubscribeActive = false;
        
        // Also clears the friends list, even when Facebook was not logged in.
        LogoutFromFacebook();

        LocalizationProvider.SetDefaultLanguage();

        // Local profile logout comes before Save and before the server logout, which is sent
        // without a callback.
        ProfileManager.Logout();
        Save();
        UserManagement.Logout(null);
        
        // Tutorial state and async response registration are reset last.
        TutorialManager.Instance.ResetTutorialState();
        MainController.Instance.UnRegisterAsynkResponce();
    }

    public void Save()
    {
        // Writes a warning-level log entry with the account ID; nothing is stored.
        Logger.Log(LogMode.Warning, LoggerLogType.Account, "Save id", ID);
    }

    /// <summary>
    /// Returns the first unmet requirement as a localized message, checking in this order: library
    /// level, pet level, required beast, then prerequisite abilities; it returns an empty string
    /// when all are met or the ability entry is null.
    /// </summary>
    public string GetAbilityRequerements(int abilityId)
    {
        string result = string.Empty;

        var ability = SettingsProvider.Instance.Abilities[abilityId];
        if (ability != null)
        {
            int libraryLevel = 0;
            // A Library that has not been built counts as level 0, so any positive
            // LibraryLevelRequired fails; for example, required 3 with a level 2 library returns
            // the library message with 3.
            if (City.Instance.BaseBuildings.ContainsKey((int) BaseBuildingID.Library))
            {
                libraryLevel = City.Instance.BaseBuildings[(int) BaseBuildingID.Library].Level;
            }

            if (ability.LibraryLevelRequired > libraryLevel)
            {
                 return string.Format(LocalizationProvider.GetString(StringKey.LIBRARY_LEVEL_REQUIRED),
                    ability.LibraryLevelRequired);
            }

            // The requirement is met if any one pet reaches PetLevelRequired; with no pets at all
            // the pet-level message is returned.
            bool needPetLvl = false;
            foreach (var pet in Pets.Values)
            {
                if (pet.Level >= ability.PetLevelRequired)
                    needPetLvl = true;
            }

            if (!needPetLvl)
            {
                 return string.Format(LocalizationProvider.GetString(StringKey.LIBRARY_INCREASE_PET_LEVEL_REQUIRED),
                    ability.PetLevelRequired);
            }

            // RequiredBeast of -1 means no beast requirement; otherwise the beast counts as beaten
            // only if beastsStars has the (chapter, beast) key.
            if (ability.RequiredBeast != -1 && !Info.beastsStars.ContainsKey(
                new KeyValuePair<int, int>(
                    ability.RequiredChapter, ability.RequiredBeast)))
            {
                return string.Format(LocalizationProvider.GetString(StringKey.LIBRARY_BEAST_REQUIRED),
                    SettingsProvider.Instance.Beasts[ability.RequiredChapter][ability.RequiredBeast].pet.Name);
            }

            // Unlearned prerequisites use the settings entry's name and level, while learned but
            // incomplete ones use the player's own entry; each is followed by ", ".
            foreach (var abilityRequire in ability.RequireList)
            {
                if (!AbilityList.ContainsKey(abilityRequire))
                {
                    var abilityR = SettingsProvider.Instance.Abilities[abilityRequire];
                    if (abilityR != null)
                    {
                        result += abilityR.Name +
                                  string.Format(LocalizationProvider.GetString(StringKey.LIBRARY_LEVEL_REQUIRED),
                                                abilityR.Level) + ", ";
                    }
                }
                else
                {
                    if (!AbilityList[abilityRequire].IsCompleted)
                    {
                        result += AbilityList[abilityRequire].Name +
                                  string.Format(LocalizationProvider.GetString(StringKey.LIBRARY_LEVEL_REQUIRED),
                                                AbilityList[abilityRequire].Level) + ", ";
                    }
                }
            }

            // Drops the final ", " (two characters); for example "A lvl 2, B lvl 3, " becomes "A
            // lvl 2, B lvl 3" after the header text.
            if (!string.IsNullOrEmpty(result))
            {
                result = LocalizationProvider.GetString(StringKey.LIBRARY_ABILITIES_HAVE_TO_BE_LEARNED_BEFORE) +
                         result.Substring(0, result.Length - 2);
            }
        }

        return result;
    }

    public int AbilityInProcess()
    {
        // Returns the id of the first incomplete ability in dictionary enumeration order, or 0
        // when every ability is complete or the list is empty.
        foreach (var ability in AbilityList.Values)
        {
            if (!ability.IsCompleted)
            {
                return ability.AbilityId;
            }
        }

        return 0;
    }

    public bool IsChapterPassed(int id)
    {
        // An unknown chapter counts as not passed; a known chapter with no beasts counts as
        // passed, because the loop never fails.
        if (!SettingsProvider.Instance.Beasts.ContainsKey(id))
            return false;
        
        Dictionary<int, Beast> list = SettingsProvider.Instance.Beasts[id];

        foreach (var beast in list)
        {
            // A beast counts as passed when beastsStars has an entry for it, whatever its star
            // value.
            if (!Info.beastsStars.ContainsKey(new KeyValuePair<int, int>(id, beast.Key)))
            {
                return false;
            }
        }

        return true;
    }

    #region AutoFight

        public bool IsAutoFightBeast(int chapter, int position)
        {
            if (autoFightBeasts.Contains(new KeyValuePair<int, int>(chapter, position)))
            {
                return true;
            }

            return false;
        }

        public void AddAutoFightBeast(int chapter, int position)
        {
            // The Contains check keeps each (chapter, position) pair in the list at most once.
            if (!autoFightBeasts.Contains(new KeyValuePair<int, int>(chapter, position)))
            {
                autoFightBeasts.Add(new KeyValuePair<int, int>(chapter, position));
            }
        }

        public void RemoveAutoFightBeast(int chapter, int position)
        {
            if (autoFightBeasts.Contains(new KeyValuePair<int, int>(chapter, position)))
            {
                autoFightBeasts.Remove(new KeyValuePair<int, int>(chapter, position));
            }
        }

    #endregion

    public void UpdateArenaFightData() 
    {
        // Battle packs are filtered before pets; both calls replace the subscription lists with
        // new, filtered lists.
        CheckSubscribedBattlepacks();
        CheckSubscribedPets();
    }

    /// <summary>
    /// Returns IsSubscribeActive as read right after ShowConfirmPopup returns; when no subscription
    /// is active, no popup is shown and false is returned.
    /// </summary>
    public bool AbortSubscribeSearchPopup(System.Action onOk)
    {
        if (this.IsSubscribeActive)
        {
            MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.SUBSCRIBE_DISABLE_TITLE),
                LocalizationProvider.GetString(StringKey.SUBSCRIBE_DISABLE_DESCRIPTION), delegate
            {
                    // The snapshots are copies because AbortSubscribeSearch clears SubscribedPets
                    // and SubscribedBattlepacks, which would otherwise empty the saved lists too.
                    this.IsSubscribeActive = false;
                    this.ContinueSubscribe = true;
                    this.petsForContinueSubscribe = new List<Pet>(this.SubscribedPets);
                    this.battlepacksForContinueSubscribe = new List<int>(this.SubscribedBattlepacks);
                this.AbortSubscribeSearch(onOk);
            }, delegate
            {
                return;
            });
        }
        return this.IsSubscribeActive;
    }

    public void AbortSubscribeSearch(Action actionAfterLeave = null)
    {
        // The lists are cleared and the account preview is refreshed only after StopSearch reports
        // completion; actionAfterLeave runs after that refresh.
        ArenaMatchController.StopSearch(() =>
        {
            IsSubscribeActive = false;
            SubscribedBattlepacks.Clear();
            SubscribedPets.Clear();
            UserManagement.AccountPreview(() =>
            {
                if(actionAfterLeave != null)
                    actionAfterLeave();
            });
        });
    }

    public void ContinueSubscribeSearch()
    {
        // Runs only once per abort; it restores the saved lists, drops entries the player no
        // longer owns, and starts a match through CheckPets only if a battle pack remains.
        if (this.ContinueSubscribe)
        {
            Logger.Log(LogMode.Warning, LoggerLogType.Battle, "ContinueSubscribeSearch");
            this.ContinueSubscribe = false;
            // Assigns the snapshot lists themselves, so later changes to SubscribedPets, such as
            // CheckPets removing a pet, also change the snapshot.
            this.SubscribedPets = this.petsForContinueSubscribe;
            this.SubscribedBattlepacks = this.battlepacksForContinueSubscribe;
            this.UpdateArenaFightData();
            // With no battle pack left, no match is created and IsSubscribeActive stays false.
            if(this.SubscribedBattlepacks.Count > 0) 
                this.CheckPets();
        }
    }

    private void CheckPets()
    {
        // Only the first owned subscribed pet with LowHP is handled: a popup is shown and the
        // method returns, so the match starts from the popup buttons and not from the end of this
        // method.
        for (int i = 0; i < this.SubscribedPets.Count; i++)
        {
            if (Pets.ContainsKey(this.SubscribedPets[i].ID))
            {
                Pet pet = this.SubscribedPets[i];
                if (Pets[pet.ID].Stats.LowHP)
                {
                    string description = string.Format(LocalizationProvider.GetString(StringKey.CHECK_SUBSCRIBED_PET_DESCRIPTION), Pets[pet.ID].Name, Pets[pet.ID].Level);
                    MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.CHECK_SUBSCRIBED_PET_TITLE), description,
                    delegate
                    {
                        // Heal path: the match is created only after SpeedUpHealth reports
                        // success.
                        Pets[pet.ID].SpeedUpHealth(delegate
                        {
                            this.IsSubscribeActive = true;
                            ArenaMatchController.CreateMatch(this.SubscribedPets, this.SubscribedBattlepacks, false, null, null);
                        }, null);            
                    }, LocalizationProvider.GetString(StringKey.CHECK_SUBSCRIBED_PET_HEAL), delegate
                    {
                        // Remove path: the low-HP pet is removed and the match starts only if
                        // another pet stays; with a single pet nothing happens and no match
                        // starts. The captured i still holds the pet's index because the method
                        // returns right after the popup.
                        if (this.SubscribedPets.Count > 1)
                        {
                            this.SubscribedPets.RemoveAt(i);
                            this.IsSubscribeActive = true;
                            ArenaMatchController.CreateMatch(this.SubscribedPets, this.SubscribedBattlepacks, false, null, null);
                        }
                    }, LocalizationProvider.GetString(StringKey.CHECK_SUBSCRIBED_PET_REMOVE));
                    return;
                }
            }
        }
        // Reached only when no owned subscribed pet has LowHP.
        this.IsSubscribeActive = true;
        ArenaMatchController.CreateMatch(this.SubscribedPets, this.SubscribedBattlepacks, false, null, null);
    }

    public void CheckSubscribedPets()
    {
        // Keeps the subscribed Pet objects whose ID matches an owned pet; the new order follows
        // Pets enumeration, and duplicate subscriptions of the same pet are all kept.
        List<Pet> checkedPets = new List<Pet>();

        foreach (var pet in Pets.Values)
        {
            for (int i = 0; i < this.SubscribedPets.Count; i++)
            {
                if (pet.ID == this.SubscribedPets[i].ID)
                {
                    checkedPets.Add(this.SubscribedPets[i]);
                }
            }
        }

        this.SubscribedPets = checkedPets;
    }

    private void CheckSubscribedBattlepacks()
    {
        // Each owned pack adds its bid at most once and duplicates are skipped, so a bid
        // subscribed twice appears once; the order follows BattlePacks enumeration.
        List<int> checkedBattlepacks = new List<int>();

        foreach (var battlepack in BattlePacks.Values)
        {
            for (int i = 0; i < this.SubscribedBattlepacks.Count; i++)
            {
                if (battlepack.bid == this.SubscribedBattlepacks[i])
                {
                    if (checkedBattlepacks.Contains(this.SubscribedBattlepacks[i]))
                    {
                        continue;
                    }

                    checkedBattlepacks.Add(this.SubscribedBattlepacks[i]);
                    break;
                }
            }
        }
        this.SubscribedBattlepacks = checkedBattlepacks;
    }

    #region Responses on account actions

    private void OnLinkEmailResponseOk()
    {
        // Refreshes the link popup, saves profiles, and tells the player to verify the email
        // stored on the current profile.
        ScreenController.Instance.GetPanel<LinkAccountPopup>().OnPanelShowed();
        ProfileManager.SaveProfiles();

        MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.VARIFICATION_LINK_TITLE),
            string.Format(LocalizationProvider.GetString(StringKey.VARIFICATION_LINK_DESCRIPTION), ProfileManager.GetCurrentProfile().Email), false);
    }

        /// <summary>
        /// True when GetExistPanel finds the panel; the Facebook handlers use it to refresh
        /// LinkAccountPopup only if it already exists, while the email and Google handlers call
        /// GetPanel without this check.
        /// </summary>
        private bool CheckPanelExisting<T>() where T : BasePanel
        {
            if (ScreenController.Instance.GetExistPanel<T>() == null)
                return false;
            return true;
        }

    private void OnLinkFacebookResponseOk()
    {
            if (CheckPanelExisting<LinkAccountPopup>())
                ScreenController.Instance.GetPanel<LinkAccountPopup>().OnPanelShowed();
        
        ProfileManager.SaveProfiles();
        // Popup titles and texts in these Facebook and Google handlers are fixed English strings
        // and are not localized.
        MainController.Instance.ShowConfirmPopup("Facebook connect", "Facebook is connected", false);
    }

    private void OnLinkGoogleResponseOk()
    {
        ScreenController.Instance.GetPanel<LinkAccountPopup>().OnPanelShowed();
        ProfileManager.SaveProfiles();
        MainController.Instance.ShowConfirmPopup("Google connect", "Google is connected", false);
    }

    private void OnLinkEmailResponseFail(RawResponce reason)
    {
        ScreenController.Instance.GetPanel<LinkAccountPopup>().OnPanelShowed();
        MainController.Instance.ShowConfirmPopup(AccountError.GetError.header, AccountError.GetError.body, false);
    }

    private void OnLinkFacebookResponseFail(RawResponce reason)
    {
            if (CheckPanelExisting<LinkAccountPopup>())
                ScreenController.Instance.GetPanel<LinkAccountPopup>().OnPanelShowed();
        
        // A failed link also logs out of Facebook and clears friends, so the Facebook session is
        // not left active.
        LogoutFromFacebook();
        MainController.Instance.ShowConfirmPopup(AccountError.GetError.header, AccountError.GetError.body, false);
    }

    private void OnLinkGoogleResponseFail(RawResponce reason)
    {
        ScreenController.Instance.GetPanel<LinkAccountPopup>().OnPanelShowed();
        MainController.Instance.ShowConfirmPopup(AccountError.GetError.header, AccountError.GetError.body, false);
    }


    private void OnUnLinkFacebookResponseOk()
    {
            if (CheckPanelExisting<LinkAccountPopup>())
                ScreenController.Instance.GetPanel<LinkAccountPopup>().OnPanelShowed();
        // The Facebook session and the profile's Facebook token are both removed before profiles
        // are saved.
        LogoutFromFacebook();
        ProfileManager.GetCurrentProfile().UnlinkFacebookToken();
        ProfileManager.SaveProfiles();
        MainController.Instance.ShowConfirmPopup("Facebook unlink", "Facebook is unlinked", false);
    }

    private void OnUnLinkGoogleResponseOk()
    {
        ScreenController.Instance.GetPanel<LinkAccountPopup>().OnPanelShowed();
        // Removes the Google link from the current profile before saving profiles.
        ProfileManager.GetCurrentProfile().UnLinkGooglePlus();
        ProfileManager.SaveProfiles();
        MainController.Instance.ShowConfirmPopup("Google unlink", "Google is unlinked", false);
    }

    private void OnUnLinkFacebookResponseFail(RawResponce reason)
    {
        // Logs out of Facebook even when the server refused the unlink; the popup shows the
        // server's message.
        LogoutFromFacebook();
            if (CheckPanelExisting<LinkAccountPopup>())
                ScreenController.Instance.GetPanel<LinkAccountPopup>().OnPanelShowed();
        MainController.Instance.ShowConfirmPopup("Facebook unlink failed", reason.Message, false);
    }

    private void OnUnLinkGoogleResponseFail(RawResponce reason)
    {
        ScreenController.Instance.GetPanel<LinkAccountPopup>().OnPanelShowed();
        MainController.Instance.ShowConfirmPopup("Google unlink failed", reason.Message, false);
    }

    private void OnLoginResponseOk()
    {
        // With no fight id, the three fight scenes are unloaded; the same check later decides
        // whether seasons are loaded.
        if (string.IsNullOrEmpty(FightId))
        {
            UnityEngine.SceneManagement.SceneManager.UnloadScene("Fight 1");
            UnityEngine.SceneManagement.SceneManager.UnloadScene("Fight 2");
            UnityEngine.SceneManagement.SceneManager.UnloadScene("Fight 3c");
        }

        SignInTime = Info.lastAction;
        ProfileManager.SaveProfiles();
        UserLogedIn = true;
        
        // Clearing the pending action stops a later reconnect from running this sign-in again.
        onConnected = null;

        // Screens are closed only when no fight is running, so an ongoing battle keeps its UI.
        if (BattleController.Instance.fight == null)
        {
            ScreenController.Instance.CloseAll();
        }
        
        // A stored TutorialState of 0 and any admin profile both set tutorial state 93; other
        // players resume from their stored step.
        if (ClientData.TutorialState != 0)
        {
            if (ProfileManager.GetCurrentProfile().IsAdmin)
            {
                TutorialManager.Instance.SetTutorialState(93);
            }
            else
            {
                TutorialManager.Instance.SetTutorialState(ClientData.TutorialState);
            }
        }
        else
        {
            TutorialManager.Instance.SetTutorialState(93);
        }

        if (ScreenController.Instance.HasPanel<StartPopup>())
        {
            ScreenController.Instance.GetPanel<StartPopup>().Close();
        }

        // Leaves HUD tutorial mode and enables every city spot collider so the city can be used.
        ScreenController.Instance.GetPanel<HUDPanel>().TutorialMode(false);

        foreach (var spot in City.Instance.Spots.Values)
        {
            spot.SpotColliderState(true);
        }

        // An account with no pets gets the pet chosen in the tutorial bought for it.
        if (Pets.Count == 0)
        {
            PetsManagement.BuyPet(TutorialManager.Instance.selectedPetId, () =>
            {
                Logger.Log(LogMode.Normal, LoggerLogType.UI, "Tutorial compleated");
                
            }, MainController.Instance.RequestErrorHappened);
        }

        if (AccountLogedIn != null)
        {
            AccountLogedIn();
        }

        MyGAWrapper.NewDesignEvent("USER_LOGIN");

        if (string.IsNullOrEmpty(FightId))
        {
            SeasonsProvider.Instance.ProvideSeasons();
        }
    }

    private void OnLoginResponseFail(RawResponce reason)
    {
        // Clearing onConnected means a failed sign-in is not retried by the next connection.
        UserLogedIn = false;
        
        onConnected = null;

        Debug.Log(reason.ErrorCode + " error code");

        // Only codes 9 to 13 and 18 change the error type; any other code keeps the type set by
        // the caller, such as LoginEmailError, for the default popup below.
        switch (reason.ErrorCode)
        {
            case 10:
                AccountError.errorType = AccountError.ErrorType.InRaid;
                break;
            case 9:
                AccountError.errorType = AccountError.ErrorType.BusyAccountError;
                break;
            case 11:
                AccountError.errorType = AccountError.ErrorType.UnsupportedClientVersion;
                break;
            case 12:
                AccountError.errorType = AccountError.ErrorType.Maintenance;
                break;
            case 13:
                AccountError.errorType = AccountError.ErrorType.Ban;
                break;
            case 18:
                AccountError.errorType = AccountError.ErrorType.DisconnectedByserver;
                break;
        }

        // Code 1000 only logs a warning and returns: no popup is shown and the Facebook session is
        // kept. Every other code logs out of Facebook first.
        if (reason.ErrorCode != 1000)
        {
            LogoutFromFacebook();
        }
        else
        {
            Logger.Log(LogMode.Warning, LoggerLogType.Account, "Connection time out");
            return;
        }

        switch (AccountError.errorType)
        {
            case AccountError.ErrorType.Maintenance:
                ConnectionManager.Instance.StopConnection();
                ScreenController.Instance.Show<BlockLoginPanel>().Init(AccountError.errorType);
                break;
            case AccountError.ErrorType.Ban:
                // isLoginStep is true when the top panel is not a StartPopup.
                bool isLoginStep = ScreenController.Instance.GetTop() as StartPopup != null ? false : true;
                ConnectionManager.Instance.StopConnection();
                ScreenController.Instance.Show<BlockLoginPanel>().Init(AccountError.errorType, isLoginStep);
                break;
            case AccountError.ErrorType.DisconnectedByserver:
                // Server disconnects also log out the local profile and close every screen before
                // showing the block panel.
                ProfileManager.Logout();
                ConnectionManager.Instance.StopConnection();
                ScreenController.Instance.CloseAll();
                ScreenController.Instance.Show<BlockLoginPanel>().Init(AccountError.errorType);
                break;
            case AccountError.ErrorType.UnsupportedClientVersion:
                ShowStartPanel();
                // The update button opens the update URL and quits, and closing the popup quits
                // too, so the app does not continue on this client.
                MainController.Instance.ShowConfirmPopup(AccountError.GetError.header, AccountError.GetError.body,
                    () =>
                    {
                        Application.OpenURL(SettingsProvider.Instance.LinksSettings.update_Url);
                        Application.Quit();
                    }, LocalizationProvider.GetString(StringKey.ERROR_UPDATE),
                    null, string.Empty, false).AddCloseActions(() => { Application.Quit(); });
                break;
            case AccountError.ErrorType.BusyAccountError:
                // Busy account: one button goes to the start screen and the other calls Login
                // again; the close button is hidden so one of the two must be chosen.
                var busyAccountPanel = 
                    MainController.Instance.ShowConfirmPopup(AccountError.GetError.header, AccountError.GetError.body,
                    ShowStartPanel, LocalizationProvider.GetString(StringKey.ERROR_GO_TO_START_SCREEN),
                    ()=>
                    {
                        Login();
                    }, LocalizationProvider.GetString(StringKey.RECCONECT_POPUP_BUTTON_RECCONECT), false);
                var confirmPop1 = busyAccountPanel as ConfirmPopupPanel;
                if (confirmPop1 != null)
                {
                    confirmPop1.blockInputClose = true;
                    confirmPop1.ButtonClose.SetActive(false);
                }
                break;
            default:
                // Any other error offers only the start-screen button, with closing disabled the
                // same way.
                var defaultPanel =
                    MainController.Instance.ShowConfirmPopup(AccountError.GetError.header,
                    AccountError.GetError.body, ShowStartPanel, LocalizationProvider.GetString(StringKey.ERROR_GO_TO_START_SCREEN));
                var confirmPop = defaultPanel as ConfirmPopupPanel;
                if (confirmPop != null)
                {
                    confirmPop.blockInputClose = true;
                    confirmPop.ButtonClose.SetActive(false);
                }
                break;
        }
    }

    private void LogoutFromFacebook()
    {
        // FB.LogOut is called only while a Facebook session exists, but the friends list is
        // cleared in every case.
        if (FB.IsLoggedIn)
        {
            FB.LogOut();
        }

        FriendsProvider.Instance.ClearFriends();
    }

    #endregion
}
