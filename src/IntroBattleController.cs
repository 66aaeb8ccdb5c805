using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;

public class IntroBattleController : MonoBehaviour {
	[SerializeField]
	WorldSpaceAnimationPlayer introAnimationPlayer;
	[SerializeField]
	WorldSpaceAnimationPlayer rareIntroAnimationPlayer;
	[SerializeField]
	PetWorldSpaceAnimation playerWorldSpaceAnimation;
	[SerializeField]
	PetWorldSpaceAnimation enemyWorldSpaceAnimation;
	[SerializeField]
	PetWorldSpaceAnimation rareEnemeWorldSpaceAnimationPart1;
	[SerializeField]
	PetWorldSpaceAnimation rareEnemeWorldSpaceAnimationPart2;
	[SerializeField]
	GameObject topCover;
	[SerializeField]
	GameObject rareBeastBackground;
	[SerializeField]
	GameObject rareBeast;
	[SerializeField]
	Image rareImage1;
	[SerializeField]
	Image rareImage2;
	[SerializeField]
	TextMeshProUGUI rareText;
	[SerializeField]
	private float timeForUIUpdate = 5.5f;
	[SerializeField]
	private float timeForShowRareText = 1f;
	private System.Action animationFinished;
	private bool enemyRarePet;
	private float delayBeforPlayAnumation;
	public static IntroBattleController Instance { get; private set; }
	public bool IsPlaying { get; private set; }
	public bool Compleated { get; private set; }

	/// <summary>
	/// The top cover is shown from Awake until Play hides it, so the scene is masked before the
	/// intro starts.
	/// </summary>
	private void Awake()
	{
		topCover.SetActive(true);
		Instance = this;
	}

	// Use this for initialization
	void Start () {
		Compleated = false;
		introAnimationPlayer.animationsWasPlayedEvent += AnimationsWasPlayed;
		if (rareIntroAnimationPlayer != null) { rareIntroAnimationPlayer.animationsWasPlayedEvent += AnimationsWasPlayed; }
	}

	/// <summary>
	/// Waits frame by frame until the battle panel exists, then marks the intro as running on it.
	/// </summary>
	IEnumerator DisablePanel () {
		while (BattleController.Instance.panel == null) {
			yield return null;
		}
		BattleController.Instance.panel.IntroInProcess (true);
	}

	IEnumerator PlayWorldSpaceAnimation()
	{
		yield return new WaitForSeconds(delayBeforPlayAnumation);
		if (enemyRarePet) 
		{
			rareBeast.SetActive(false);
			StartCoroutine(HideRareBestBackground());
		}
		// The pet with the smaller delay is started first.
		if (playerWorldSpaceAnimation.delay > enemyWorldSpaceAnimation.delay) 
		{ 
			enemyWorldSpaceAnimation.Play();  
			playerWorldSpaceAnimation.Play();					
		}	
		else 
		{ 
			playerWorldSpaceAnimation.Play(); 
			enemyWorldSpaceAnimation.Play();			
		}		
		if (enemyRarePet)
		{
			StartCoroutine(RareWorldSpaceAnimationPart2());
			rareIntroAnimationPlayer.Play();
		}
		else
		{			
			introAnimationPlayer.Play();
		}
		// UpdateUI fires after the base wait plus both pets' calculated offsets; Skip cancels this
		// call.
		Invoke ("UpdateUI", timeForUIUpdate + playerWorldSpaceAnimation.calculatedTimeOffset + enemyWorldSpaceAnimation.calculatedTimeOffset);
	}

	/// <summary>
	/// Hides the rare background one short wait after the rare beast model is hidden.
	/// </summary>
	IEnumerator HideRareBestBackground()
	{
		yield return new WaitForSeconds(0.01f);
		rareBeastBackground.SetActive(false);
	}

	/// <summary>
	/// After the set delay, the rarity label is replaced by the enemy pet's name.
	/// </summary>
	IEnumerator ShowRareBeastText ()
	{
		yield return new WaitForSeconds(timeForShowRareText);
		rareText.text = SettingsProvider.Instance.Pets[BattleController.Instance.scene.EnemyPet.pet.SettingsID].Name;
	}

	IEnumerator RareWorldSpaceAnimationPart2()
	{		
		yield return new WaitForSeconds(rareEnemeWorldSpaceAnimationPart2.delay);
		rareEnemeWorldSpaceAnimationPart2.Play();
	}

