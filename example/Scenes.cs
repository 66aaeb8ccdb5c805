// The game's scenes, built in code as Unity would load them: each object with its components, in the order
// that their Awake calls need; the engine stand-in fills the rest of their serialized fields with blank objects.
using StandIn;
using UnityEngine;

public static class Scenes
{
	public const string Version = "v1.00";

	public static void Register()
	{
		Host.Version = Version;
		Host.PrefabClasses["CoinsCollectAnimator"] = "GoldCollectAnimator";
		// A walking pet's level-up sparkles.
		Host.PrefabClasses["LevelUpParticles"] = "LevelUpEffectBehaviour";
		// The battle's ability card: a BattleAbilityButton that shows its card while held.
		Host.PrefabClasses["FightAbilityButton"] = "FightCardHelper";
		Host.RegisterScene("Loader", 0, BuildLoader);
		Host.RegisterScene("Main", 1, BuildMain);
		Host.RegisterScene("Fight 1", 2, BuildFight);
		Host.RegisterScene("Fight 2", 3, BuildFight);
		Host.RegisterScene("Fight 3c", 4, BuildFight);
		Prefabs.Register();
	}

	static T Add<T>(string name) where T : Component
	{
		return new GameObject(name).AddComponent<T>();
	}

	// A serialized field as the scene file would set it.
	internal static void Set(object target, string field, object value)
	{
		target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
	}

