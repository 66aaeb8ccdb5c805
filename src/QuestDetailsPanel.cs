/*
 * Shows one quest from the account's available quests and lets the player fill up to three pet
 * slots, then start, abort, speed up or claim the quest. Init stores the quest id, rebuilds the
 * slot dictionary for quests past the Avaible state, then calls Refresh. Refresh redraws every
 * text, color and slot from the quest and selectedPets. Picking a pet goes through a
 * PetSelectionPanel whose close action calls Refresh again. Server calls go through
 * QuestsManagement with callbacks that log currency flows to MyGAWrapper and then redraw or show a
 * result popup, while FixedUpdate advances the timer and moves a finished quest to ReadyToCollect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class QuestDetailsPanel : BasePanel
{
	/// <summary>
	/// Looked up again on every access, so each member reads the account's current copy; a missing
	/// id yields a fresh default Quest each time, so nothing set on it lasts between reads.
	/// </summary>
	Quest quest { get { return Account.Instance.AvaibleQuests.ContainsKey(questId) ? Account.Instance.AvaibleQuests[questId] : new Quest(); } }

	/// <summary>
	/// Percent shown to the player: base value, plus a level term, four stat terms and a class
	/// term, clamped to the min and max settings, then multiplied by 100.
	/// </summary>
	private float TotalChanseOfSuccess
	{
		get
		{
			// With no pets the result is 0 before clamping, so the display reads 0% even when the
			// min setting is above zero.
			if (selectedPets.Count == 0) return 0;

			var chance = SettingsProvider.Instance.QuestSettings.baseValue;

			var curLevel = TotalLevel;
			var reqLevel = quest.petsLevelNeeded;
			// Equal levels add K1. Above the requirement the K1 + diff*K3 slope is capped at K2;
			// below it, diff is negative and the slope is floored at K4. Example with K1 0.1, K3
			// 0.01, K2 0.2: a total level of 25 against 20 adds min(0.2, 0.15) = 0.15.
			chance += curLevel == reqLevel ? SettingsProvider.Instance.QuestSettings.K1 : ( curLevel > reqLevel ? Mathf.Min(SettingsProvider.Instance.QuestSettings.K2, SettingsProvider.Instance.QuestSettings.K1 + (curLevel - reqLevel)*SettingsProvider.Instance.QuestSettings.K3) : Mathf.Max(SettingsProvider.Instance.QuestSettings.K4, SettingsProvider.Instance.QuestSettings.K1 + (curLevel - reqLevel)*SettingsProvider.Instance.QuestSettings.K3));
			// Each stat term comes from StatRerquirement with the setting group for that stat; the
			// quest's mojo, ferocity and endurance needs pair with the mana, initiative and
			// stamina totals.
			chance += StatRerquirement(TotalHealth, quest.petsHealthNeeded, SettingsProvider.Instance.QuestSettings.health_K8, SettingsProvider.Instance.QuestSettings.health_K5, SettingsProvider.Instance.QuestSettings.health_K6, SettingsProvider.Instance.QuestSettings.health_K7);
			chance += StatRerquirement(TotalMana, quest.petsMojoNeeded, SettingsProvider.Instance.QuestSettings.mana_K8, SettingsProvider.Instance.QuestSettings.mana_K5, SettingsProvider.Instance.QuestSettings.mana_K6, SettingsProvider.Instance.QuestSettings.mana_K7);
			chance += StatRerquirement(TotalInitiative, quest.petsFerocityNeeded, SettingsProvider.Instance.QuestSettings.initiative_K8, SettingsProvider.Instance.QuestSettings.initiative_K5, SettingsProvider.Instance.QuestSettings.initiative_K6, SettingsProvider.Instance.QuestSettings.initiative_K7);
			chance += StatRerquirement(TotalStamina, quest.petsEnduranceNeeded, SettingsProvider.Instance.QuestSettings.stamina_K8, SettingsProvider.Instance.QuestSettings.stamina_K5, SettingsProvider.Instance.QuestSettings.stamina_K6, SettingsProvider.Instance.QuestSettings.stamina_K7);

			// Scales K8 by the share of needed slots filled with a preferred class; for example, 2
			// matching pets on a 3-pet quest give K8*2/3.
			chance += SettingsProvider.Instance.QuestSettings.K8 * TotalClasses / quest.petsAmountNeeded;

			return Mathf.Clamp(chance, SettingsProvider.Instance.QuestSettings.min, SettingsProvider.Instance.QuestSettings.max) * 100;
		}
	}

	/// <summary>
	/// Equal totals give k8_base. Above the requirement, (Cur - Req)*k6 is capped at k5; below it,
	/// the same negative product is floored at k7. Unlike the level term, no base is added to the
	/// slope: Cur 120, Req 100, k6 0.002 gives min(k5, 0.04).
	/// </summary>
	private float StatRerquirement(int Cur, int Req, float k8_base, float k5, float k6, float k7)
	{
		return Cur == Req ? k8_base : (Cur > Req ? Mathf.Min(k5, (Cur - Req) * k6) : Mathf.Max(k7, (Cur - Req) * k6));
	}


	/// <summary>
	/// Counts selected pets whose class id is in petsClassesNeeded; two pets of the same preferred
	/// class both count.
	/// </summary>
	private int TotalClasses
	{
		get
		{
			if (selectedPets.Count == 0) return 0;

			var amount = 0;

			foreach (var pet in selectedPets.Values)
				 if (quest.petsClassesNeeded.Contains(pet.PetClass.id)) amount++;

			return amount;
		}
	}

	private int TotalLevel
	{
		get
		{
			if (selectedPets.Count == 0) return 0;
			int level = 0;

			foreach (var pet in selectedPets.Values)
				level += pet.Level;

			return level;
		}
	}

	/// <summary>
	/// Each pet's stat is cast to int before it is added, so fractional parts are dropped per pet,
	/// not once on the sum; the other totals work the same way.
	/// </summary>
	private int TotalHealth
	{
		get
		{
			if (selectedPets.Count == 0) return 0;
			int health = 0;

			foreach (var pet in selectedPets.Values)
				health += (int)pet.Stats.MaxHealth;

			return health;
		}
	}

	private int TotalMana
	{
		get
		{
			if (selectedPets.Count == 0) return 0;
			int mana = 0;

			foreach (var pet in selectedPets.Values)
				mana += (int)pet.Stats.Mojo;

			return mana;
		}
	}

	private int TotalStamina
	{
		get
		{
			if (selectedPets.Count == 0) return 0;
			int stamina = 0;

			foreach (var pet in selectedPets.Values)
				stamina += (int)pet.Stats.Endurance;

			return stamina;
		}
	}

	private int TotalInitiative
	{
		get
		{
			if (selectedPets.Count == 0) return 0;
			int initiative = 0;

			foreach (var pet in selectedPets.Values)
				initiative += (int)pet.Stats.Ferocity;

			return initiative;
		}
	}

	

	[SerializeField]
	TextMeshProUGUI Title, Description, Description2, QuestTime, QuestPrice;

	[SerializeField]
	TextMeshProUGUI RewardCaption, RewardValue;
	[SerializeField]
	TextMeshProUGUI Requirements, ChanseOfSuccess, PreferedSpecies;

	[SerializeField]
	TextMeshProUGUI levelValue, levelSelected;

	[SerializeField]
	TextMeshProUGUI healthValue, healthSelected;

	[SerializeField]
	TextMeshProUGUI manaValue, manaSelected;

	[SerializeField]
	TextMeshProUGUI staminaValue, staminaSelected;

	[SerializeField]
	TextMeshProUGUI initiativeValue, initiativeSelected;

	[SerializeField]
	private Slider timeLeftSlider;
	[SerializeField]
	private TextMeshProUGUI timeLeftText;

	[SerializeField]
	private List<Button> PetsButtons;

	[SerializeField]
	private List<Image> PetsImages;

	[SerializeField]
	private List<Image> PetsClasses;

	[SerializeField]
	private GridLayoutGroup specements;

	[SerializeField]
	private GameObject readyToQuest, questing, claimReward;

	[SerializeField]
	private Button startButton;

	[SerializeField]
	private TextMeshProUGUI speedUpText;

	[SerializeField]
	private Sprite lockImage;

	/// <summary>
	/// Keys are slot indices 0 to 2, matching PetsButtons, PetsImages and PetsClasses; a slot with
	/// no key is empty, so the keys need not be contiguous.
	/// </summary>
	private Dictionary<int, Pet> selectedPets = new Dictionary<int, Pet>();

	/// <summary>
	/// Kept from Init so RewardClaimed can look up the quest settings by this id rather than
	/// through quest, which yields a default Quest once the id is gone from AvaibleQuests.
	/// </summary>
	private int questSettingId;
	private string questId;
	public void Init(string questId)
	{
		this.questId = questId;
		questSettingId = quest.id;
		// The panel is reused: the last quest's pets go. A quest that is already started or finished
		// gets its slots rebuilt from the stored pet ids, in order, into keys 0, 1, 2.
		selectedPets.Clear();
		if (quest.State != QuestState.Avaible)
		{
			int i = 0;
			foreach (var pet in quest.petsIds)
				selectedPets.Add(i++, Account.Instance.Pets[pet]);
		}
		Refresh();
	}

	/// <summary>
	/// Checks in order: no pets shows a notice, too little cash opens the shop, otherwise the pet
	/// ids are sent in the dictionary's enumeration order.
	/// </summary>
	public void OnStart()
	{
		if (selectedPets.Count == 0)
		{
			MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.QUESTS_NO_PET_ASSIDNED_TITLE), LocalizationProvider.GetString(StringKey.QUESTS_NO_PET_ASSIDNED_DESCRIPTION), false);
			return;
		}
		if (quest.price > Account.Instance.Cash)
		{
			// Passing OnStart as the continuation reruns every check after a purchase.
			MainController.Instance.ShowPopupToOpenCashShop(quest.price, OnStart);
			return;
		}
		var pets = new List<string>();
		foreach (var pet in selectedPets.Values)
			pets.Add(pet.ID);
		
		// On success, one sink event is logged per nonzero currency in the price, then Refresh
		// redraws the panel for the quest's new state.
		QuestsManagement.StartQuest(quest.idInPlayerList, pets, delegate
		{

			if (quest.price.Gold > 0)
			{
				MyGAWrapper.NewDesignEvent("GOLD_SPEND:Quests:" + quest.id, quest.price.Gold);
				MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "gold", quest.price.Gold, "for starting quest", quest.id.ToString());

			}
			if (quest.price.Diamonds > 0)
			{
				MyGAWrapper.NewDesignEvent("DIAMONDS_SPEND:Quests:" + quest.id, quest.price.Diamonds);
				MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "diamonds", quest.price.Diamonds, "for starting quest", quest.id.ToString());

			}
			if (quest.price.PED > 0)
			{
				MyGAWrapper.NewDesignEvent("PEDS_SPEND:Quests:" + quest.id, quest.price.PED);
				MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "peds", quest.price.PED, "for starting quest", quest.id.ToString());
			}
			EnviromentSoundProvider.Instance.OnPursacheGold();
			Refresh();
		}, MainController.Instance.RequestErrorHappened);
	}

	/// <summary>
	/// After confirmation the cancel request is sent with Close as its success callback. The
	/// analytics calls follow the request at once rather than inside that callback, and record half
	/// of each nonzero price as returned.
	/// </summary>
	public void OnAbort()
	{
		MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.ABORT), "Do you want to abort quest?", delegate
		{
			QuestsManagement.CancelQuest(quest.idInPlayerList, Close, MainController.Instance.RequestErrorHappened);

			if (quest.price.Gold > 0)
			{
				MyGAWrapper.NewDesignEvent("GOLD_RECEIVED:Quests abort:" + quest.id, quest.price.Gold/2);
				MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Source, "gold", quest.price.Gold/2, "abort quest", quest.id.ToString());

			}
			if (quest.price.Diamonds > 0)
			{
				MyGAWrapper.NewDesignEvent("DIAMONDS_RECEIVED:Quests abort:" + quest.id, quest.price.Diamonds/2);
				MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Source, "diamonds", quest.price.Diamonds/2, "abort quest", quest.id.ToString());

			}
			if (quest.price.PED > 0)
			{
				MyGAWrapper.NewDesignEvent("PEDS_RECEIVED:Quests abort:" + quest.id, quest.price.PED/2);
				MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Source, "peds", quest.price.PED/2, "abort quest", quest.id.ToString());
			}
		}, delegate { });
	}

	public void OnSpeedUp()
	{
		MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.SPEED_UP), "Do you want to speed up quest?", delegate
		{
			// Priced inside the confirm callback, so it reflects timeLeft at confirmation; when
			// cash is short, the shop popup reopens OnSpeedUp, including its confirmation.
			var speedupPrice = TimeUtil.TimeToCash(quest.timeLeft, TimeToCashCoefs.Questing);
			if (speedupPrice > Account.Instance.Cash)
			{
				MainController.Instance.ShowPopupToOpenCashShop(speedupPrice, OnSpeedUp);
				return;
			}
			QuestsManagement.SpeedUpQuest(quest.idInPlayerList, (long)quest.timeLeft, delegate
			{

				if (speedupPrice.Gold > 0)
				{
					MyGAWrapper.NewDesignEvent("GOLD_SPEND:Quests speedup:" + quest.id, speedupPrice.Gold);
					MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "gold", speedupPrice.Gold, "speedup quest", quest.id.ToString());

				}
				if (speedupPrice.Diamonds > 0)
				{
					MyGAWrapper.NewDesignEvent("DIAMONDS_SPEND:Quests speedup:" + quest.id, speedupPrice.Diamonds);
					MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "diamonds", speedupPrice.Diamonds, "speedup quest", quest.id.ToString());

				}
				if (speedupPrice.PED > 0)
				{
					MyGAWrapper.NewDesignEvent("PEDS_SPEND:Quests speedup:" + quest.id, speedupPrice.PED);
					MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Sink, "peds", speedupPrice.PED, "speedup quest", quest.id.ToString());
				}
				EnviromentSoundProvider.Instance.OnPursacheDiamond();
				// The success path reuses RewardClaimed, so a sped-up quest shows the same result
				// popup as a normal claim.
				RewardClaimed();
			}, MainController.Instance.RequestErrorHappened);
		}, delegate { });
	}

	public void OnClaimReward()
	{
		// RewardClaimed runs only after the server call succeeds; on failure the panel stays as it
		// is.
		QuestsManagement.CompleteQuest(quest.idInPlayerList, RewardClaimed, MainController.Instance.RequestErrorHappened);
	}

	/// <summary>
	/// Reads the account's per-quest result flag for questId. True shows the reward popup, logs
	/// each nonzero reward and opens PetReceivedPanel when a pet is granted. False shows the
	/// failure popup. Both popups close this panel when dismissed; with no entry for questId
	/// nothing is shown.
	/// </summary>
	public void RewardClaimed()
	{
		
		foreach (var reward in Account.Instance.QuestsRewards)
		{
			if (reward.Key == questId)
			{
				if (reward.Value)
				{
					// Uses questSettingId, not quest, because the account entry may already be
					// gone at this point.
					var q = SettingsProvider.Instance.Quests[questSettingId];
					MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.QUESTS_PASSED_TITLE), LocalizationProvider.GetString(StringKey.QUESTS_PASSED_WELL_DESCRIPTION) + "\n"+q.GerRewardLine(false), null, "Take it!", null, string.Empty, false).AddCloseActions(Close);

					if (q.rewardCash.Gold > 0)
					{
						MyGAWrapper.NewDesignEvent("GOLD_RECEIVED:Quests:" + q.id, q.rewardCash.Gold);
						MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Source, "gold", q.rewardCash.Gold, "from quest", q.id.ToString());

					}
					if (q.rewardCash.Diamonds > 0)
					{
						MyGAWrapper.NewDesignEvent("DIAMONDS_RECEIVED:Quests:" + q.id, q.rewardCash.Diamonds);
						MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Source, "diamonds", q.rewardCash.Diamonds, "from quest", q.id.ToString());

					}
					if (q.rewardCash.PED > 0)
					{
						MyGAWrapper.NewDesignEvent("PEDS_RECEIVED:Quests:" + q.id, q.rewardCash.PED);
						MyGAWrapper.NewResourceEvent(MyGAWrapper.GAResourceFlowType.Source, "peds", q.rewardCash.PED, "from quest", q.id.ToString());
					}
					if(q.rewardPetId > 0)
					{
						MyGAWrapper.NewDesignEvent("PET_RECEICVED:QUESTS:" + q.id, q.rewardPetId);
					}
					if(q.rewardBattlePackId > 0)
					{
						MyGAWrapper.NewDesignEvent("BATTLEPACK_RECEICVED:QUESTS:" + q.id, q.rewardBattlePackId);
					}
					if (q.rewardPetId > 0)
						ScreenController.Instance.Show<PetReceivedPanel>(false).Init(q.rewardPetId);
				}
				else
				{
					MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.QUESTS_PASSED_TITLE), LocalizationProvider.GetString(StringKey.QUESTS_PASSED_BAD_DESCRIPTION), null, "Okay:(", null, string.Empty, false).AddCloseActions(Close);
				}
			}
		}
	}
	
	/// <summary>
	/// A linear scan over at most three slots, used to hide pets already placed in any slot from
	/// the selection list.
	/// </summary>
	private bool ContainsPet(string petId)
	{
		foreach (var p in selectedPets.Values)
		{
			if (p.ID == petId) return true;
		}
		return false;
	}

	/// <summary>
	/// Only quests in the Avaible state can be edited; buttonId is the slot index, and that slot's
	/// current pet is captured before the selection panel opens.
	/// </summary>
	public void OnPetSelect(int buttonId)
	{
		if (quest.State != QuestState.Avaible) return;

		Pet selectedPetId = null;
		if (selectedPets.ContainsKey(buttonId))
			selectedPetId = selectedPets[buttonId];


		var selectionPanel = ScreenController.Instance.Show<PetSelectionPanel>(true);
		// Refresh runs whenever the selection panel closes, so the slots redraw however the
		// selection ended.
		selectionPanel.AddCloseActions(Refresh);

		var petItems = new List<PetItemStables>();

		// Fills the grid with the slot's current pet first, whose click removes it from the slot,
		// then every account pet not already in a slot. Pets that cannot be selected are still
		// listed, but get no handlers.
		selectionPanel.Init(LocalizationProvider.GetString(StringKey.PET_SELECTION_PANEL_TITLE), delegate (GridLayoutGroup grid, Action Close)
		{
			if (selectedPetId != null)
			{
				var petItemasset = ResourcesManager.GetUIPrefab("PetItemStables");
				var petItemObj = UnityEngine.Object.Instantiate(petItemasset);
				petItemObj.transform.SetParent(grid.transform, false);
				var p = petItemObj.GetComponent<PetItemStables>();
				p.Init(selectedPetId, PetItemStablesEnum.Normal, true);
				p.ClickEmpty += Close;
				p.Click += (petItem) => OnSelectedRemove(petItem, buttonId);
				petItems.Add(p);
			}
			foreach (var pet in Account.Instance.Pets.Values)
			{
				if (ContainsPet(pet.ID)) continue;
				var petItemasset = ResourcesManager.GetUIPrefab("PetItemStables");
				var petItemObj = UnityEngine.Object.Instantiate(petItemasset);
				petItemObj.transform.SetParent(grid.transform, false);
				var p = petItemObj.GetComponent<PetItemStables>();

				if (pet.GetStateAvailableToSelect)
				{
					p.Init(pet, pet.Stats.LowHP ? PetItemStablesEnum.NotHealthy : PetItemStablesEnum.Normal);
					p.ClickEmpty += Close;
					// When the slot already holds a pet, an empty click on an available item also
					// clears that slot, as well as closing the panel.
					if (selectedPetId!=null) p.ClickEmpty += () => selectedPets.Remove(buttonId);
					p.Click += (petItem) => OnSelected(petItem, buttonId);
				}
				else
				{
					p.Init(pet, PetItemStablesEnum.NonAvaibleToSelect);
				}
				petItems.Add(p);
			}

			// Orders items with a null Pet first, then pets in the Normal state before all others,
			// and within each group higher level first; for example, Normal pets at levels 5 and 9
			// come out as 9 then 5.
			petItems.Sort((petItem1, petItem2) =>
			{
				if (petItem1.Pet == null)
					return -1;

				if (petItem2.Pet == null)
					return -1;

				if (petItem1.Pet.State == PetState.Normal)
				{
					if (petItem2.Pet.State == PetState.Normal)
						return petItem2.Pet.Level.CompareTo(petItem1.Pet.Level);
					else
						return -1;
				}
				else
				{
					if (petItem2.Pet.State == PetState.Normal)
						return 1;
					else
						return petItem2.Pet.Level.CompareTo(petItem1.Pet.Level);
				}
			});
			// The grid children were created in account order, so moving each one to the end in
			// sorted order makes the on-screen order match the sorted list.
			foreach (var petItem in petItems)
				petItem.transform.SetAsLastSibling();
			}, delegate (GridLayoutGroup filterGrid, GridLayoutGroup petsGrid)
			{
				// The second delegate builds exclusive filter buttons, "Any" and then one per pet
				// class; a click makes every filter interactable again and then disables only the
				// clicked one.
				var imageAsset = ResourcesManager.GetUIPrefab("Image");
				var imageObj = UnityEngine.Object.Instantiate(imageAsset);
				imageObj.transform.SetParent(filterGrid.transform, false);
				var image = imageObj.GetComponent<ImageItem>();

				var filters = new List<ImageItem>();
				image.InitAll(string.Empty, "Any", null);
				image.Click += (selected) =>
				{
					foreach(var f in filters)
						f.Interactable = true;

					selected.Interactable = false;

					EnviromentSoundProvider.Instance.OnFilterClick();
					if (petsGrid.transform.childCount > 0)
					{
						foreach(var petItem in petItems)
							petItem.gameObject.SetActive(true);

						selectionPanel.scroll.Refresh();
					}

					
					// Under "Any", the empty message depends only on whether the pet grid has any
					// children.
					selectionPanel.noSuchTypePetsText.gameObject.SetActive(petsGrid.transform.childCount == 0);

				};
				filters.Add(image);
				// Clicked at once so "Any" starts selected and every item starts visible.
				image.OnClick();

				foreach (var cl in SettingsProvider.Instance.PetClasses.Values)
				{
					imageAsset = ResourcesManager.GetUIPrefab("Image");
					imageObj = UnityEngine.Object.Instantiate(imageAsset);
					imageObj.transform.SetParent(filterGrid.transform, false);
					image = imageObj.GetComponent<ImageItem>();

					image.InitAll(string.Empty, cl.ClassName, cl.ClassIcon);
					image.Click += (selected) =>
					{
						foreach (var f in filters)
							f.Interactable = true;

						selected.Interactable = false;

						EnviromentSoundProvider.Instance.OnFilterClick();
						if (petsGrid.transform.childCount > 0)
						{
							// Matching compares the pet's class name string with the button text,
							// which was set from cl.ClassName when the button was made.
							foreach (var petItem in petItems)
								petItem.gameObject.SetActive(petItem.Pet.PetClass.ClassName.ToString() == selected.Text);
							selectionPanel.scroll.Refresh();
						}
						// Decides the empty message by checking whether any item is still active
						// after filtering.
						var hasShowingPets = false;
						foreach (var petItem in petItems)
						{
							if (petItem.gameObject.activeInHierarchy)
							{
								hasShowingPets = true;
								break;
							}
						}
						selectionPanel.noSuchTypePetsText.gameObject.SetActive(hasShowingPets == false);

				};
					filters.Add(image);
				}

		}, false);
	}

	/// <summary>
	/// Removes the slot's pet, then redraws; Refresh runs again when the selection panel closes.
	/// </summary>
	private void OnSelectedRemove(PetItemStables petItem, int buttonId)
	{
		selectedPets.Remove(buttonId);
		Refresh();
	}

	/// <summary>
	/// Stores the picked pet under the slot index that opened the selection panel.
	/// </summary>
	private void OnSelected(PetItemStables petItem, int buttonId)
	{
		selectedPets.Add(buttonId, petItem.Pet);
		Refresh();
	}


	/// <summary>
	/// Toggles the three state groups, then shows each requirement next to the selected total in
	/// brackets: green above, red below, white when equal. For example, a need of 20 against a
	/// total of 18 shows "(18)" in red.
	/// </summary>
	private void Refresh()
	{
		
		readyToQuest.SetActive(quest.State == QuestState.Avaible);
		questing.SetActive(quest.State == QuestState.InProgres);
		claimReward.SetActive(quest.State == QuestState.ReadyToCollect);
		Title.text = quest.Name;
		Description.text = Description2.text = quest.Description;
		QuestTime.text = quest.TimeInString + "<sprite=4>";
		QuestPrice.text = quest.price.ToString();
		// The price turns red when it exceeds the account's cash, using the same comparison
		// OnStart applies before starting.
		QuestPrice.color = quest.price > Account.Instance.Cash ? Color.red : Color.white;
		levelValue.text = quest.petsLevelNeeded.ToString();
		healthValue.text = quest.petsHealthNeeded.ToString();
		manaValue.text = quest.petsMojoNeeded.ToString();
		staminaValue.text = quest.petsEnduranceNeeded.ToString();
		initiativeValue.text = quest.petsFerocityNeeded.ToString();

		var totalLevel = TotalLevel;
		levelSelected.text = string.Format("({0})", totalLevel.ToString());
		levelSelected.color = totalLevel>quest.petsLevelNeeded ? Color.green : (totalLevel<quest.petsLevelNeeded ? Color.red : Color.white);

		var totalHealth = TotalHealth;
		healthSelected.text = string.Format("({0})", totalHealth.ToString());
		healthSelected.color = totalHealth > quest.petsHealthNeeded ? Color.green : (totalHealth < quest.petsHealthNeeded ? Color.red : Color.white);

		var totalMana = TotalMana;
		manaSelected.text = string.Format("({0})", totalMana.ToString());
		manaSelected.color = totalMana > quest.petsMojoNeeded ? Color.green : (totalMana < quest.petsMojoNeeded ? Color.red : Color.white);

		var totalStamina = TotalStamina;
		staminaSelected.text = string.Format("({0})", totalStamina.ToString());
		staminaSelected.color = totalStamina > quest.petsEnduranceNeeded ? Color.green : (totalStamina < quest.petsEnduranceNeeded ? Color.red : Color.white);

		var totalInitiative = TotalInitiative;
		initiativeSelected.text = string.Format("({0})", totalInitiative.ToString());
		initiativeSelected.color = totalInitiative > quest.petsFerocityNeeded ? Color.green : (totalInitiative < quest.petsFerocityNeeded ? Color.red : Color.white);

		RewardCaption.text = LocalizationProvider.GetString(StringKey.QUESTS_REWARD);
		RewardValue.text = quest.GerReward();

		ChanseOfSuccess.text = string.Format(LocalizationProvider.GetString(StringKey.QUESTS_CHANCE_OF_SUCCESS)+"\n{0:0}%",TotalChanseOfSuccess);
		PreferedSpecies.text = LocalizationProvider.GetString(StringKey.QUESTS_CLASSES_PREFERED);

		if (quest.State == QuestState.InProgres)
		{
			timeLeftSlider.maxValue = quest.duration;
			timeLeftSlider.value = quest.timeLeft;
			timeLeftText.text = quest.TimeLeftInString;
			speedUpText.text = TimeUtil.TimeToCash(quest.timeLeft, TimeToCashCoefs.Questing).ToString();
		}

		// Class icons are only built while the container has no children, so later Refresh calls
		// do not add duplicates.
		if(specements.transform.childCount == 0)
		if (quest.petsClassesNeeded.Count>0)
		{
			foreach (var spec in quest.petsClassesNeeded)
			{
				var imageAsset = ResourcesManager.GetUIPrefab("Image");
				var imageObj = UnityEngine.Object.Instantiate(imageAsset);
				imageObj.transform.SetParent(specements.transform, false);
				var image = imageObj.GetComponent<ImageItem>();
					image.Button.transition = Selectable.Transition.None;
					image.InitSprite(ResourcesManager.GetClassSprite(spec));
			}

		}

		// Every slot is first reset to locked and grayscale, with its class icon taken from
		// selectedPets or cleared when the slot is empty.
		for (int i = 0; i<3; i++)
		{
			PetsButtons[i].interactable = false;
			PetsButtons[i].image.material = ResourcesManager.GetGrayscale();
			PetsImages[i].overrideSprite = lockImage;

			PetsClasses[i].overrideSprite = selectedPets.ContainsKey(i)?selectedPets[i].PetClass.ClassIcon:null;
		}

			// For a quest that can still be edited, the first petsAmountNeeded slots are unlocked,
			// so that count must not exceed the three slot lists.
			if (quest.State == QuestState.Avaible)
		{
			for (int i = 0; i < quest.petsAmountNeeded; i++)
			{
				PetsButtons[i].interactable = true;
				PetsButtons[i].image.material = null;
				PetsImages[i].overrideSprite = null;
			}
		}

		// Occupied slots show the pet's art whatever the quest state; for started quests the
		// buttons are interactable, but OnPetSelect returns early.
		for (int i = 0; i < 3; i++)
		{
			if (selectedPets.ContainsKey(i))
			{
				PetsButtons[i].interactable = true;
				PetsButtons[i].image.overrideSprite = selectedPets[i].BackgroundSmall;
				PetsImages[i].overrideSprite = selectedPets[i].ImageSmall;
				PetsButtons[i].image.material = null;

				PetsClasses[i].overrideSprite = selectedPets[i].PetClass.ClassIcon;;

			}
		}

	}

	/// <summary>
	/// Runs on Unity's fixed timestep, refreshing the timer and speed-up price while questing; the
	/// slider here shows elapsed time, duration minus timeLeft.
	/// </summary>
	private void  FixedUpdate()
	{
		if (quest.State == QuestState.InProgres)
		{
			timeLeftSlider.value = quest.duration - quest.timeLeft;
			timeLeftText.text = quest.TimeLeftInString;
			speedUpText.text = TimeUtil.TimeToCash(quest.timeLeft, TimeToCashCoefs.Questing).ToString();
			// Completion sets the state on the account's quest object itself, and Refresh then
			// swaps to the claim-reward group.
			if (quest.Complited)
			{
				quest.State = QuestState.ReadyToCollect;
				Refresh();
			}
		}
	}
}
