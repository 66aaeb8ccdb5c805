/*
 * Keeps one walking 3D pet in the village scene for each account pet whose state allows walking
 * there. On every account update it destroys and drops scene pets that left the account or stopped
 * walking, then creates entries for newly eligible pets. The manager hides itself when a non-popup
 * panel opens and reappears on any close unless the screen needs a cover. PetOnScene builds each
 * pet: spawn point, doubled scale, trigger collider, WalkablePet with health UI, and walking AI.
 */
using UnityEngine;
using System.Collections.Generic;

public class WalkingPetsManager : MonoBehaviour 
{
	public Transform[] spawnPositions;

	Dictionary<string, PetOnScene> petsOnScene;

	public static WalkingPetsManager Instance;

	private void Awake()
	{
		Instance = this;
	}

	private void Start()
	{
		petsOnScene = new Dictionary<string, PetOnScene>();
		Account.Instance.AccountUpdated += PetsDataUpdated;
		ScreenController.Instance.PanelAdded += OnPanelAdded;
		ScreenController.Instance.PanelClosed += OnPanelClosed;
	}

	public void PetsDataUpdated()
	{				
		if(Account.Instance.Pets != null)
		{
			// Removals are collected first because a dictionary cannot be modified while it is
			// enumerated.
			List<string> petsToRemove = new List<string>();
			foreach(var p in this.petsOnScene)
			{
					if(!Account.Instance.Pets.ContainsKey(p.Key) || (Account.Instance.Pets.ContainsKey(p.Key) && !Account.Instance.Pets[p.Key].GetStateWalkingInVillage))
					{
						p.Value.SelfDestroy();
						petsToRemove.Add(p.Key);
					}
			}

			foreach(var p in petsToRemove)
			{
				petsOnScene.Remove(p);
			}

			foreach(var p in Account.Instance.Pets.Values)
			{
                if(!p.GetStateWalkingInVillage)
                {
                    continue;
                }
                else if(this.petsOnScene.ContainsKey(p.ID)) 
				{
                    continue;
				}
				this.petsOnScene.Add(p.ID, new PetOnScene(p.ID, this));
			}
		}
	}

	public void DestroyAllpets()
	{
		foreach(var p in petsOnScene.Values)
		{			
			GameObject.Destroy(p.petObject);
			GameObject.Destroy(p.walkablePetUI);
		}
		// Replacing the dictionary lets the next account update spawn every walking pet again.
		petsOnScene = new Dictionary<string, PetOnScene>();
	}

	public GameObject GetScenePet(string petID)
	{
		if(petsOnScene.ContainsKey(petID))
		{
			return petsOnScene[petID].petObject;
		}
		return null;
	}

	void OnPanelAdded(BasePanel panel)
	{
		if(panel.IsPopup)
		{
			return;
		}

		gameObject.SetActive(false);
	}

	void OnPanelClosed(BasePanel panel)
	{
		gameObject.SetActive(!ScreenController.Instance.NeedCover);
	}

	private void OnDestroy()
	{
		Account.Instance.AccountUpdated -= PetsDataUpdated;
	}
}

[System.Serializable]
public class PetOnScene
{
	public GameObject walkablePetUI;
	public GameObject petObject;
	public string petID;
	
	public PetOnScene(string petID, WalkingPetsManager petsManager)
	{
		this.petID = petID;
		// Integer Random.Range excludes the maximum, so the index covers every spawn position.
		var spawnPoint = petsManager.spawnPositions[UnityEngine.Random.Range(0, petsManager.spawnPositions.Length)].localPosition;
		var petObject = Account.Instance.Pets[petID].Pet3D;
		// Doubles whatever scale the model already has.
		petObject.transform.localScale *= 2;
		petObject.transform.position = spawnPoint;
		this.petObject = petObject;
		petObject.name = "W"+petObject.name;
		petObject.transform.SetParent(petsManager.transform);
		var capsuleCollider = petObject.AddComponent<CapsuleCollider>();
		capsuleCollider.radius = 0.3f;
		capsuleCollider.height = 2f;
		// A trigger collider 0.3 in radius and 2 high around the pet that takes no physical
		// collisions.
		capsuleCollider.isTrigger = true;
		var walkablePet = petObject.AddComponent<WalkablePet>();

		walkablePetUI = ResourcesManager.GetWalkPetUIPrefab();
		walkablePet.Init(petID, petObject.transform, walkablePetUI);
		walkablePetUI.transform.SetParent(petsManager.transform);

		var walkingAi = petObject.GetComponent<SceneWalkingAI>();
        if(walkingAi != null)
        {
            // The AI is switched on before InitPet, so the agent is enabled when the pet data
            // arrives.
            walkingAi.walkingAiIsOn = true;
			walkingAi.InitPet(petID);            
		}
	}

	public void SelfDestroy()
	{
		// Immediate destruction removes both objects at once instead of at the end of the frame.
		GameObject.DestroyImmediate(walkablePetUI);
		GameObject.DestroyImmediate(petObject);
	}
}
