/*
 * Once at start, scales a particle system's start size by the largest dimension of the owning
 * pet's skinned mesh bounds.
 */
using UnityEngine;

/// <summary>
/// Скрипт меняет размер эффекта от размера питомца.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class ParticleSizeChanger : MonoBehaviour
{
    [SerializeField]
    private BaseBattleEffect baseEffect;

    [SerializeField]
    private float multiply;

    private ParticleSystem _particleSystem;

    void Start()
    {
        _particleSystem = GetComponent<ParticleSystem>();

        var trans = baseEffect.transform;
        var pet = trans.GetComponentInParent<BasePet>();

        var bound = pet.petAnimatorController.gameObject.GetComponentInChildren<SkinnedMeshRenderer>().bounds;

        var maxSizeMesh = Mathf.Max(new float[] { bound.size.x, bound.size.y, bound.size.z});

        // Never shrinks the start size. Size 1, multiply 0.5 and a largest side of 1.5 give max(1,
        // 0.75) = 1, while a side of 4 gives 2.
        _particleSystem.startSize = Mathf.Max(_particleSystem.startSize, _particleSystem.startSize * multiply * maxSizeMesh);
    }
}
