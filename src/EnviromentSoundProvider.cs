/*
 * Plays all of the game's audio from one scene-wide instance. A single background source cycles
 * random city or battle clips, and a small pool of sources takes turns playing one-shot effects.
 * Awake builds the pool and starts the city cycle. The city, battle and victory-or-defeat starters
 * each stop the others first. Every event method hands its serialized clip to PlaySound, which
 * applies the profile's effect volume and mute setting.
 */
using UnityEngine;
using System.Collections;
using Profile;
using System.Collections.Generic;

public class EnviromentSoundProvider : MonoBehaviour
{
	/// <summary>
	/// Set in Awake, where the last instance to wake replaces any earlier one; other code, such as
	/// the animator behaviours, reaches sounds only through it.
	/// </summary>
	public static EnviromentSoundProvider Instance;
	/// <summary>
	/// Shared by the city and battle cycles and created lazily by whichever coroutine runs first,
	/// which is the city loop started from Awake.
	/// </summary>
	private AudioSource cityEnviromentPlayer;

	[SerializeField]
	private int SoundsSimuntaniusly = 2;

	private List<AudioSource> soundplayers = new List<AudioSource>();

	[SerializeField]
	private AudioClip buttonClick,
					  toggleClick,
					  filterClick,
	                  buildingConstructed,
					  collectGold,
					  pursacheGold,
					  pursachePED,
					  pursacheDiamonds,
					  speedUpConstruction,
					  abortConstruction,
					  swapBuilding,
					  stables,
	                  restorePetHp,
					  startPetTraining,
					  selectGoldMine,
					  selectVault,
					  selectCityHall,
					  selectLibrary,
					  selectVeterenarian,
					  selectForest,
					  selectGym,
					  selectSpot,
					  setGuard,
	                  openShop,
					  openPanel,
					  closePanel,
					  petLevelUpWithDiamonds,
					  libraryStartResearch,
					  libraryAbortResearch,
					  fightNewRound;

	[SerializeField]
	private AudioClip[] stars;

	[SerializeField]
	private AudioClip fightGoldRewardReceived,
					  fightXPRewardReceived,
					  fightXPMaxRewardReceived;

	[SerializeField]
	private AudioClip[] cityEnviromentSounds,
					  battleEnviromentSounds;

	[SerializeField]
	private AudioClip resisted,
					  critical,

					  unlockBattleType,

					  victorySound,
					  victorySoundAutobattle,
					  defeatSound,
					  defeatSoundAutobattle,

					  staminaPenalty,
					  foundOpponent;

	public float timeToFadeIn = 3f;

	/// <summary>
	/// Index of the pool source the next PlaySound will use; it points one past the source used
	/// last and wraps to zero.
	/// </summary>
	private int sound_playerId = 0;

	void Awake()
	{
		Instance = this;

		// With the default of 2, consecutive effects alternate between two sources, which lets
		// StopVictoryOrDefeatSound stop the last one without touching the one before it.
		for (int i = 0; i < SoundsSimuntaniusly; i++)
		{
			AudioSource source = gameObject.AddComponent<AudioSource>();
			source.loop = false;
			source.playOnAwake = false;
			soundplayers.Add(source);
		}

		// StartCoroutine runs the loop up to its first yield at once, so cityEnviromentPlayer
		// already exists when Awake returns, which UpdateVolume relies on.
		StartEnviromentMusic();
	}

	#region Enviroment cycle

	private IEnumerator EnviromentSoundLoop()
	{
		if (cityEnviromentPlayer == null)
			cityEnviromentPlayer = gameObject.AddComponent<AudioSource>();

		cityEnviromentPlayer.loop = false;
		cityEnviromentPlayer.playOnAwake = false;

		// The int overload of Random.Range excludes its upper bound, so this first delay is always
		// 2 seconds.
		yield return new WaitForSeconds(Random.Range(2, 3));

		bool fadeIn = true;

		while (true)
		{
			cityEnviromentPlayer.Stop();

			// Without a current profile the last clip is left out of the draw: with 4 clips,
			// indices 0 to 2 are possible; with a profile, 0 to 3.
			AudioClip audio = cityEnviromentSounds[Random.Range(0, cityEnviromentSounds.Length - (ProfileManager.GetCurrentProfile() == null ? 1 : 0))];

			cityEnviromentPlayer.clip = audio;
			cityEnviromentPlayer.volume = ProfileManager.PlayEnviromentSounds;
			cityEnviromentPlayer.Play();

			// Only the first clip of each loop run fades in; later clips start straight at the
			// setting's volume.
			if (fadeIn)
			{
				StartCoroutine("FadeInEnviromantSound");
				fadeIn = false;
			}

			// The gap after each clip is 5 to 9 whole seconds, since the int Range excludes 10.
			yield return new WaitForSeconds(audio.length + Random.Range(5, 10));
		}
	}

