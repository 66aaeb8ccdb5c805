using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads the game's assets from Resources. UI prefabs are cached by name (Loader preloads the
/// big ones); getters named ...Prefab/Particles/Pad that callers reparent return a ready
/// instance, the others return the asset itself.
/// </summary>
public static class ResourcesManager
{
	private static readonly Dictionary<string, GameObject> uiPrefabs = new Dictionary<string, GameObject>();

	public static GameObject GetUIPrefab(string name)
	{
		// The battle's effect popup prefab holds a DelayedEffectPopup.
		if (name == "DelayedDescriptionPopup")
			return GetUIPrefab("DelayedEffectPopup");
		// A pet slot's state objects are its buttons.
		if (name == "PetItemStables" && !uiPrefabs.ContainsKey(name))
		{
			GameObject slot = Resources.Load<GameObject>("UI/PetItemStables");
			foreach (string state in new[] { "normal", "readyForPet", "avaibleOnNextLevel" })
				slot.transform.Find(state).gameObject.AddComponent<UnityEngine.UI.Button>();
			uiPrefabs[name] = slot;
		}
		GameObject prefab;
		if (!uiPrefabs.TryGetValue(name, out prefab) || prefab == null)
		{
			// The prefabs "Image" and "BuildingButton" are the game's image buttons, ImageItems; "ChooseItem" is a
			// ChooseItemUIBehaviour; "FriendReguestItem" holds a FriendRequestItem.
			prefab = Resources.Load<GameObject>("UI/" + (name == "Image" || name == "BuildingButton" ? name + "/ImageItem"
				: name == "ChooseItem" ? "ChooseItem/ChooseItemUIBehaviour" : name == "FriendReguestItem" ? "FriendRequestItem" : name));
			uiPrefabs[name] = prefab;
		}
		return prefab;
	}

	public static GameObject GetGameObject(string resourcesPath)
	{
		return Resources.Load<GameObject>(resourcesPath);
	}

	public static Sprite GetSprite(string resourcesPath)
	{
		return Resources.Load<Sprite>(resourcesPath);
	}

	public static Material GetGrayscale()
	{
		return Resources.Load<Material>("Materials/Grayscale");
	}

	public static Material GetDivisionBadgesUIMaterial()
	{
		return Resources.Load<Material>("Materials/DivisionBadgesUI");
	}

	public static GameObject GetPetPad()
	{
		return Create("Prefabs/PetPad/MeshRenderer");
	}

	public static GameObject GetRarityParticles()
	{
		return Create("Prefabs/RarityParticles/ParticleSystem");
	}

	public static Sprite GetClassSprite(int classId)
	{
		return GetSprite("Sprites/Classes/" + classId);
	}

	public static Sprite GetResourcesPackSprite(string suffix)
	{
		return GetSprite("Sprites/Packs/Pack" + suffix);
	}

	public static Sprite GetPetImageSprite(string prefabId)
	{
		return GetSprite("Sprites/Pets/" + prefabId);
	}

	public static Sprite GetPetImageSmallSprite(string prefabId)
	{
		return GetSprite("Sprites/PetsSmall/" + prefabId);
	}

	public static Sprite GetPetBackgroundSmall(string rarity)
	{
		return GetSprite("Sprites/PetBackgrounds/Small" + rarity);
	}

	public static Sprite GetPetBackgroundBig(string rarity)
	{
		return GetSprite("Sprites/PetBackgrounds/Big" + rarity);
	}

	public static GameObject GetRarityCardParticles(string rarity)
	{
		return Create("Particles/RarityCard" + rarity);
	}

	public static GameObject GetRaritySmallCardParticles(string rarity)
	{
		return Create("Particles/RaritySmallCard" + rarity);
	}

	/// <summary>
	/// A new pet model; the last path segment names its root component: the walking AI, which holds
	/// the model's animator and navigation agent.
	/// </summary>
	public static GameObject GetPetPrefab(string prefabId)
	{
		return Create("Pets/" + prefabId + "/SceneWalkingAI");
	}

	/// <summary>
	/// A walking pet's health bar: the Slider that WalkablePet finds in it.
	/// </summary>
	public static GameObject GetWalkPetUIPrefab()
	{
		return Create("UI/WalkPetUI/Slider");
	}

	/// <summary>
	/// A new building model for the id and level, carrying the building's behaviour.
	/// </summary>
	public static GameObject GetBuildingPrefab(int id, int level)
	{
		return Create("Buildings/" + id + "/" + level + "/" + BuildingClass(id));
	}

	private static string BuildingClass(int id)
	{
		switch (id)
		{
			case 0: return "SpotBuilding";
			case 1: return "GymBuilding";
			case 2: return "CityHallBuilding";
			case 3: return "ForestBuilding";
			case 4: return "MarketplaceBuilding";
			case 5: return "StablesBuilding";
			case 6: return "VeterinarianBuilding";
			case 7: return "VaultBuilding";
			case 8: return "LibraryBuilding";
			case 20: return "GoldMineBuilding";
			default: return "BaseBuilding";
		}
	}

	public static Construction GetBuildingConstructingPrefab(Transform parent)
	{
		GameObject prefab = Resources.Load<GameObject>("Prefabs/Construction");
		if (prefab == null)
			return null;
		GameObject go = Object.Instantiate(prefab, parent, false);
		return go.GetComponent<Construction>();
	}

	public static Sprite GetBuilding2DSprite(string id)
	{
		return GetSprite("Sprites/Buildings/" + id);
	}

	public static Sprite GetBeastChapterBackground(int chapter)
	{
		return GetSprite("Sprites/Chapters/Background" + chapter);
	}

	public static Sprite GetBeastChapterImageSprite(int chapter)
	{
		return GetSprite("Sprites/Chapters/" + chapter);
	}

	public static Sprite GetAbilityImageSprite(int id)
	{
		return GetSprite("Sprites/Abilities/" + id);
	}

	public static Sprite GetBuffSprite(int imageId)
	{
		return GetSprite("Sprites/Buffs/" + imageId);
	}

	/// <summary>
	/// A new effect object for the particle id, or null when there is none.
	/// </summary>
	public static GameObject GetAbilityEfect(string particleId)
	{
		return Create("Effects/" + particleId + "/BaseBattleEffect");
	}

	public static AudioClip GetAbilitySound(string particleId)
	{
		return Resources.Load<AudioClip>("Sounds/Abilities/" + particleId);
	}

	public static Sprite GetBattlePackSprite(int bid)
	{
		return GetSprite("Sprites/BattlePacks/" + bid);
	}

	public static GameObject GetBattlePackEffect(int bid)
	{
		return GetGameObject("BattlePacks/" + bid + "/BattlePackEffectsHolder");
	}

	public static Sprite GetFriendAchievementSprite(string index)
	{
		return GetSprite("Sprites/FriendAchievements/" + index);
	}

	private static GameObject Create(string resourcesPath)
	{
		GameObject prefab = GetGameObject(resourcesPath);
		return prefab != null ? Object.Instantiate(prefab) : null;
	}
}
