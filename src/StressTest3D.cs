/*
 * Spawns copies of the configured prefabs at random points, one per frame, and shows the running
 * total. Each round places one of every prefab and switches on any walking AI it carries.
 */
using UnityEngine;
using System.Collections;

public class StressTest3D : MonoBehaviour 
{

	[SerializeField]
	private GameObject[] testPrefabs;
	
	[SerializeField]
	private Vector3 bottomLeftSpawnLimit, topRightSpawnLimit;

	[SerializeField]
	private UnityEngine.UI.Text counterText;
	
	int numberOfCreatedObjects;

	public void CreateTestobject(int numberOfObjects)
	{
		StartCoroutine(CreateTestObjects(numberOfObjects));
	}

	IEnumerator CreateTestObjects(int numberOfObjects) 
	{
		for(int i = 0; i < numberOfObjects; i++)
		{
			for(int j = 0; j < testPrefabs.Length; j++)
			{
				// y comes from the bottom-left limit; x and z are random between the two limits.
				Vector3 spawnPoint = bottomLeftSpawnLimit;
				
				spawnPoint.x = Random.Range(topRightSpawnLimit.x, 
					bottomLeftSpawnLimit.x);
				
				spawnPoint.z = Random.Range(topRightSpawnLimit.z, 
					bottomLeftSpawnLimit.z);
				
				GameObject inst = (GameObject)Instantiate(testPrefabs[j], spawnPoint, Quaternion.identity);
			
				SceneWalkingAI walkingAi = inst.GetComponent<SceneWalkingAI>();
                if(walkingAi != null)
                {
                    walkingAi.walkingAiIsOn = true;
                }
		
				// The counter is never reset, so it totals all calls.
				numberOfCreatedObjects++;
				counterText.text = numberOfCreatedObjects.ToString();
				// Yielding after each spawn spreads creation over frames. For example, 10 rounds
				// with 3 prefabs spawn 30 objects over 30 frames.
				yield return null;
			}
		}
	}
}