	/// <summary>
	/// Touches only the background source; pooled effects read their volume on each PlaySound call.
	/// </summary>
	public void UpdateVolume()
	{
		cityEnviromentPlayer.volume = ProfileManager.PlayEnviromentSounds;
	}

	public void StartBackgroundMusic()
	{
		if (MainCameraController.Instance.IsActive)
			StartEnviromentMusic();
		else
			StartBattleMusic();
	}

	public void StartEnviromentMusic()
	{
		StopBattleMusic();
		StopVictoryOrDefeatSound();

		if (cityEnviromentPlayer)
		{
			cityEnviromentPlayer.Stop();
		}

		// Only the source is stopped here, not a loop already running; StopEnviromentMusic is the
		// call that ends the coroutine.
		StartCoroutine("EnviromentSoundLoop");
	}

	public void StopEnviromentMusic()
	{
		if (cityEnviromentPlayer)
		{
			cityEnviromentPlayer.Stop();
		}

		StopCoroutine("EnviromentSoundLoop");
	}

	public void StartBattleMusic()
	{
		StopEnviromentMusic();
		StopVictoryOrDefeatSound();

		// Stops the pool source that is next in the rotation, not the one just used;
		// StopVictoryOrDefeatSound handles the last-used one.
		soundplayers[sound_playerId].Stop();

		if (cityEnviromentPlayer)
		{
			cityEnviromentPlayer.Stop();
		}

		StartCoroutine("BattleSoundLoop");

		StartCoroutine("FadeInEnviromantSound");
	}

	public void StopBattleMusic()
	{
		if (cityEnviromentPlayer)
		{
			cityEnviromentPlayer.Stop();
		}

		StopCoroutine("BattleSoundLoop");
	}

	/// <summary>
	/// Ramps from 0 to the setting in 100 equal steps over timeToFadeIn: at 3 seconds and a setting
	/// of 0.8, each step adds 0.008 every 0.03 seconds. A setting changed mid-fade changes the step
	/// size from then on.
	/// </summary>
	IEnumerator FadeInEnviromantSound()
	{
		if (cityEnviromentPlayer != null)
		{
			cityEnviromentPlayer.volume = 0f;
			for (int i = 0; i < 100; i++)
			{
				cityEnviromentPlayer.volume += ProfileManager.PlayEnviromentSounds / 100f;
				yield return new WaitForSeconds(timeToFadeIn / 100f);
			}
		}
	}

	IEnumerator BattleSoundLoop()
	{
		if (cityEnviromentPlayer == null)
			cityEnviromentPlayer = gameObject.AddComponent<AudioSource>();

		// The source loops, but the coroutine still swaps in a new random clip each time the
		// current clip's length has passed.
		cityEnviromentPlayer.loop = true;
		cityEnviromentPlayer.playOnAwake = false;

		while (true)
		{
			cityEnviromentPlayer.Stop();

			AudioClip audio = battleEnviromentSounds[Random.Range(0, battleEnviromentSounds.Length)];

			cityEnviromentPlayer.clip = audio;
			cityEnviromentPlayer.volume = ProfileManager.PlayEnviromentSounds;
			cityEnviromentPlayer.Play();

			yield return new WaitForSeconds(audio.length);
		}
	}

	public void PlayVictorySound()
	{
		StopBattleMusic();

		if (cityEnviromentPlayer)
		{
			cityEnviromentPlayer.Stop();
		}

		// The victory and defeat sounds go through the effect pool, so they mute with the other
		// effects and StopVictoryOrDefeatSound can stop them.
		PlaySound(victorySound);
	}

	public void PlayDefeatSound()
	{
		StopBattleMusic();

		if (cityEnviromentPlayer)
		{
			cityEnviromentPlayer.Stop();
		}

		PlaySound(defeatSound);
	}

	public void StopVictoryOrDefeatSound()
	{
		if (soundplayers.Count == 0 || ProfileManager.PlaySounds == 0)
			return;

		// PlaySound advances the index after playing, so the last-used source is the one before
		// it; with 2 sources and an index of 0, source 1 is stopped.
		if (sound_playerId == 0)
			soundplayers[soundplayers.Count - 1].Stop();
		else
			soundplayers[sound_playerId - 1].Stop();
	}
	#endregion