	static object Get(object target, string field)
	{
		return target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).GetValue(target);
	}

	static void BuildLoader()
	{
		Add<Loader>("Loader");
	}

	static void BuildMain()
	{
		Add<ConnectionManager>("ConnectionManager");
		Add<DoOnMainThread>("DoOnMainThread");
		MainController main = Add<MainController>("MainController");
		main.Purchaser = main.gameObject.AddComponent<Purchaser>();
		Add<ScreenController>("ScreenController").gameObject.AddComponent<Canvas>();
		Add<TutorialManager>("TutorialManager");
		Add<UISetingsHolder>("UISetingsHolder");
		Add<HUDFPS>("HUDFPS");

		GameObject camera = new GameObject("MainCamera");
		camera.tag = "MainCamera";
		camera.AddComponent<Camera>();
		camera.AddComponent<AudioListener>();
		MainCameraController cameraController = camera.AddComponent<MainCameraController>();
		Set(cameraController, "minDistance", 20f);
		Set(cameraController, "maxDistance", 60f);
		camera.transform.position = new Vector3(0f, 30f, -30f);
		camera.transform.LookAt(Vector3.zero);
		// The ground the camera measures its distance to.
		GameObject ground = new GameObject("Ground");
		ground.layer = LayerMask.NameToLayer("Ground");
		ground.transform.position = new Vector3(0f, -1.5f, 0f);
		ground.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
		Add<InputController>("InputController").gameObject.AddComponent<MouseInputComponent>();
		Add<ShadowMapCamera>("ShadowMapCamera");
		Add<DynamicShadowCamera>("DynamicShadowCamera");

		BuildCity();

		Add<EnviromentSoundProvider>("EnviromentSoundProvider");
		WalkingPetsManager walkingPets = Add<WalkingPetsManager>("WalkingPetsManager");
		// The places the pets walk from: the free corner beside the back row of spots, clear of their colliders.
		walkingPets.spawnPositions = new Transform[2];
		for (int i = 0; i < walkingPets.spawnPositions.Length; i++)
		{
			walkingPets.spawnPositions[i] = new GameObject("SpawnPosition" + i).transform;
			walkingPets.spawnPositions[i].SetParent(walkingPets.transform, false);
			walkingPets.spawnPositions[i].localPosition = new Vector3(8f + i * 8f, 0f, 8f);
		}
		Add<NotificationController>("NotificationController");
		// The toast's content is hidden until its animation plays it, as in its prefab.
		NewAchievementPanel toast = Add<NewAchievementPanel>("NewAchievementPanel");
		GameObject content = new GameObject("content");
		content.transform.SetParent(toast.transform, false);
		content.SetActive(false);
		Set(toast, "content", content);
		Add<LocalPushNotifications>("LocalPushNotifications");
		Add<MyGAWrapper>("MyGAWrapper");
		Add<FacebookHTTPTokenReceiver>("FacebookHTTPTokenReceiver");
		GameObject effect = new GameObject("ConstructionFinishedEffect");
		effect.AddComponent<ParticleSystem>();
		effect.SetActive(false);
		Set(Add<CityArt>("CityArt"), "constructionFinishedEffectPrefab", effect);
		// The gym panel's prefab holds a text prefab for its hour labels.
		Set(ResourcesManager.GetUIPrefab("GymPanel").GetComponent<GymPanel>(), "sliderTextPrefab", Resources.Load<GameObject>("UI/GymPanel/SliderText/TextMeshProUGUI"));
		Add<BattleController>("BattleController");
	}

	// The city: a spot for every place a building can stand, on a grid in front of the camera, each with its
	// empty-spot building and a collider to tap.
	public static readonly int[] SpotIds = { 1, 2, 3, 4, 5, 6, 7, 8, 20, 21, 22, 23, 24 };

	static void BuildCity()
	{
		City city = Add<City>("City");
		GameObject holder = new GameObject("SpotsHolder");
		holder.transform.SetParent(city.transform);
		Set(city, "SpotsHolder", holder);
		for (int i = 0; i < SpotIds.Length; i++)
		{
			GameObject spotGO = new GameObject("Spot" + SpotIds[i]);
			spotGO.transform.SetParent(holder.transform);
			spotGO.transform.position = new Vector3((i % 5 - 2) * 8f, 0f, (i / 5 - 1) * 8f);
			Spot spot = spotGO.AddComponent<Spot>();
			spot.spotId = SpotIds[i];
			GameObject meshRoot = new GameObject("meshRoot");
			meshRoot.transform.SetParent(spotGO.transform, false);
			meshRoot.AddComponent<BoxCollider>().size = new Vector3(6f, 2f, 6f);
			GameObject empty = new GameObject("SpotBuilding");
			empty.transform.SetParent(meshRoot.transform, false);
			SpotBuilding spotBuilding = empty.AddComponent<SpotBuilding>();
			new GameObject("mesh").transform.SetParent(empty.transform, false);
			Set(spot, "meshRoot", meshRoot);
			Set(spot, "spot", spotBuilding);
			Set(spot, "_baseBuilding", spotBuilding);
		}
	}

	// A fight scene: the two pets facing each other, the fight camera and the intro.
	static void BuildFight()
	{
		BattleScene scene = Add<BattleScene>("BattleScene");
		scene.PlayerPet = new GameObject("PlayerPet").AddComponent<BasePet>();
		scene.EnemyPet = new GameObject("EnemyPet").AddComponent<BasePet>();
		scene.PlayerPet.enemy = scene.EnemyPet;
		scene.EnemyPet.enemy = scene.PlayerPet;
		scene.Camera = new GameObject("FightCamera").AddComponent<Camera>();
		Host.Fill(scene);
		Object.DestroyImmediate(scene.panel.gameObject);
		scene.panel = null;
		// The fight camera's controller sits on its camera (the end's ShowPetAnimation aims that camera).
		Add<BattleCameraController>("BattleCameraController").gameObject.AddComponent<Camera>();
		IntroBattleController intro = Add<IntroBattleController>("IntroBattleController");
		// The intro's camera flights, each as long as the intro waits before it shows the battle UI (a rare beast's 10 s).
		Set(intro, "introAnimationPlayer", IntroFlight(5.5f));
		Set(intro, "rareIntroAnimationPlayer", IntroFlight(10f));
		// The rare beast's banner holds its text; it and its background show only in a rare beast's intro.
		Host.Fill(intro);
		GameObject banner = (GameObject)Get(intro, "rareBeast");
		((Component)Get(intro, "rareText")).transform.SetParent(banner.transform, false);
		banner.SetActive(false);
		((GameObject)Get(intro, "rareBeastBackground")).SetActive(false);
	}

	static WorldSpaceAnimationPlayer IntroFlight(float length)
	{
		WorldSpaceAnimationPlayer player = Add<WorldSpaceAnimationPlayer>("IntroFlight");
		WorldSpaceAnimation flight = player.gameObject.AddComponent<WorldSpaceAnimation>();
		flight.animationLength = length;
		Set(player, "animations", new System.Collections.Generic.List<WorldSpaceAnimation> { flight });
		return player;
	}
}
