/*
 * Holds one battle effect: its definition read from JSON (type, target side, animation, particle
 * and image ids, integer attributes, delay and display timing) plus per-battle state such as
 * rounds left, the blocked and skipped flags and the computed influence. Parse builds an instance
 * from a JsonData entry, using ParseBattleEffectType for the type string, and Copy clones one for
 * a new use. Read-only properties turn the ids into localized text, sprites, particle prefabs and
 * sounds through LocalizationProvider and ResourcesManager, and derive display color and
 * delayed-effect flags from type and Influance. Dispose detaches every tutorialAction handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
public class BattleEffect : IDisposable
{
    /// <summary>
    /// Stays null until assigned after construction. ToString, IsPlayableDelayedEffect and
    /// RemoveOnApplyed all treat null as nothing applied.
    /// </summary>
    public PetStatsInfluance Influance { get; set; }

    public int localId;
    public Action tutorialAction;

    public int abilityId;

    /// <summary>
    /// Set only through a constructor and read through IsDelayed; Parse sets it whenever the JSON
    /// has a duration.
    /// </summary>
    private bool delayed = false;
    /// <summary>
    /// Rounds the delayed effect still runs; BuffEffectImage shows values above zero and blanks the
    /// rest.
    /// </summary>
    public int roundsLeft;
    public int index;

    /// <summary>
    /// Carried over by Copy; the effect handlers show resisted text instead of the normal result
    /// when it is set.
    /// </summary>
    public bool BeenBlocked;
    public DelayedEffectType delayedEffectType;

    public int id;
    public BattleEffectType type;

    public int animationId;

    public int particleId;
    public BattleEffectApplyTo applyTo;

    public string byId;
    /// <summary>
    /// Delayed effects compare toId with the local account ID to tell whether this account is the
    /// target.
    /// </summary>
    public string toId;
    /// <summary>
    /// Used only for the delayed-effect buff sprite; Image looks up by id instead.
    /// </summary>
    private int imageId;

    /// <summary>
    /// Copy hands these same list objects to the copy, so a change made through either instance
    /// shows in both.
    /// </summary>
    public List<int> affectedAbilities = new List<int>();
    public List<int> affectedEffects = new List<int>();

    /// <summary>
    /// Name and integer value pairs; Parse truncates each JSON number to int.
    /// </summary>
    public List<KeyValuePair<string, int>> atributes;

    [NonSerialized]
    public string TurnFightDataString = string.Empty;

    /// <summary>
    /// Set outside this class; handlers that see it play their effects and finish without
    /// animation.
    /// </summary>
    public bool Skipped = false;

    public ShowEffectAt ShowEffectType;

    /// <summary>
    /// Default instance: every id is -1, attributes are empty and it is not delayed. Parse returns
    /// this when reading the JSON throws.
    /// </summary>
    public BattleEffect()
    {
        id = -1;
        animationId = -1;
        particleId = -1;
        atributes = new List<KeyValuePair<string, int>>();
        Influance = null;
        delayed = false;
    }

    /// <summary>
    /// Keeps the atributes list as given rather than copying it.
    /// </summary>
    public BattleEffect(int id, BattleEffectType type, int animationId, int particleId, BattleEffectApplyTo applyTo, List<KeyValuePair<string, int>> atributes, bool delayed, DelayedEffectType delayedEffectType, int imageId, ShowEffectAt showType)
    {
        this.id = id;
        this.type = type;
        this.animationId = animationId;
        this.particleId = particleId;
        this.applyTo = applyTo;
        this.atributes = atributes;
        Influance = null;
        this.delayed = delayed;
        this.delayedEffectType = delayedEffectType;
        this.imageId = imageId;
        ShowEffectType = showType;
    }

    public string Description
    {
        get {
            StringBuilder finalString = new StringBuilder();
            // Pairs are joined with no separator and a single newline is added at the end. For
            // example, [("dmg",5),("turns",2)] gives "dmg : 5turns : 2\n", and an empty list gives
            // "\n".
            foreach (KeyValuePair<string, int> pair in atributes)
            {
                finalString.Append(string.Format("{0} : {1}", pair.Key, pair.Value));
            }
            return finalString.Append("\n").ToString();
        }
    }

    public string DelayedDescription
    {
        get {
            // The key is the DELAYED_EFFECT_DESCRIPTION_ key with the id appended, so every effect
            // id needs its own localized entry.
            return LocalizationProvider.GetString(StringKey.DELAYED_EFFECT_DESCRIPTION_ + id.ToString());
        }
    }

    public string DelayedName
    {
        get {
            return LocalizationProvider.GetString(StringKey.DELAYED_EFFECT_NAME_ + id.ToString());
        }
    }

    public Sprite DelayedImage
    {
        get {
            return ResourcesManager.GetBuffSprite(imageId);
        }
    }

    public GameObject Efect
    {
        get {
            // Prefabs are looked up by particleId as a string. A missing one is logged as an error
            // with both ids, and null is returned.
            var efectPack = ResourcesManager.GetAbilityEfect(particleId.ToString());

            if(efectPack != null)
            {
                return efectPack;
            }
            else
            {
                Logger.Log(LogMode.Error, LoggerLogType.Battle, "no effect inited ", id, "particle id = ", particleId);
            }

            return null;
        }
    }

    public Sprite Image
    {
        get { 
			return ResourcesManager.GetAbilityImageSprite(this.id); 
		}
    }
    public AudioClip Sound
    {
        // Uses the same particleId key as Efect.
        get { return ResourcesManager.GetAbilitySound(particleId.ToString()); }
    }

    public string TextInfluance
    {
        get {
            // Same text as ToString: the influence text, or empty when Influance is null.
            return ToString();
        }
    }

    public Color TextColor
    {
        get
        {
            // Only the heal kinds map to green and four mana or stamina kinds to blue. Damage and
            // every other type map to red, so the black start value is never returned.
            Color color = Color.black;
            switch (type)
            {
                case BattleEffectType.Damage:
                    color = Color.red;
                    break;
                case BattleEffectType.Heal:
                case BattleEffectType.HealthBasedHeal:
                case BattleEffectType.DependentHeal:
                case BattleEffectType.HealParasite:
                    color = Color.green;
                    break;
                case BattleEffectType.StaminaDamage:
                case BattleEffectType.RestoreMana:
                case BattleEffectType.ManaBasedRestoreMana:
                case BattleEffectType.ManaRegeneration:
                    color = Color.blue;
                    break;
                default:
                    color = Color.red;
                    break;
            }
            return color;
        }
    }

    public bool IsDelayed
    {
        get
        {
            return this.delayed;
        }
    }

    public bool IsPlayableDelayedEffect
    {
        get
        {
            // False while Influance is null or reports that it is not Applyable.
            return Influance != null && Influance.Applyable;
        }
    }

    public bool RemoveOnApplyed
    {
        get
        {
            // True only for a DamageOnRemove effect whose influence applies.
            return IsPlayableDelayedEffect && type == BattleEffectType.DamageOnRemove;
        }
    }

    public BattleEffect Copy()
    {
        // Influance, byId, toId, the two lists and BeenBlocked are carried over. localId, index,
        // roundsLeft, Skipped, tutorialAction and TurnFightDataString start at their defaults in
        // the copy.
        BattleEffect efect =  new BattleEffect(this.id, this.type, this.animationId, this.particleId, this.applyTo, this.atributes, this.delayed, this.delayedEffectType, this.imageId, ShowEffectType);
        efect.abilityId = this.abilityId;
        efect.Influance = Influance;
        efect.byId = byId;
        efect.toId = toId;
        efect.affectedAbilities = affectedAbilities;
        efect.affectedEffects = affectedEffects;
        efect.BeenBlocked = BeenBlocked;
        return efect;
    }

    public override string ToString()
    {
        return Influance != null ? Influance.ToString() : string.Empty;
    }

    public static BattleEffect Parse(int id, LitJson.JsonData effect)
    {
        // Any exception while reading the JSON is caught below and becomes a logged error and a
        // default instance.
        try
        {

            // Values used when a field is absent or empty: Damage, ids of 0 and Opponent.
            BattleEffectType type = BattleEffectType.Damage;
            int imageId = 0;
            int animationId = 0;
            int particleId = 0;
            BattleEffectApplyTo applyTo = BattleEffectApplyTo.Opponent;
            List<KeyValuePair<string, int>> atributes = new List<KeyValuePair<string, int>>();

            string applyToString = (string) effect["applyTo"];
            if (!string.IsNullOrEmpty(applyToString))
            {
                // Strings other than Opponent and Self keep the Opponent default.
                switch (applyToString)
                {
                    case "Opponent":
                        applyTo = BattleEffectApplyTo.Opponent;
                        break;
                    case "Self":
                        applyTo = BattleEffectApplyTo.Self;
                        break;
                }
                
            }

            string typeString = (string) effect["effectType"];
            
            if (!string.IsNullOrEmpty(typeString))
            {
                type = ParseBattleEffectType(typeString);
            }
            
            // Each id keeps 0 when its JSON value is null.
            imageId = effect["imageID"] != null ? (int) effect["imageID"] : imageId;
            particleId = effect["particleId"] != null ? (int) effect["particleId"] : particleId;

            animationId = effect["animationId"] != null ? (int) effect["animationId"] : animationId;

            LitJson.JsonData jsonAttribute = effect["attributes"];
            foreach (var attribute in jsonAttribute.Dictionary)
            {
                // Each value is read as a float and truncated toward zero, so 2.7 becomes 2 and
                // -1.5 becomes -1.
                atributes.Add(new KeyValuePair<string, int>(attribute.Key, (int)(float)(attribute.Value)));
            }
            bool delayed;
            DelayedEffectType delayedEffectType = DelayedEffectType.Normal;
            if (effect["status"] != null)
            {
                // An unknown status string leaves the type at Normal.
                switch ((string)effect["status"])
                {
                    case "Buff":
                        delayedEffectType = DelayedEffectType.Buff;
                        break;
                    case "Debuff":
                        delayedEffectType = DelayedEffectType.Debuff;
                        break;
                    case "Normal":
                        delayedEffectType = DelayedEffectType.Normal;
                        break;
                }
            }
            // Any non-null duration marks the effect as delayed, whatever it contains.
            delayed = effect["duration"] != null;
            
            ShowEffectAt showAt = ShowEffectAt.BeforeRoundPopup;

            // Effects applied at a turn start show after the round popup. Any other applyAt value,
            // or none at all, keeps BeforeRoundPopup.
            if (effect["duration"] != null && effect["duration"]["applyAt"] != null)
            {
                switch ((string) effect["duration"]["applyAt"])
                {
                    case "EnemyStartTurn":
                    case "MyStartTurn":
                    case "StartTurn":
                        showAt = ShowEffectAt.AfterRoundPopup;
                        break;
                    default:
                        showAt = ShowEffectAt.BeforeRoundPopup;
                        break;
                }
            }
            // These two types always show after the round popup, overriding whatever the duration
            // set.
            if(type == BattleEffectType.ManaRegeneration || type == BattleEffectType.StaminaPenalty)
            {
                showAt = ShowEffectAt.AfterRoundPopup;
            }
            return new BattleEffect(id, type, animationId, particleId, applyTo, atributes, delayed, delayedEffectType, imageId, showAt);
        }
        catch (Exception ex)
        {
            Logger.Log(LogMode.Error, LoggerLogType.Parsing, ex);
            // Callers get an effect with id -1 rather than null.
            return new BattleEffect();
        }
    }
    /// <summary>
    /// Any unknown string becomes NoEffect.
    /// </summary>
    public static BattleEffectType ParseBattleEffectType(string type)
    {
        BattleEffectType typeParsed;
        // Matching is exact and case-sensitive, so "heal" falls through to the default branch.
        switch (type)
        {
            case "Heal":
                typeParsed = BattleEffectType.Heal;
                break;
            case "DependentHeal":
                typeParsed = BattleEffectType.DependentHeal;
                break;
            case "StaminaDamage":
                typeParsed = BattleEffectType.StaminaDamage;
                break;
            case "DamageIfDisabled":
                typeParsed = BattleEffectType.DamageIfDisabled;
                break;
            case "DependentDamage":
                typeParsed = BattleEffectType.DependentDamage;
                break;
            case "Damage":
                typeParsed = BattleEffectType.Damage;
                break;
            case "Block":
                typeParsed = BattleEffectType.Block;
                break;
            case "AbilityName":
                typeParsed = BattleEffectType.AbilityName;
                break;
            case "SkipTurn":
                typeParsed = BattleEffectType.SkipTurn;
                break;
            case "OverTime":
                typeParsed = BattleEffectType.OverTime;
                break;
            case "TurnBasedDamage":
                typeParsed = BattleEffectType.TurnBasedDamage;
                break;
            case "DamageOnRemove":
                typeParsed = BattleEffectType.DamageOnRemove;
                break;
            case "MockingStrike":
                typeParsed = BattleEffectType.MockingStrike;
                break;
            case "IncreaseHeal":
                typeParsed = BattleEffectType.IncreaseHeal;
                break;
            case "BrutalStrike":
                typeParsed = BattleEffectType.BrutalStrike;
                break;
            case "ManaBasedDamage":
                typeParsed = BattleEffectType.ManaBasedDamage;
                break;
            case "Nop":
                typeParsed = BattleEffectType.Nop;
                break;
            case "DisplayAllDelayedEffects":
                typeParsed = BattleEffectType.DisplayAllDelayedEffects;
                break;
            case "NoEffect":
                typeParsed = BattleEffectType.NoEffect;
                break;
            case "HealParasite":
                typeParsed = BattleEffectType.HealParasite;
                break;
            case "IncreaseInitiative":
                typeParsed = BattleEffectType.IncreaseInitiative;
                break;
            case "HealthBasedHeal":
                typeParsed = BattleEffectType.HealthBasedHeal;
                break;
            case "StaminaBasedDamage":
                typeParsed = BattleEffectType.StaminaBasedDamage;
                break;
            case "IncreaseDamage":
                typeParsed = BattleEffectType.IncreaseDamage;
                break;
            case "DecreaseDamage":
                typeParsed = BattleEffectType.DecreaseDamage;
                break;
            case "DecreaseCooldown":
                typeParsed = BattleEffectType.DecreaseCooldown;
                break;
            case "ManaBasedRestoreMana":
                typeParsed = BattleEffectType.ManaBasedRestoreMana;
                break;
            case "RestoreMana":
                typeParsed = BattleEffectType.RestoreMana;
                break;
            case "SleepAndDebuff":
                typeParsed = BattleEffectType.SleepAndDebuff;
                break;
            case "Stun":
                typeParsed = BattleEffectType.Stun;
                break;
            case "Sleep":
                typeParsed = BattleEffectType.Sleep;
                break;
            case "RevealAbility":
                typeParsed = BattleEffectType.RevealAbility;
                break;
            case "StaminaPenalty":
                typeParsed = BattleEffectType.StaminaPenalty;
                break;
            case "Amnesia":
                typeParsed = BattleEffectType.Amnesia;
                break;
            case "ManaRegeneration":
                typeParsed = BattleEffectType.ManaRegeneration;
                break;
            case "DispelDebuff":
                typeParsed = BattleEffectType.DispelDebuff;
                break;
            default:
                typeParsed = BattleEffectType.NoEffect;
                break;
        }
        return typeParsed;
    }

    public void Dispose()
    {
        // GetInvocationList returns a separate array, so removing handlers inside the loop is
        // allowed. After the last removal, tutorialAction is null.
        if (tutorialAction != null)
        {
            foreach (Delegate dlg in tutorialAction.GetInvocationList())
            {
                tutorialAction -= (Action)dlg;
            }
        }
    }
}