	void AnimationsWasPlayed()
	{
		IsPlaying = false;
		BattleCameraController.Instance.IntroWasPlayed();
		if (animationFinished != null)
		{
			animationFinished();
		}
	}

	/// <summary>
	/// Starts the intro and stores the callback that AnimationsWasPlayed invokes when the intro
	/// ends or is skipped.
	/// </summary>
	public void Play(System.Action animationFinished)
	{
		StartCoroutine (DisablePanel ());        
		IsPlaying = true;
		BattleCameraController.Instance.IntroStartPlay ();
		this.animationFinished = animationFinished;
		// The rare sequence runs only when the enemy pet has settings, a rare player is assigned
		// and the pet type is Rare.
		if (SettingsProvider.Instance.Pets.ContainsKey(BattleController.Instance.scene.EnemyPet.pet.SettingsID) &&
			rareIntroAnimationPlayer != null &&
			SettingsProvider.Instance.Pets[BattleController.Instance.scene.EnemyPet.pet.SettingsID].type == PetType.Rare) 
		{
			rareText.text = SettingsProvider.Instance.Pets[BattleController.Instance.scene.EnemyPet.pet.SettingsID].rarity + " Beast!";
			rareImage1.color = SettingsProvider.Instance.Pets[BattleController.Instance.scene.EnemyPet.pet.SettingsID].GetPetRarityColor();
			rareImage2.color = SettingsProvider.Instance.Pets[BattleController.Instance.scene.EnemyPet.pet.SettingsID].GetPetRarityColor();
			// From here on, enemyWorldSpaceAnimation refers to the first rare part, so the
			// ordering check in PlayWorldSpaceAnimation uses its delay.
			enemyWorldSpaceAnimation = rareEnemeWorldSpaceAnimationPart1;
			enemyRarePet = true;
			rareBeastBackground.SetActive(true);
			rareBeast.SetActive(true);
			// The rare path waits 4 s before the pet animations, moves the UI update to 10 s and
			// adds 5 s to the player's delay. The added delay accumulates on each call.
			delayBeforPlayAnumation = 4.0f;
			timeForUIUpdate = 10.0f;
			playerWorldSpaceAnimation.delay += 5.0f;			
			StartCoroutine(ShowRareBeastText());
		}
		StartCoroutine (PlayWorldSpaceAnimation ());
		topCover.SetActive (false);
	}

	/// <summary>
	/// Stops every pending coroutine, so the delayed rare text, the background hide and the second
	/// rare part do not run after a skip.
	/// </summary>
	public void Skip()
	{
		StopAllCoroutines();
		UpdateUI ();
		if (enemyRarePet)
		{
			rareIntroAnimationPlayer.Skip();
			rareEnemeWorldSpaceAnimationPart1.Skip();
			rareEnemeWorldSpaceAnimationPart2.Skip();
			rareBeastBackground.SetActive (false);
			rareBeast.SetActive(false);
		}
		else 
		{
			introAnimationPlayer.Skip();
			enemyWorldSpaceAnimation.Skip();
		}
		playerWorldSpaceAnimation.Skip();
		AnimationsWasPlayed();
		// UpdateUI has already been called directly, so the scheduled call is cancelled to keep it
		// from running a second time.
		CancelInvoke ("UpdateUI");
		Compleated = true;
	}

	void UpdateUI()
	{
		BattleController.Instance.panel.IntroInProcess(false);
		Compleated = true;
	}

	/// <summary>
	/// Space, any touch or a left click skips the intro. In the rare case, input is ignored until
	/// the player's animation is playing.
	/// </summary>
	void Update()
	{
		if (IsPlaying == false) { return; }
		if (Input.GetKeyDown(KeyCode.Space) || Input.touchCount > 0 || Input.GetMouseButtonDown(0))
		{
			if (enemyRarePet)
			{
				if (!playerWorldSpaceAnimation.IsPlaying) return;
				else Skip();
			}
			else Skip();
		}
	}

	/// <summary>
	/// Unsubscribes from both players so their events no longer call this destroyed component.
	/// </summary>
	void OnDestroy () {
		StopAllCoroutines ();
		introAnimationPlayer.animationsWasPlayedEvent -= AnimationsWasPlayed;
		if (rareIntroAnimationPlayer != null) { rareIntroAnimationPlayer.animationsWasPlayedEvent -= AnimationsWasPlayed; }
	}
}
