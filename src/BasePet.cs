/*
 * Hosts one pet model on a battle field, attaching its 3D object, holding its animator and
 * effects, and running the effects the battle sends it. Init must run first, since it sets the
 * transform, animator and attach points that the other methods use. Effects live in battleEffects,
 * keyed by effect id. InitAbilities fills it ahead of time, and PlayEffect fills it on demand for
 * ids it has not seen. `enemy` points at the opposing pet, so effects aimed at the opponent can
 * show on that pet's UI.
 */
using System.Collections.Generic;
using UnityEngine;

public class BasePet : MonoBehaviour {
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private GameObject petIsActiveReadyForMove;
    public BasePet enemy;
    
    public Pet pet { get; set; }
    [HideInInspector] public PetAnimatorController petAnimatorController;
    [HideInInspector] public BattlePlayerController uiController;

    private Transform _cachedTr;
    private GameObject pet3D;
    private Transform pet3DTr;
    private CustObjectsHolder custOjbectHolder;
    public Dictionary<int, BaseBattleEffect> battleEffects = new Dictionary<int, BaseBattleEffect>();

    /// <summary>
    /// Returns the transform of the first attach point whose position matches. If the model has no
    /// holder or no point matches, it falls back to this object's own transform, which is only set
    /// once Init has run.
    /// </summary>
    public Transform GetCustobjectPosition(CastPosition position) {
        if (custOjbectHolder != null) {
            foreach (var custOjbect in custOjbectHolder.positions) {
                if (custOjbect.position == position) {
                    return custOjbect.transform;
                }
            }
        }
        return _cachedTr;
    }

    private void Awake () {
        // Hides the ready-to-move indicator before the battle starts.
        petIsActiveReadyForMove.SetActive(false);
    }

    public enum BattleEndPetState {
        Win, Lose, Die
    }

    /// <summary>
    /// Repeated calls do nothing, because pet3D is set only once. Note that Clear destroys the
    /// children but does not reset that field.
    /// </summary>
    public void Init(Pet pet, BattleScene battleScene, BattlePlayerController uiController) {
        if (pet3D != null) {
            return;//already initialized
        }
        this.uiController = uiController;
        this._cachedTr = transform;
        this.pet = pet;
        pet3D = pet.Pet3D;
        pet3DTr = pet3D.transform;
        // Reparents the pet's model under this object with zero offset and rotation, so it stands
        // exactly on the battle slot.
        pet3DTr.parent = _cachedTr;
        pet3DTr.localPosition = Vector3.zero;
        pet3DTr.localRotation = Quaternion.identity;

        custOjbectHolder = pet3D.GetComponentInChildren<CustObjectsHolder>();
        petAnimatorController = GetComponentInChildren<PetAnimatorController>();
        
        // A kinematic Rigidbody is not moved by forces or gravity, so this body and the
        // BoxCollider below add a collider without letting physics push the model.
        Rigidbody rigitBody = petAnimatorController.skinnedMeshRenderer.gameObject.AddComponent<Rigidbody>();
        rigitBody.isKinematic = true;

        petAnimatorController.skinnedMeshRenderer.gameObject.AddComponent<BoxCollider>();

        SkinnedMeshRenderer renderer = petAnimatorController.skinnedMeshRenderer;
        for (int i = 0; i < renderer.materials.Length; i++)
            renderer.materials[i] = new Material(renderer.materials[i]);
    }

    /// <summary>
    /// Writes 1 or 0 into each material's "_IsSelected" shader float, turning the selection look on
    /// or off.
    /// </summary>
    public void PetsMove(bool move)
    {
        SkinnedMeshRenderer renderer = petAnimatorController.skinnedMeshRenderer;
        int rendererInt = move ? 1 : 0;
        for (int i = 0; i < renderer.materials.Length; i++)
        {
            renderer.materials[i].SetFloat("_IsSelected", rendererInt);
        }
    }

