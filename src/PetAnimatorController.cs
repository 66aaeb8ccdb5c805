/*
 * Drives a pet's Animator through named triggers and parameters for idle, walk, attack, heal, hit,
 * stun, win, defeat and dying. Most methods return early when Awake found no Animator. An optional
 * coroutine plays a random idle after each wait until the loop is stopped.
 */
using UnityEngine;
using System.Collections;
using System;

public class PetAnimatorController : MonoBehaviour {
	
	Animator myAnimator;
	public SkinnedMeshRenderer skinnedMeshRenderer;
	
	float timeBetweenAnimations;
	bool idleLoop;
	
	public Animator Animator
	{
		get
		{
			return myAnimator;
		}
	}

	void Awake () 
	{		
		myAnimator = GetComponent<Animator>();		
	}
	
	public void StartIdle (int idleNumber)
	{
		if(myAnimator == null) 
		{
			return;
		}
		
		myAnimator.SetTrigger("startIdle");
		myAnimator.SetInteger("idleState", idleNumber);		
	}
	
	public void StartIdleLoop(float timeBetweenAnimations)
	{
		// Stopping by name first means a repeated call replaces the running loop instead of adding
		// a second one.
		StopCoroutine("ChangeIdle");
		this.timeBetweenAnimations = timeBetweenAnimations;
		idleLoop = true;
		StartCoroutine("ChangeIdle");
	}
	
	public void StopIdleLoop()
	{
		idleLoop = false;
		StopCoroutine("ChangeIdle");
	}
	
	IEnumerator ChangeIdle () 
	{
		while (idleLoop)
		{
			yield return new WaitForSeconds(timeBetweenAnimations);
			// Integer Random.Range excludes the upper bound, so the idle state is 1 to 4.
			StartIdle(UnityEngine.Random.Range(1, 5)); 
		}
	}
	
	public void StartWalk ()
	{
		if(myAnimator == null) 
		{
			return;
		}
		
		myAnimator.SetTrigger("startWalk");		
	}
	
	public void StartAttack(int attackNumber)
	{
		if(myAnimator == null) 
		{
			return;
		}
		
		// The attack number is set before the trigger, so both are in place when the Animator next
		// evaluates transitions.
		myAnimator.SetInteger("attackingState", attackNumber);		
		myAnimator.SetTrigger("startAttack");
	}
	
	public void StartHeal ()
	{
		// Heal reuses the attack path with attack state 5.
		StartAttack(5);
	}
	
	public void StartGetHit ()
	{
		// Picks hit variant 1 to 3, since the upper bound is excluded.
		StartGetHit(UnityEngine.Random.Range(1, 4));
	}
	
	public void StartGetHit (int hitNumber)
	{
		if(myAnimator == null) 
		{			
			return;
		}
		
		myAnimator.SetInteger("gotHitState", hitNumber);
		myAnimator.SetTrigger("startGettingHit");		
	}	

	public void StartWin ()
	{
		if(myAnimator == null) 
		{
			return;
		}
		
		myAnimator.SetTrigger("win");
	}
	
	public void StartDefeat ()
	{
		if(myAnimator == null) 
		{
			return;
		}
		
		myAnimator.SetTrigger("startDefeat");
	}

	public void Stun (bool stuned)
	{
		if(myAnimator == null) 
		{
			return;
		}
		
		myAnimator.SetTrigger("startStun");
		myAnimator.SetBool("stunned", stuned);
		// Leaving stun returns to a random idle unless the battle panel reports that someone is
		// dead.
		if(!stuned && !BattleController.Instance.panel.SomeoneIsDead) 
		{
			StartIdle(UnityEngine.Random.Range(1, 5));
		}
	}
	
	public void StartDying ()
	{
		if(myAnimator == null) 
		{
			return;
		}
		
		myAnimator.SetTrigger("startDying");
	}
}
