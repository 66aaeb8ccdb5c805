/*
 * Plays a world-space animation bound to the player or enemy battle pet, stretched by that pet's
 * intro factor. Play finds the pet, scales this animation and the listed scaled ones by the
 * factor, and shifts the offset lists by the added time. It then starts after delay. Skip cancels
 * a pending start and stops the animation.
 */
using UnityEngine;
using System.Collections.Generic;

public class PetWorldSpaceAnimation : MonoBehaviour 
{
	[SerializeField]
	public PetType petType;
	[SerializeField]
	private WorldSpaceAnimation worldSpaceAnimation;
	[SerializeField]
	private List<WorldSpaceAnimation> animationsForScale;
	[SerializeField]
	private List<WorldSpaceAnimation> animationsForOffset;
	[SerializeField]
	private List<PetWorldSpaceAnimation> petAnimationsForScale;
	[SerializeField]
	private List<PetWorldSpaceAnimation> petAnimationsForOffset;
	[SerializeField]
	public float delay;

	private BasePet pet;

	public float calculatedTimeOffset { get; private set;}

	public bool IsPlaying
	{
		get {return worldSpaceAnimation.IsPlaying;}
	}

	public BasePet GetPet
	{
		get {return pet;}
	}

	public void Play()
	{
		pet = petType == PetType.Enemy ? BattleController.Instance.scene.EnemyPet : BattleController.Instance.scene.PlayerPet;

		if(pet == null)
		{
			return;
		}

		// Play does nothing when the chosen pet is missing, so the offset stays at its previous
		// value.
		worldSpaceAnimation.Initialize(pet.transform, pet.petAnimatorController.Animator);
		worldSpaceAnimation.Reset();

		var walkAi = pet.GetComponentInChildren<SceneWalkingAI>();
		float introMultiply = 1;
		float calculatedOffset = 0;
		if(walkAi != null)
		{
			pet.petAnimatorController.Animator.SetFloat("walkSpeed", walkAi.walkAnimationSpeedInBattle);
			introMultiply = walkAi.introMultiply;
			
			// The extra time the stretch adds. Length 2 with factor 1.5 gives 3 - 2 = 1 second of
			// shift.
			calculatedOffset = worldSpaceAnimation.animationLength * introMultiply - worldSpaceAnimation.animationLength;
			
			worldSpaceAnimation.animationLength *= introMultiply;
			worldSpaceAnimation.UpdateTimeForAnimationTriggering(introMultiply);
		}
		
		for(int i = 0; i < animationsForScale.Count; i++)
		{
			animationsForScale[i].animationLength *= introMultiply;
			animationsForScale[i].UpdateTimeForAnimationTriggering(introMultiply);
		}
		
		for(int i = 0; i < animationsForOffset.Count; i++)
		{
			animationsForOffset[i].startTime += calculatedOffset;
		}
		
		// Other pet animations are scaled through their inner animation; their own Play is not
		// called here.
		for(int i = 0; i < petAnimationsForScale.Count; i++)
		{
			petAnimationsForScale[i].worldSpaceAnimation.animationLength *= introMultiply;
			petAnimationsForScale[i].worldSpaceAnimation.UpdateTimeForAnimationTriggering(introMultiply);
		}
				
		for(int i = 0; i < petAnimationsForOffset.Count; i++)
		{
			// Pushing back their delays makes those pets start after this pet's stretched run.
			petAnimationsForOffset[i].delay += calculatedOffset;
		}

		// Stays 0 when the pet has no walking component.
		this.calculatedTimeOffset = calculatedOffset;

		Invoke("StartAnimation", delay);
	}

	private void StartAnimation()
	{
		worldSpaceAnimation.Play(null);
	}

	public void Skip()
	{
		CancelInvoke("StartAnimation");
		worldSpaceAnimation.Stop();
	}

	public enum PetType { Player = 0, Enemy = 1 }
}