    /// <summary>
    /// Builds effect objects for every effect id of the given abilities. It skips ids missing from
    /// the settings and ids already built, so no effect is created twice.
    /// </summary>
    public void InitAbilities(List<BattleAbility> abils) {
        foreach (var ability in abils) {
            foreach (var effectiId in ability.EffectsIds) {
                if (!SettingsProvider.Instance.Effects.ContainsKey(effectiId)) {
                    continue;
                }
                if (!battleEffects.ContainsKey(effectiId)) {
                    InitEfect(SettingsProvider.Instance.Effects[effectiId]);
                }
            }
        }
    }

    /// <summary>
    /// An id or particle id of -1 means there is nothing to build. Dictionary.Add throws on a
    /// duplicate key, so callers must check battleEffects first, as both shown callers do.
    /// </summary>
    public void InitEfect(BattleEffect effect) {
        if (effect.id == -1 ||effect.particleId == -1) {
            return;
        }
        var efectObj = effect.Efect;
        if (efectObj == null) {
            Logger.Log(LogMode.Error, LoggerLogType.Battle,  "no effect inited" + effect.id);
            return;
        }
        var efect = efectObj.GetComponent<BaseBattleEffect>();
        if (efect == null) {
            Logger.Log(LogMode.Error, LoggerLogType.Battle, "effect inited, but has no BaseBattleEffect " 
                + effect.id + " effect particles = " + effect.particleId);
            return;
        }
        efect.Init(effect, this, audioSource);
        battleEffects.Add(effect.id, efect);
    }

    /// <summary>
    /// Runs an effect, building it on first use. Whenever it cannot be played, the callback still
    /// receives effectsLeft, so the chain of remaining effects keeps going.
    /// </summary>
    public void PlayEffect(BattleEffect effect, List<BattleEffect> effectsLeft, Callbacks.FightEffectsCallback callback) {
        if (battleEffects.ContainsKey(effect.id)) {
            battleEffects[effect.id].Use(effect, effectsLeft, callback);
        } else {
            Logger.Log(LogMode.Normal, LoggerLogType.Battle, effect.id);
            if (SettingsProvider.Instance.Effects.ContainsKey(effect.id)) {
                InitEfect(SettingsProvider.Instance.Effects[effect.id]);
                if (battleEffects.ContainsKey(effect.id)) {
                    battleEffects[effect.id].Use(effect, effectsLeft, callback);
                } else {
                    //skip effect
                    if (effect.Influance != null && !effect.Skipped) {
                        if (effect.applyTo == BattleEffectApplyTo.Opponent) {
                            enemy.uiController.ShowInfluance(effect, string.Empty);
                        } else {
                            uiController.ShowInfluance(effect, string.Empty);
                        }
                    }
                    if (callback != null) {
                        Logger.Log(LogMode.Warning, LoggerLogType.Battle, "skip " + effect.id);
                        callback(effectsLeft);
                    }
                }
            } else {
                Debug.Log("no such ability in setting");
                Logger.Log(LogMode.Warning, LoggerLogType.Battle, "no effect found. skip " + effect.id);
                if (callback != null) {
                    Debug.Log("no such ability in setting");
                    callback(effectsLeft);
                }
            }
        }
    }

    public void Clear() {
        if (_cachedTr != null && _cachedTr.childCount > 0) {
            // Walks backwards so that destroying children does not shift the indices still to be
            // visited.
            for (int i = _cachedTr.childCount- 1; i>=0; i--) {
                Destroy(_cachedTr.GetChild(i).gameObject);
            }
        }
    }
	
    /// <summary>
    /// Before Init the animator is null, so nothing plays. In every case the selection highlight is
    /// switched off afterwards.
    /// </summary>
    public void BattleEnds(BattleEndPetState state) {
        if (petAnimatorController == null) {
            return;
        }
        switch (state) {
            case BattleEndPetState.Win:
                this.petAnimatorController.StartWin();
                break;
            case BattleEndPetState.Lose:
                this.petAnimatorController.StartDefeat();
                break;
            case BattleEndPetState.Die:
                this.petAnimatorController.StartDying();
                break;
        }
        PetsMove(false);
    }
	
}
