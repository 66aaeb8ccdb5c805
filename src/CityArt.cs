/*
 * Plays one shared particle effect at each building whose construction finishes. Start subscribes
 * to City's BuildingConstructionFinished and creates one stopped instance of the prefab under this
 * object. Each event moves that instance to the building and replays it, and OnDestroy
 * unsubscribes.
 */
using UnityEngine;

public class CityArt : MonoBehaviour 
{
	[SerializeField]
	private GameObject constructionFinishedEffectPrefab;

	private ParticleSystem constructionFinishedEffect;
	private Transform effectTransform;

	private void Start()
	{
		City.Instance.BuildingConstructionFinished += OnBuildingConstructionFinished;

		constructionFinishedEffect = (Instantiate(constructionFinishedEffectPrefab) as GameObject).GetComponent<ParticleSystem>();
		effectTransform = constructionFinishedEffect.transform;
		effectTransform.parent = transform;
		// Passing true also stops child systems, so nothing shows before the first event.
		constructionFinishedEffect.Stop(true);
	}

	private void OnBuildingConstructionFinished(BaseBuilding building)
	{
		// The null sent by ResetProgress has no position, so it is skipped.
		if (building == null)
			return;
		Vector3 pos = building.transform.position;
		// Takes the building's x and z but keeps the effect's own height.
		pos.y = effectTransform.position.y;
		effectTransform.position = pos;
		constructionFinishedEffect.Play();
	}

	private void OnDestroy()
	{
		City.Instance.BuildingConstructionFinished -= OnBuildingConstructionFinished;
	}
}
