/*
 * Shows a particle effect only while the pet is ready to level up. Awake turns emission off.
 * UpdateState either enables the object and emission, placing and scaling it from the renderer's
 * bounds, or turns both off.
 */
using UnityEngine;

public class LevelUpEffectBehaviour : MonoBehaviour
{
    private ParticleSystem mainParticleSystem;
    private Pet pet;

    [SerializeField]
    private Vector3 localOffset = new Vector3(0, 0.5f, 0f);

	// Use this for initialization
	void Awake ()
	{
	    mainParticleSystem = GetComponent<ParticleSystem>();
        var emissionModule = mainParticleSystem.emission;
        emissionModule.enabled = false;
	}

    public void UpdateState(Pet pet, SkinnedMeshRenderer renderer)
    {
		this.pet = pet;
        if (pet.ReadyToLevelUp)
        {
            gameObject.SetActive(true);
            var emissionModule = mainParticleSystem.emission;
            emissionModule.enabled = true;
            transform.localPosition = localOffset;
            if (renderer)
            {
                // Half-extents of 2 on x and 1.2 on z give a scale of (0.5, 0.3, 1). A null or
                // destroyed renderer keeps the old scale.
                transform.localScale = new Vector3(renderer.bounds.extents.x * 0.25f, renderer.bounds.extents.z * 0.25f, 1f);
            }
        }
        else
        {
            DisableEffect();
        }
    }

    void DisableEffect()
    {
        var emissionModule = mainParticleSystem.emission;
        emissionModule.enabled = false;
        gameObject.SetActive(false);
    }
}
