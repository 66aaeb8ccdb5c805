// The game's prefabs as Unity's prefab files hold them, beyond the blank objects the engine stand-in gives their fields:
// the library's line holder follows the level grid, and its pager of ability cards copies a card; a pet model's animator
// controller sits beside its Animator, its agent on its root walks it over the free ground behind the spots (the town's
// back right corner, where it spawns), idling a few seconds between walks, and its level-up sparkles are particles; a
// stables pet item's state objects are its buttons; a building moves up and down by its BuildingAnimator, told of its
// Animator's states by the StateInfoSender on its controller; a gold mine's coins collect animator flies up to ten coins
// to the HUD, a tenth of a second apart; the confirm popup's captions are on their buttons; the battle's cards and
// fighters' stats, below.
using StandIn;
using UnityEngine;
using UnityEngine.UI;

public static class Prefabs
{
	public static void Register()
	{
		Host.PrefabShapes["LibraryPanel"] = panel =>
		{
			LibraryPanel library = panel.GetComponent<LibraryPanel>();
			Folower folower = Get<Transform>(library, "lineRenderersHolder").gameObject.AddComponent<Folower>();
			folower.folower = Get<GridLayoutGroup>(library, "grid");
			Get<DeepGrid>(library, "deepGrid").InstaceToInstatiate = Resources.Load<GameObject>("UI/LibraryAbilityCard");
		};
		Host.PrefabShapes["SceneWalkingAI"] = pet =>
		{
			pet.GetComponentInChildren<PetAnimatorController>().gameObject.AddComponent<Animator>();
			SceneWalkingAI walking = pet.GetComponent<SceneWalkingAI>();
			Scenes.Set(walking, "navMeshAgent", pet.AddComponent<NavMeshAgent>());
			Scenes.Set(walking, "idleTimeBounds", new Vector2(2f, 6f));
			Scenes.Set(walking, "bottomLeftWalkingLimit", new Vector2(4f, 5f));
			Scenes.Set(walking, "topRightWalkingLimit", new Vector2(20f, 12f));
		};
		// The battle's ability card holds its button beside the card helper; a fighter's stats lines sit in its stats panel.
		Host.PrefabShapes["FightCardHelper"] = card =>
		{
			card.name = "FightAbilityButton";
			Host.Fill(card.GetComponent<BattleAbilityButton>());
		};
		Host.PrefabShapes["BattlePanel"] = panel =>
		{
			foreach (BattlePlayerController fighter in panel.GetComponentsInChildren<BattlePlayerController>(true))
				foreach (string line in new[] { "ManaRegen", "InitiativeChance", "ResistanceChance", "CritChance" })
				{
					Get<Component>(fighter, line + "Text").transform.SetParent(Get<GameObject>(fighter, "statsPanel").transform, false);
					Get<Component>(fighter, line + "Value").transform.SetParent(Get<GameObject>(fighter, "statsPanel").transform, false);
				}
		};
		Host.PrefabShapes["LevelUpEffectBehaviour"] = sparkles => sparkles.AddComponent<ParticleSystem>();
		Host.PrefabShapes["GoldCollectAnimator"] = coins =>
		{
			GoldCollectAnimator animator = coins.GetComponent<GoldCollectAnimator>();
			Scenes.Set(animator, "coinsCount", 10);
			Scenes.Set(animator, "delayToNextCoin", 0.1f);
		};
		Host.PrefabShapes["ConfirmPopupPanel"] = popup =>
		{
			ConfirmPopupPanel confirm = popup.GetComponent<ConfirmPopupPanel>();
			Get<Component>(confirm, "okButtonTitle").transform.SetParent(Get<GameObject>(confirm, "buttonOk").transform, false);
			Get<Component>(confirm, "cancelButtonTitle").transform.SetParent(Get<GameObject>(confirm, "buttonCancel").transform, false);
		};
		Host.PrefabShapes["PetItemStables"] = item =>
		{
			PetItemStables stables = item.GetComponent<PetItemStables>();
			foreach (string state in new[] { "normal", "readyForPet", "avaibleOnNextLevel" })
				Get<GameObject>(stables, state).AddComponent<Button>();
		};
		foreach (string building in new[] { "BaseBuilding", "GymBuilding", "CityHallBuilding", "ForestBuilding", "MarketplaceBuilding", "StablesBuilding", "VeterinarianBuilding", "VaultBuilding", "LibraryBuilding", "GoldMineBuilding" })
			Host.PrefabShapes[building] = Building;
	}

	static void Building(GameObject building)
	{
		Animator animator = building.AddComponent<Animator>();
		Host.AddStateBehaviour(animator, new StateInfoSender());
		BuildingAnimator buildingAnimator = building.AddComponent<BuildingAnimator>();
		buildingAnimator.GetType().GetField("animator", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(buildingAnimator, animator);
	}

	static T Get<T>(object target, string field)
	{
		return (T)target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(target);
	}
}
