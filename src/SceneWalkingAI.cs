/*
 * Makes a pet wander on the navigation mesh. While idle it counts up to a random idle time, then
 * walks to a destination and idles again once the agent arrives. Pets guarding, in the gym,
 * injured or questing head to the spot of a matching base building. Other states, and tasks with
 * no building spot, use a random point inside the walking limits. The isWalking setter drives
 * animations. Start attaches a level-up particle effect, which is refreshed when the pet id is set
 * or the object is enabled.
 */
using UnityEngine;

public class SceneWalkingAI : MonoBehaviour {

	[SerializeField]
	private NavMeshAgent navMeshAgent;
	
	[SerializeField]
	private PetAnimatorController myAnimator;
	
	[SerializeField]
	private Vector2 idleTimeBounds;
	
	[SerializeField]
	private Vector2 bottomLeftWalkingLimit, topRightWalkingLimit;
	
	[SerializeField]
	public Vector3 offsetInPreview, padOffsetInPreview;
	
	float timer, idleTime, walkTime; 
	bool petIsWalking;
	Vector3 targetedPosition;
	Transform myTransform; 
	bool aiIsOn;
	LevelUpEffectBehaviour levelUpEffect;
	[SerializeField]
	public float walkAnimationSpeedInBattle = 1;
	[SerializeField]
	public float introMultiply = 1;
	string petId = string.Empty;
	/// <summary>
	/// Indexes the account's pets directly, so petId must be present there.
	/// </summary>
	Pet pet
	{
		get{
			return Account.Instance.Pets[petId];
		}
	}

	public bool isWalking
	{
		set
		{	
			petIsWalking = value;
			if(myAnimator != null)
			{							
				// True starts the walk animation. False stops the agent and plays a random idle
				// from 1 to 4. Neither happens when no animator is assigned.
				if(petIsWalking)
				{
					myAnimator.StartWalk();
				}
				else
				{	
					navMeshAgent.Stop();
					myAnimator.StartIdle(Random.Range(1, 5));
				}
			}
		}
		get
		{
			return petIsWalking;
		}
	}
	
	public bool walkingAiIsOn
	{
		set
		{
			aiIsOn = value;
			// The nav agent is switched on and off together with the flag.
			navMeshAgent.enabled = value;
		}
		get
		{
			return aiIsOn;
		}
	}

	void OnEnable()
	{
		// levelUpEffect is null until Start runs, so this refresh only acts on later enables.
		if(levelUpEffect && !string.IsNullOrEmpty(petId))
		{
			levelUpEffect.UpdateState(pet, myAnimator.skinnedMeshRenderer);
		}
	}

	public void InitPet(string petId)
	{
		this.petId = petId;
		// If this runs before Start, levelUpEffect is still null, and Start does the refresh
		// instead.
		if(levelUpEffect && !string.IsNullOrEmpty(petId))
		{
			levelUpEffect.UpdateState(pet, myAnimator.skinnedMeshRenderer);
		}
	}

	void Start () 
	{
		timer = 0f;
		myTransform = transform;
		var levelupEffectObject = (GameObject)Instantiate(ResourcesManager.GetGameObject("Prefabs/LevelUpParticles"));
		levelupEffectObject.transform.parent = transform;
		levelUpEffect = levelupEffectObject.GetComponent<LevelUpEffectBehaviour>();	
		if(!string.IsNullOrEmpty(petId) && pet != null)
		{
			levelUpEffect.UpdateState(pet, myAnimator.skinnedMeshRenderer);
		}
	}
	
	void Update () 
	{
		if(!walkingAiIsOn)
		{
			return;
		}

		// idleTime is 0 until the first StopWalking, so the first walk starts on the first frame
		// with positive delta time.
		if(!isWalking)
		{
			timer += Time.deltaTime;
			if(timer > idleTime)
			{			
				timer = 0;
				WalkToAnyPointInRange();
			}						
		}
		else
		{
			// Arrival needs a complete path and a remaining distance within the stopping distance.
			if(navMeshAgent.pathStatus == NavMeshPathStatus.PathComplete && navMeshAgent.remainingDistance <= navMeshAgent.stoppingDistance)
			{
				StopWalking();	
			}		
		}
	}
	