	#region Base sounds
	public void PlaySound(AudioClip clip)
	{
		// A null clip, an empty pool or a zero effect volume skips the call without advancing the
		// rotation.
		if (clip == null || soundplayers.Count == 0 || ProfileManager.PlaySounds == 0)
			return;

		// PlayOneShot layers clips on one source, so a source reused by the rotation keeps playing
		// what it already started.
		soundplayers[sound_playerId].PlayOneShot(clip, ProfileManager.PlaySounds + 0.001f);
		sound_playerId++;

		if (sound_playerId >= soundplayers.Count)
			sound_playerId = 0;
	}
	#endregion

	#region UI Sounds
	public void OnButtonClick()
	{
		PlaySound(buttonClick);
	}

	public void OnToggleClick()
	{
		PlaySound(toggleClick);
	}

	public void OnFilterClick()
	{
		PlaySound(filterClick);
	}
	#endregion

	#region Construction sounds

	public void OnBuildingConstructinoStarted()
	{
		PlaySound(buildingConstructed);
	}

	public void OnCollectGold()
	{
		PlaySound(collectGold);
	}

	public void OnPursacheGold()
	{
		PlaySound(pursacheGold);
	}

	public void OnPursacheDiamond()
	{
		PlaySound(pursacheDiamonds);
	}

	public void OnPursachePED()
	{
		PlaySound(pursachePED);
	}

	public void OnSpeedUpConstruction()
	{
		PlaySound(speedUpConstruction);
	}

	public void OnAbortConstruction()
	{
		PlaySound(abortConstruction);
	}

	public void OnSwapBuilding()
	{
		PlaySound(swapBuilding);
	}

	#endregion

	#region Panels sounds
	public void OnStablesOpened()
	{
		PlaySound(stables);
	}

	public void OnGoldMineOpened()
	{
		PlaySound(selectGoldMine);
	}

	public void OnVaultOpened()
	{
		PlaySound(selectVault);
	}

	public void OnCityHallOpened()
	{
		PlaySound(selectCityHall);
	}

	public void OnLibraryOpened()
	{
		PlaySound(selectLibrary);
	}

	public void OnVeterinarianOpened()
	{
		PlaySound(selectVeterenarian);
	}

	public void OnForestOpened()
	{
		PlaySound(selectForest);
	}

	public void OnGymOpened()
	{
		PlaySound(selectGym);
	}

	public void OnSpotOpened()
	{
		PlaySound(selectSpot);
	}

	public void OnSetGuard()
	{
		PlaySound(setGuard);
	}

	public void OnOpenShop()
	{
		PlaySound(openShop);
	}

	public void OnOpenPanel()
	{
		PlaySound(openPanel);
	}

	public void OnClosePanel()
	{
		PlaySound(closePanel);
	}
	#endregion

	#region Training sounds
	public void OnRestorePetHealth()
	{
		PlaySound(restorePetHp);
	}

	public void OnStartPetTraining()
	{
		PlaySound(startPetTraining);
	}

	public void OnPetLevelUpWithDiamonds()
	{
		PlaySound(petLevelUpWithDiamonds);
	}
	#endregion

	#region Research sounds

	public void OnLibraryStartResearch()
	{
		PlaySound(libraryStartResearch);
	}

	public void OnLibraryAbortResearch()
	{
		PlaySound(libraryAbortResearch);
	}
	#endregion

	#region Fight sounds
	public void OnFightNewRound()
	{
		PlaySound(fightNewRound);
	}

	public void OnShowStar()
	{
		// The stars array needs at least one clip, since Random.Range(0, 0) returns 0.
		PlaySound(stars[Random.Range(0, stars.Length)]);
	}

	public void OnFightGoldRewardReceived()
	{
		PlaySound(fightGoldRewardReceived);
	}

	public void OnFightXPRewardReceived()
	{
		PlaySound(fightXPRewardReceived);
	}

	public void OnFightXPMaxRewardReceived()
	{
		PlaySound(fightXPMaxRewardReceived);
	}
	#endregion

	#region Map sounds

	public void OnUnlockBattleType()
	{
		PlaySound(unlockBattleType);
	}
	#endregion

	#region Battle sounds

	public void OnCritical()
	{
		PlaySound(critical);
	}

	public void OnResisted()
	{
		PlaySound(resisted);
	}

	public void OnStaminaPenalty()
	{
		PlaySound(staminaPenalty);
	}

	public void OnFoundOpponent()
	{
		PlaySound(foundOpponent);
	}

	#endregion

	#region Autobattle sounds

	public void OnVictorySoundAutobattle()
	{
		PlaySound(victorySoundAutobattle);
	}

	public void OnDefeatSoundAutobattle()
	{
		PlaySound(defeatSoundAutobattle);
	}
	#endregion
}
