/*
 * Drives the turn-based fight screen. It builds one ability button per player ability from the
 * fight data and runs a per-turn countdown in Update that locks input and then skips the turn when
 * time runs out. For each new turn it plays the round and initiative transitions in a coroutine,
 * and it keeps a six-slot strip of the abilities used in the most recent turns. Player actions
 * leave the panel through the AbilityUsed, SkipTurn and GiveUp actions. The abilities dictionary
 * is created only by SetAbilities (reached through InitUI or InitPlayer), so that must run before
 * StartTurn, DisableButtons or ShowLocked, which all index it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class BattlePanel : BasePanel
{
    private const string NEW_LINE = "\n"; 

    /// <summary>
    /// Played when the player's turn starts with no active ability, leaving skip as the only move;
    /// stopped otherwise and by DisableButtons.
    /// </summary>
    [SerializeField]
    private ParticleSystem OnlySkipButtonParticle;

	#region Properties
    [SerializeField]
    private BattleStaffShower battleStaffShowerInfo;

    [SerializeField]
    private BattleStaffShower battleStaffShowerUsedAbility;

    [SerializeField]
    private TMPro.TextMeshProUGUI cooldownText;

    [SerializeField]
    private TMPro.TextMeshProUGUI round;

    [SerializeField]
    private TMPro.TextMeshProUGUI roundPopup;

    /// <summary>
    /// Buttons keyed by ability MetaId, rebuilt from scratch by AplyAbilitiesToUI; null until then.
    /// </summary>
    public Dictionary<int, BattleAbilityButton> abilities;

    [SerializeField]
    private Animator roundPopupAnimator;

	
    [SerializeField]
    private TMPro.TextMeshProUGUI timeLeft;
	
    [SerializeField]
    private TMPro.TextMeshProUGUI skipTurn;
    #endregion Properties

	#region Visuals
	[SerializeField] private Image cover;
    [SerializeField] public BattlePlayerController playerUIController;
    [SerializeField] public BattlePlayerController enemyUIController;
    [SerializeField] private GridLayoutGroup grid;
	#endregion Visuals
	
	#region Used Abilities
	
    [SerializeField] private GameObject usedAbilityLog;
    /// <summary>
    /// Read as three pairs: slots 0 and 1 hold the newest turn, 2 and 3 the turn before it, 4 and 5
    /// the turn before that, so at least six entries are needed.
    /// </summary>
    [SerializeField] private BattleAbilityButton[] usedAbilities;

    #endregion Used Abilities

    #region BattleLog
    [SerializeField] private Scrollbar battleLogScrollbar;
    [SerializeField] private Text battleLog;
    [SerializeField] private RectTransform battleLogView;
    #endregion BattleLog

    #region Buttons
    [SerializeField]
    private Button skipTurnButton;

    [SerializeField]
    private Button settingsUpButton;
    #endregion Buttons

    [SerializeField]
    private Image playerRank;
    [SerializeField]
    private Image enemyRank;

    [SerializeField]
    public TMPro.TextMeshProUGUI playerName;
    [SerializeField]
    public TMPro.TextMeshProUGUI enemyName;

    [SerializeField]
    private GameObject headerPanel;

    [SerializeField]
    private Image roundPopupImage;

    /// <summary>
    /// Seconds left in the current turn, counted down by Update; zero means no countdown is
    /// running.
    /// </summary>
    private float fightTurnCooldown = 0;

    /// <summary>
    /// Captured in Awake and restored by StartFightCooldown and StopFightCooldown.
    /// </summary>
    private float savedFontSize;
	
    /// <summary>
    /// Every ability logged since Show or ClearAvibityLog; nothing is dequeued, so AddAbilityToLog
    /// rescans the whole history on each call.
    /// </summary>
    private Queue<BattleAbility> uiLog = new Queue<BattleAbility>();
    /// <summary>
    /// Last turn handled by EUpdateUI; -1 lets turn 0 through, and a repeated number is logged and
    /// skipped.
    /// </summary>
    public int prevTurnNumber = -1;
    /// <summary>
    /// True from StartMove until a click, a skip or a timeout; OnClick ignores buttons while it is
    /// false.
    /// </summary>
    private bool playerTurn;


    public Action<BattleAbility> AbilityUsed;
    public Action GiveUp;
    public Action SkipTurn;

    /// <summary>
    /// OnSettingsClick passes the negation of this flag to the settings popup.
    /// </summary>
    public bool isGiveUpProcess = false;

    public bool SomeoneIsDead
    {
        get
        {
			return playerUIController.isDead || enemyUIController.isDead;
        }
    }

    private Transform _tr;

    /// <summary>
    /// Cleared after the first turn EUpdateUI processes; while set during the first tutorial round,
    /// every transition delay is zero.
    /// </summary>
    private bool tutorialBattle = true;

    public void DoTutorialMode()
    {
        usedAbilityLog.gameObject.SetActive(false);
        settingsUpButton.gameObject.SetActive(false);
        skipTurnButton.gameObject.SetActive(false);
        playerRank.gameObject.SetActive(false);
        enemyRank.gameObject.SetActive(false);
    }

    /// <summary>
    /// The cover stays up until IntroInProcess(false) or InitUI removes it.
    /// </summary>
    protected override void Awake()
    {
        _tr = transform;
        cover.gameObject.SetActive(true);
		savedFontSize = cooldownText.fontSize;
        base.Awake();
    }

    /// <summary>
    /// The HUD is hidden while the fight panel is open and restored in Close.
    /// </summary>
    public override void Show()
    {
        base.Show();
        // HideShowLog toggles rather than sets, so each Show flips the log view's state from the
        // previous one.
        HideShowLog();
        uiLog.Clear();

        BasePanel panel = ScreenController.Instance.GetPanel<HUDPanel>();
        panel.gameObject.SetActive(false);
    }

    public override void Close()
    {
        base.Close();
        BasePanel panel = ScreenController.Instance.GetPanel<HUDPanel>();
        panel.gameObject.SetActive(true);
        // The panel returned for HUDPanel is cast back to it to clear its cover flag.
        HUDPanel hud = (HUDPanel)panel;
        hud.ShowCover = false;
    }
	
    /// <summary>
    /// The panel is hidden while the intro plays; when it ends, the cover is dropped and the panel
    /// reappears.
    /// </summary>
    public void IntroInProcess(bool started)
    {
        if (started)
        {
            gameObject.SetActive(false);
        }
        else
        {	
            cover.gameObject.SetActive(false);
            gameObject.SetActive(true);
        }
    }

    public void OnGiveUp()
    {
        if (GiveUp != null)
        {
            GiveUp();
        }
    }

    /// <summary>
    /// The popup's give-up callback routes back through OnGiveUp, so it reaches the same GiveUp
    /// subscriber as the input button.
    /// </summary>
    public void OnSettingsClick()
    {
        var panel = ScreenController.Instance.Show<BattleSettingsPopup>();
        panel.Init(() => this.OnGiveUp(), !isGiveUpProcess);
    }

	
	/// <summary>
	/// Closing the fight by the input button counts as giving up, not as a plain close.
	/// </summary>
	public override void CloseByInputButton()
    {
        OnGiveUp();
    }

    #region BattleLog
    public void BattleLog(string item)
    {
    }

    public string GetLog()
    {
        return battleLog.text; 
    }

    /// <summary>
    /// The key is a player id and the value is the state passed on. Any non-empty id other than the
    /// local account's goes to the enemy side.
    /// </summary>
    public void ShowPlayerState(KeyValuePair<string, bool> playerState)
    {
        if (string.IsNullOrEmpty(playerState.Key))
        {
            Logger.Log(LogMode.Error, LoggerLogType.Battle, "get player state with empty playerId");
            return; 
        }

        if (playerState.Key == Account.Instance.ID)
        {
            playerUIController.StateChanged(playerState.Value);
        }
        else
        {
            enemyUIController.StateChanged(playerState.Value);
        }
    }

    #endregion BattleLog

    /// <summary>
    /// Each side is filled only when its pet is present. Player abilities are built here through
    /// InitPlayer, so a fight with no player pet leaves the buttons unbuilt. The enemy rank badge
    /// is hidden for Beasts fights, and the six history slots are emptied.
    /// </summary>
    public void InitUI(TurnFightData data)
    {
        cover.gameObject.SetActive(false);
        if (data.player.pet != null) {
            InitPlayer(data);
            playerName.text = data.player.pet.AccountName;
            playerRank.overrideSprite = data.player.rankIcon;
            playerRank.material = ResourcesManager.GetDivisionBadgesUIMaterial();
        }

        if (data.enemy.pet != null) {
            InitEnemy(data);
            enemyRank.gameObject.SetActive(data.logType != FightLogType.Beasts);
            enemyName.text = data.enemy.pet.AccountName;
            enemyRank.overrideSprite = data.enemy.rankIcon;
            enemyRank.material = ResourcesManager.GetDivisionBadgesUIMaterial();
        }

        foreach (var item in usedAbilities)
        {
            item.InitEmpty();
        }
    }

    #region Callbacks
    /// <summary>
    /// The countdown is stopped before SkipTurn is raised so Update cannot raise it again for the
    /// same turn.
    /// </summary>
    public void SkipTurnClick()
    {
        DisableButtons();
        StopFightCooldown();
        if (SkipTurn != null) SkipTurn.Invoke();
        playerTurn = false;
    }

    #endregion Callbacks

    /// <summary>
    /// Multiplying the pivot by -1 mirrors it, for example (0, 1) becomes (0, -1), and a second
    /// call restores it.
    /// </summary>
    public void HideShowLog()
    {
        battleLogView.pivot = battleLogView.pivot * -1f;
    }
	
    #region Player&Enemy
    public void InitPlayer(TurnFightData data)
    {
        playerUIController.SetPet(data.player.pet);
        SetAbilities(data.player.abils);
    }

    public void InitEnemy(TurnFightData data)
    {
        enemyUIController.SetPet(data.enemy.pet);
    }

    /// <summary>
    /// Bars freeze once either side is dead; tutorial fights update only stamina.
    /// </summary>
    public void UpdateUIValues(TurnFightData data)
    {
        if (!SomeoneIsDead)
        {
            if (data.IsTutorial)
            {
                playerUIController.UpdateUIStamina(data.player.pet);
                enemyUIController.UpdateUIStamina(data.enemy.pet);
            }
            else
            {
                playerUIController.UpdateValues(data.player.pet);
                enemyUIController.UpdateValues(data.enemy.pet);
            }		
        }
    }

    public void AddPlayerUIStamina()
	{
		playerUIController.AddStaminaAtStart();
	}

	public void AddEnemyUIStamina()
	{
		enemyUIController.AddStaminaAtStart();
	}

    #endregion Player&Enemy

    /// <summary>
    /// Only one transition runs at a time; a new UpdateUI stops the running one, whose callback
    /// then never fires.
    /// </summary>
    private Coroutine updateUICoroutine;

    public int prevRoundId = 0;

    /// <summary>
    /// Current round, derived from the turn number in EUpdateUI and read by AddAbilityToLog.
    /// </summary>
    private int roundId = 0;

    /// <summary>
    /// The panel is re-enabled before StartCoroutine because Unity cannot start a coroutine on an
    /// inactive GameObject.
    /// </summary>
    public void UpdateUI(TurnFightData data, Callbacks.EmptyCallback callback)
    {
        if (this != null && this.gameObject != null && updateUICoroutine != null)
        {
            StopCoroutine(updateUICoroutine);
        }

        if (!gameObject.activeInHierarchy)
        {
            Logger.Log(LogMode.Warning, LoggerLogType.UI, "enable battle panel, because uit been disabled, but need to start fight process");
            gameObject.SetActive(true);
        }
        updateUICoroutine = StartCoroutine(EUpdateUI(data, callback));
    }

    /// <summary>
    /// The callback runs in every branch: at the end of the fight, on a duplicate turn, and after
    /// the full transition.
    /// </summary>
    private IEnumerator EUpdateUI(TurnFightData data, Callbacks.EmptyCallback callback)
    {
        if (data.endOfFight)
        {
            Logger.Log(LogMode.Error, LoggerLogType.Battle, "fight finished, no need to show any popup");
        }
        else if (prevTurnNumber == data.turnNumber)
        {
            Logger.Log(LogMode.Error, LoggerLogType.Battle, "the same turn number in fight ", data.turnNumber);
        }
        else
        {
            // Two turns make one round, by integer division: turns 0 and 1 give round 1, turns 2
            // and 3 give round 2, turn 4 gives round 3.
            roundId = (data.turnNumber + 2) / 2;
            round.text = LocalizationProvider.GetString(StringKey.BATTLE_PANEL_ROUND) + " " + roundId;

            // The battle UI is re-shown only when a tutorial manager exists and its first round is
            // over; without a manager this step is skipped.
            bool firstTutorialStep = TutorialManager.Instance != null && TutorialManager.Instance.IsTutorialInFirstRound;
            if (TutorialManager.Instance != null && firstTutorialStep == false)
            {
                ShowBattleUI(true);
            }

            // On a new round, the turn markers are cleared, the round popup plays, the side to
            // move is marked, then the pets move, with a configured delay before each step.
            if (prevRoundId != roundId)
            {
                enemyUIController.IsCurrentMove(false);
                playerUIController.IsCurrentMove(false);
                yield return new WaitForSeconds(firstTutorialStep && tutorialBattle ? 0f : BattleController.Instance.DELAY_BeforeChangeRoundAnimation);
                roundPopup.text = round.text;
                roundPopupAnimator.SetTrigger("ShowAndHide");

                yield return new WaitForSeconds(firstTutorialStep && tutorialBattle ? 0f : BattleController.Instance.DELAY_BeforeChangeInitiativeAnimation);
                enemyUIController.IsCurrentMove(!data.IsPlayerTurn);
                playerUIController.IsCurrentMove(data.IsPlayerTurn);

                yield return new WaitForSeconds(firstTutorialStep && tutorialBattle ? 0f : BattleController.Instance.DELAY_BeforeChangeTurnAnimation);					
                BattleController.Instance.scene.PlayerPet.PetsMove(data.IsPlayerTurn);
                BattleController.Instance.scene.EnemyPet.PetsMove(!data.IsPlayerTurn);
            }
            else
            {	
                // Within the same round, only tutorial fights replay the popup and markers; other
                // fights just wait and move the pets.
                if (data.IsTutorial == true)
                {
                    enemyUIController.IsCurrentMove(false);
                    playerUIController.IsCurrentMove(false);
                    yield return new WaitForSeconds(firstTutorialStep && tutorialBattle ? 0f : BattleController.Instance.DELAY_BeforeChangeRoundAnimation);

                    roundPopup.text = round.text;
                    roundPopupAnimator.SetTrigger("ShowAndHide");

                    yield return new WaitForSeconds(firstTutorialStep && tutorialBattle ? 0f : BattleController.Instance.DELAY_BeforeChangeInitiativeAnimation);

                    enemyUIController.IsCurrentMove(!data.IsPlayerTurn);
                    playerUIController.IsCurrentMove(data.IsPlayerTurn);
                }

                yield return new WaitForSeconds(firstTutorialStep && tutorialBattle ? 0f : BattleController.Instance.DELAY_BeforeChangeTurnAnimation);

                BattleController.Instance.scene.PlayerPet.PetsMove(data.IsPlayerTurn);
                BattleController.Instance.scene.EnemyPet.PetsMove(!data.IsPlayerTurn);
            }

            // Recorded for duplicate-turn detection and the round-change check on the next call.
            prevTurnNumber = data.turnNumber;
            prevRoundId = roundId;
            tutorialBattle = false;
        }

        if (callback != null)
        {
            callback();
        }
    }

    #region Used abilities
    /// <summary>
    /// A non-null ability is queued with its cooldown set to 0, then the whole queue is re-sorted
    /// into the slot pairs by turnNumber relative to the highest turnNumber found.
    /// </summary>
    public void AddAbilityToLog(BattleAbility usedAbility)
    {
        if (usedAbilityLog == null)
            return;

        if (usedAbility != null)
        {
            usedAbility.Cooldown = 0;
            uiLog.Enqueue(usedAbility);
        }


        BattleAbility[] toAply = uiLog.ToArray();
        int maxRound = Int32.MinValue;

        foreach (var item in toAply)
        {
            if (item.turnNumber > maxRound)
                maxRound = item.turnNumber;
        }

        // An empty queue leaves maxRound at Int32.MinValue, so it also takes this branch and
        // maxRound becomes roundId.
        if (maxRound < roundId)
        {//Clear ui after new round
            SetAbilityButton(usedAbilities[0], null);
            SetAbilityButton(usedAbilities[1], null);
            maxRound = roundId;
        }

        List<BattleAbility> twoRoundAgo = new List<BattleAbility>(2);
        List<BattleAbility> oneRoundAgo = new List<BattleAbility>(2);
        List<BattleAbility> lastRound = new List<BattleAbility>(2);

        // Entries with turnNumber 0 or less are never shown. twoRoundAgo collects the newest turn
        // (maxRound), oneRoundAgo the one before, and lastRound the one before that. For example,
        // turns 4, 4 and 3 put both turn-4 entries in slots 0 and 1 and the turn-3 entry in slot
        // 2.
        foreach (var item in toAply)
        {
            if (item.turnNumber > 0)
            {
                if (item.turnNumber == maxRound)
                {
                    twoRoundAgo.Add(item);
                }
                if (item.turnNumber == maxRound - 1)
                {
                    oneRoundAgo.Add(item);
                }
                if (item.turnNumber == maxRound - 2)
                {
                    lastRound.Add(item);
                }
            }
        }

        // A lone newest entry goes to slot 1 with slot 0 emptied; with two or more, the
        // later-queued one takes slot 0. Beyond two, only the first two are shown and the excess
        // is logged. A bucket with no entries leaves its slots as they were.
        if (twoRoundAgo.Count == 1)
        {
            SetAbilityButton(usedAbilities[0], null);
            SetAbilityButton(usedAbilities[1], twoRoundAgo[0]);
        }
        if (twoRoundAgo.Count >= 2)
        {
            SetAbilityButton(usedAbilities[0], twoRoundAgo[1]);
            SetAbilityButton(usedAbilities[1], twoRoundAgo[0]);
        }
        if (twoRoundAgo.Count > 2)
        {
            Logger.Log(LogMode.Error, LoggerLogType.Battle, "too much abilities at round " + maxRound);
        }

        if (oneRoundAgo.Count == 1)
        {
            SetAbilityButton(usedAbilities[2], oneRoundAgo[0]);
            SetAbilityButton(usedAbilities[3], null);
        }
        if (oneRoundAgo.Count >= 2)
        {
            SetAbilityButton(usedAbilities[2], oneRoundAgo[1]);
            SetAbilityButton(usedAbilities[3], oneRoundAgo[0]);
        }
        if (oneRoundAgo.Count > 2)
        {
            Logger.Log(LogMode.Error, LoggerLogType.Battle, "too much abilities at round ", maxRound - 1);
        }

        if (lastRound.Count == 1)
        {
            SetAbilityButton(usedAbilities[4], lastRound[0]);
            SetAbilityButton(usedAbilities[5], null);	
        }
        if (lastRound.Count >= 2)
        {
            SetAbilityButton(usedAbilities[4], lastRound[1]);
            SetAbilityButton(usedAbilities[5], lastRound[0]);
        }
        if (lastRound.Count > 2)
        {
            Logger.Log(LogMode.Error, LoggerLogType.Battle, "too much abilities at round ", maxRound - 2);
        }
    }

    /// <summary>
    /// Null empties the slot. The player's own abilities get a white background, the opponent's a
    /// red colour whose alpha component is 0.
    /// </summary>
    void SetAbilityButton(BattleAbilityButton button, BattleAbility ability)
    {
        if (ability == null)
        {
            button.InitEmpty();
        }
        else
        {
            button.Init(ability, false, true);
            button.Background.color = ability.playerIsOwner ? Color.white : new Color(0.9137255f, 0, 0, 0);
        }
    }
    #endregion Used abilities
    #region Delayed effects popups

    /// <summary>
    /// The cost is shown negated on the caster's side, for example 3 becomes -3 as the second
    /// influence value.
    /// </summary>
    public void ShowManaUsage(bool playerCastedAbility, int manaRequire)
    {
        if (playerCastedAbility)
        {
            playerUIController.ShowInfluance(new PetStatsInfluance(0, -manaRequire, 0, 0, false));
        }
        else
        {
            enemyUIController.ShowInfluance(new PetStatsInfluance(0, -manaRequire, 0, 0, false));
        }
    }
    /// <summary>
    /// Stops all delayed effects and empties both the queue and all six slots, so the next
    /// AddAbilityToLog starts from a blank history.
    /// </summary>
    public void ClearAvibityLog()
    {
        Debug.Log("ClearAvibityLog");
        DelayedEffectsManager.Instance.StopAllDelayedEffects();
        uiLog.Clear();
        foreach (var item in usedAbilities)
        {
            SetAbilityButton(item, null);
        }
    }

    /// <summary>
    /// The popup is parented under the panel without keeping world position; the caller owns the
    /// returned instance.
    /// </summary>
    public DelayedEffectPopup ShowDelayedPopupCard(BattleEffect effect)
    {
        GameObject pref = ResourcesManager.GetUIPrefab("DelayedDescriptionPopup");
        
        var go = Instantiate(pref) as GameObject;	
        go.transform.SetParent(_tr, false);
        var card = go.GetComponent<DelayedEffectPopup>();
        card.Init(effect);

        return card;
    }

    IEnumerator CardDestroyer(BattleAbilityButton buttonToDestroy, float time)
    {
        yield return new WaitForSeconds(time);
        DestroyImmediate(buttonToDestroy.gameObject);
    }

    /// <summary>
    /// The card starts turned 90 degrees on Y and is lerped toward identity with a growing
    /// fraction; the loop ends when the time is spent or the rect is destroyed.
    /// </summary>
    IEnumerator CardShower(RectTransform rect, float timeToShow)
    {
        rect.rotation = Quaternion.Euler(0, 90f, 0);
        yield return new WaitForEndOfFrame();
        float deltatime = 0;

        while (rect != null && deltatime < timeToShow)
        {
            deltatime += Time.deltaTime;
            rect.rotation = Quaternion.Lerp(rect.rotation, Quaternion.identity, deltatime / timeToShow);
            yield return new WaitForEndOfFrame();
        }
    }
    #endregion Delayed effects popups
    /// <summary>
    /// Children are destroyed from the last index down because DestroyImmediate removes each one at
    /// once and shifts later indices. A duplicate MetaId would make Dictionary.Add throw.
    /// </summary>
    private void AplyAbilitiesToUI(List<BattleAbility> abils)
    {
        if (grid.transform.childCount > 0)
        {
            for (int i = grid.transform.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(grid.transform.GetChild(i).gameObject);
            }
        }

        abilities = new Dictionary<int, BattleAbilityButton>();

        foreach (var item in abils)
        {
            GameObject pref = ResourcesManager.GetUIPrefab("FightAbilityButton");
            var go = Instantiate(pref) as GameObject;
            go.transform.SetParent(grid.transform, false);
            var card = go.GetComponent<BattleAbilityButton>();
            // The last argument is true only for abilities whose cooldown is zero.
            card.Init(item, false, item.Cooldown == 0);
            abilities.Add(item.MetaId, card);
            card.Click += OnClick;
        }

        battleStaffShowerInfo.Abilities = abilities;
    }

    /// <summary>
    /// Clicks outside the player's turn or on an ability still cooling down are ignored. The
    /// countdown stops before AbilityUsed so Update cannot also skip the turn.
    /// </summary>
    private void OnClick(BattleAbility abil)
    {
        if (!playerTurn) return;
        if (abil.Cooldown > 0) return;
        StopFightCooldown();

        if (AbilityUsed != null)
        {
            AbilityUsed.Invoke(abil);
        }
        DisableButtons();
        playerTurn = false;
    }

    /// <summary>
    /// New buttons start locked until StartTurn opens the player's move.
    /// </summary>
    public void SetAbilities(List<BattleAbility> abilities)
    {
        AplyAbilitiesToUI(abilities);
        DisableButtons();
    }

    /// <summary>
    /// All buttons are re-initialised from the turn data, then only ids in activeAblis are enabled.
    /// An id missing from the dictionary throws KeyNotFoundException. activeAblsCount only decides
    /// the skip-only particle.
    /// </summary>
    private void StartMove(TurnFightData data)
    {
        DisableButtons();
        int activeAblsCount = 0;

        foreach (BattleAbility item in data.player.abils)
        {
            abilities[item.MetaId].Init(item, false, false);
        }

        foreach (int id in data.player.activeAblis)
        {
            abilities[id].Interactable = true;
            activeAblsCount++;
        }

        if (activeAblsCount == 0)
        {
            OnlySkipButtonParticle.Play();
        }
        else
        {
            OnlySkipButtonParticle.Stop();
        }

        playerTurn = true;
        skipTurnButton.interactable = true;


        // Synergy is recomputed for every button each move, with this panel passed to the factory.
        foreach (var item in abilities)
        {
            item.Value.SynergyActive = SynergyFactory.SynergyActiveForAbilityMetaId(item.Key, this);
        }

        battleStaffShowerInfo.Abilities = abilities;
    }

    /// <summary>
    /// Even turn numbers open a round (turns 0, 2, 4), so the history is refreshed with no new
    /// entry, which empties the newest pair once roundId has passed every logged turnNumber.
    /// </summary>
    public void StartTurn(bool playerTurn, TurnFightData data)
    {
        skipTurnButton.interactable = playerTurn;
        battleStaffShowerInfo.Data = data;
        if ((data.turnNumber + 2) % 2 == 0)
        {
            AddAbilityToLog(null);
        }

        if (!playerTurn)
        {
            DisableButtons();
        }
        else
        {
            StartMove(data);
        }

        StartFightCooldown(data);
    }

    /// <summary>
    /// Remaining time is turnStartedAt plus the allowance minus now, capped at FightTurnMaxTime;
    /// reconnect data uses the max time as the allowance. For example, a 30-second allowance
    /// started 10 seconds ago gives 20.
    /// </summary>
    public void StartFightCooldown(TurnFightData data)
    {
        fightTurnCooldown = Mathf.Min((float)(data.turnStartedAt.AddSeconds(data.IsRecconectData ? SettingsProvider.Instance.FightTurnMaxTime : SettingsProvider.Instance.FightTurnTime) - TimeUtil.Now).TotalSeconds, SettingsProvider.Instance.FightTurnMaxTime);

        // A turn that has already expired is zeroed and SkipTurnClick runs at once, whichever side
        // is to move.
        if (fightTurnCooldown < 0)
        {
            fightTurnCooldown = 0;
            SkipTurnClick();
        }

        cooldownText.color = Color.white;
        cooldownText.fontSize = savedFontSize;
    }

    /// <summary>
    /// Zeroing the value halts the countdown in Update, and "--" replaces the number.
    /// </summary>
    public void StopFightCooldown()
    {
        fightTurnCooldown = 0;
        cooldownText.text = "--";
        cooldownText.fontSize = savedFontSize;
    }

    public void ShowRareInfo()
    {
        ScreenController.Instance.Show<RarePetPopup>();
    }

    /// <summary>
    /// The incoming ids are settings ability ids, mapped to button MetaIds through
    /// SettingsProvider; unknown ids are logged and skipped.
    /// </summary>
    public void ShowLocked(List<int> disabledAbils, BattleEffect effect, bool locked)
    {
        foreach (int item in disabledAbils)
        {
            if (!SettingsProvider.Instance.Abilities.ContainsKey(item))
            {
                Logger.Log(LogMode.Error, LoggerLogType.Battle, "no such ability in settings", item);
            }
            else if (!abilities.ContainsKey(SettingsProvider.Instance.Abilities[item].MetaId))
            {
                Logger.Log(LogMode.Error, LoggerLogType.Battle, "no such meta id in players abilities", item);
            }
            else
            {
                abilities[SettingsProvider.Instance.Abilities[item].MetaId].AffectedAbility = effect;
                abilities[SettingsProvider.Instance.Abilities[item].MetaId].LockImage.gameObject.SetActive(locked);
            }
        }
    }
    public void AbilityButtonsState(ButtonsState state)
    {
        battleStaffShowerInfo.AbilityButtonsState = state;
    }

    /// <summary>
    /// Requires abilities to be built. Stop(true) also stops the particle system's child systems.
    /// </summary>
    public void DisableButtons()
    {
        skipTurnButton.interactable = false;
        foreach (var item in abilities.Values)
        {
			item.Interactable = false;	
			item.SynergyActive = false;
        }

        OnlySkipButtonParticle.Stop(true);
    }

    public void ShowAbility(BattleAbility ability)
    {
        battleStaffShowerInfo.Show(ability);
    }

    public void HideAbility()
    {
        battleStaffShowerInfo.Hide();
    }

    public void ShowAbilityUsed(BattleAbility ability)
    {
        battleStaffShowerUsedAbility.ShowAbilityused(ability);
    }
    
    public void HideAbilityUsed()
    {
        battleStaffShowerUsedAbility.Hide();
    }

    /// <summary>
    /// Fake and tutorial battles have no turn timer.
    /// </summary>
    void Update()
    {
        if (BattleController.Instance.battleType == BattleType.Fake || BattleController.Instance.battleType == BattleType.Tutorial) return;

        if (fightTurnCooldown > 0)
        {
            // The text is set before the decrement and truncated, so 4.99 seconds shows as "4".
            cooldownText.text = ((int)fightTurnCooldown).ToString();
            fightTurnCooldown -= Time.deltaTime;
            // Under 5 seconds the number turns red, under 1.2 seconds input is locked, and under
            // 0.5 seconds the timer stops and SkipTurn is raised if the player still holds the
            // turn.
            if (fightTurnCooldown < 5)
            {
                cooldownText.color = Color.red;
            }
            if (fightTurnCooldown < 1.2f)
            {
                DisableButtons();
            }

            if (fightTurnCooldown < 0.5f)
            {
                StopFightCooldown();
                if (playerTurn)
                    SkipTurn();
            }
        }
    }

    /// <summary>
    /// Parts are hidden by zero scale rather than deactivation, so their objects stay active; the
    /// popup image is disabled instead.
    /// </summary>
    public void ShowBattleUI(bool state)
    {
        Vector3 scale = (state) ? Vector3.one : Vector3.zero;
        headerPanel.transform.localScale = scale;
        timeLeft.gameObject.transform.localScale = scale;
        round.gameObject.transform.localScale = scale;
        roundPopup.gameObject.transform.localScale = scale;
        roundPopupAnimator.gameObject.transform.localScale = scale;
        roundPopupImage.enabled = state;
        grid.gameObject.transform.localScale = scale;
    }

    /// <summary>
    /// Only the static labels are refreshed here; the round label changes on the next turn.
    /// </summary>
    public override void OnLocalizationUpdated()
    {
        timeLeft.text = LocalizationProvider.GetString(StringKey.BATTLE_PANEL_TIME_LEFT);
        skipTurn.text = LocalizationProvider.GetString(StringKey.BATTLE_PANEL_SKIP_TURN);
    }
}