	void WalkToAnyPointInRange () 
	{
		// With no pet id, targetedPosition keeps its last value, the zero vector at first, and the
		// pet walks there.
		if(!string.IsNullOrEmpty(petId))
		{
			switch(pet.State)
			{
				case (PetState.CityGuard):
				case (PetState.GoldGuard):
					// Guards go to their guarded building's spot and fall back to building 2's
					// spot when that spot is missing. Gym uses building 1, injured 6 and questing
					// 3. When the building itself is absent, only the injured case falls back to
					// building 2; the others keep the previous target.
					if(City.Instance.BaseBuildings.ContainsKey(pet.GuardBuidlingId))
					{
						if(City.Instance.Spots.ContainsKey(City.Instance.BaseBuildings[pet.GuardBuidlingId].spotId))
						{
							targetedPosition = City.Instance.Spots[City.Instance.BaseBuildings[pet.GuardBuidlingId].spotId].transform.position;
						}
						else if(City.Instance.BaseBuildings.ContainsKey(2))
						{
							targetedPosition = City.Instance.Spots[City.Instance.BaseBuildings[2].spotId].transform.position;
						}
					}
					break;
				case (PetState.Gyming):
				case (PetState.GymingReadyToCollect):
					if(City.Instance.BaseBuildings.ContainsKey(1))
					{
						if(City.Instance.Spots.ContainsKey(City.Instance.BaseBuildings[1].spotId))
						{						
							targetedPosition = City.Instance.Spots[City.Instance.BaseBuildings[1].spotId].transform.position;
						}
						else if(City.Instance.BaseBuildings.ContainsKey(2))
						{
							targetedPosition = City.Instance.Spots[City.Instance.BaseBuildings[2].spotId].transform.position;
						}
					}
					break;
				case (PetState.Injured):
					if(City.Instance.BaseBuildings.ContainsKey(6))
					{						
						if(City.Instance.Spots.ContainsKey(City.Instance.BaseBuildings[6].spotId))
						{
							targetedPosition = City.Instance.Spots[City.Instance.BaseBuildings[6].spotId].transform.position;
						}
						else if(City.Instance.BaseBuildings.ContainsKey(2))
						{
							targetedPosition = City.Instance.Spots[City.Instance.BaseBuildings[2].spotId].transform.position;
						}
					}
					else if(City.Instance.BaseBuildings.ContainsKey(2))
					{
						targetedPosition = City.Instance.Spots[City.Instance.BaseBuildings[2].spotId].transform.position;
					}
					break;
				case (PetState.Questing):
					if(City.Instance.BaseBuildings.ContainsKey(3))
					{						
						if(City.Instance.Spots.ContainsKey(City.Instance.BaseBuildings[3].spotId))
						{						
							targetedPosition = City.Instance.Spots[City.Instance.BaseBuildings[3].spotId].transform.position;
						}
						else if(City.Instance.BaseBuildings.ContainsKey(2))
						{
							targetedPosition = City.Instance.Spots[City.Instance.BaseBuildings[2].spotId].transform.position;
						}
					}
					break;
				default:
					targetedPosition = myTransform.position;
					// The limits' x maps to world x and their y to world z, and the height is
					// kept. Random.Range takes the bounds in either order.
					targetedPosition.x = Random.Range(topRightWalkingLimit.x, 
					                                       bottomLeftWalkingLimit.x);
					
					targetedPosition.z = Random.Range(topRightWalkingLimit.y, 
					                                       bottomLeftWalkingLimit.y);
		
					NavMeshHit hit;
					// Snaps the point to the nearest mesh position within 10 units on area mask 1.
					NavMesh.SamplePosition(targetedPosition, out hit, 10f, 1);
					targetedPosition = hit.position;
					break;
			}
		}				
		isWalking = true;
		navMeshAgent.SetDestination(targetedPosition);
		navMeshAgent.Resume();
	}
	
	void StopWalking () 
	{		
		// Chooses the next idle length between idleTimeBounds.x and idleTimeBounds.y before
		// switching to idle.
		idleTime = Random.Range(idleTimeBounds.x, idleTimeBounds.y);		
		isWalking = false;
	}
}
