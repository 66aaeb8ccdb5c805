/*
 * Holds a pet's vital and combat stats. Setters clamp negative values to 0. Health rises over
 * time, worked out on read from the stored health, the time it was received and the tick settings.
 * Mana regeneration per turn is derived from mojo and the fight settings.
 */
using System;
using UnityEngine;

[Serializable]
public class PetStats
{
    float maxHealth;
    float maxEndurance;
    float maxMana;
    float health;
    float mana;
    float mojo;
    float endurance;
    float ferocity;
    public int petClassId;
    int skillPoints;
    int goldDefenceBonus;
    public DateTime healthReceived;
    public float healthPerTick;
    public int tickDuration;
    public DateTime injuryRecoveredAt;
    public float ManaRegenValue;
    public float InitiativeChanceValue;
    public float ResistanceChanceValue;
    public float CritChanceValue;

    /// <summary>
    /// All stats start at 0, and the health clock starts now. Since healthPerTick is 0, Health
    /// returns the stored value unchanged.
    /// </summary>
    public PetStats() {
        maxHealth = 0;
        maxMana = 0;
        health = 0;
        endurance = 0;
        maxEndurance = 0;
        mojo = 0;
        ferocity = 0;
        mana = 0;
        skillPoints = 0;
        healthPerTick = 0;
        tickDuration = 0;
        healthReceived = TimeUtil.Now;
    }

    /// <summary>
    /// defenceBonus is accepted here but never stored. injuryRecoveredAt is converted from the
    /// given long with TimeUtil.LongToTime.
    /// </summary>
    public PetStats(int petClassId, float maxHealth, float maxEndurance,float maxMana, float curHealth, float curEndurance,float curMana,
                    float mojo, float ferocity, int skillPoints = 0,
                    float healthPerTick = 0, int tickDuration = 0, long injuryRecoveredInTime = 0, int defenceBonus = 10) {
        this.maxHealth = maxHealth;
        this.maxEndurance = maxEndurance;
        this.maxMana = maxMana;
        this.health = curHealth;
        this.endurance = curEndurance;
        this.mana = curMana;
        this.ferocity = ferocity;
        this.mojo = mojo;
        this.skillPoints = skillPoints;
        this.petClassId = petClassId;
        this.healthPerTick = healthPerTick;
        this.tickDuration = tickDuration;
        healthReceived = TimeUtil.Now;
        injuryRecoveredAt = TimeUtil.LongToTime(injuryRecoveredInTime);
    }

    /// <summary>
    /// Mojo, ferocity and the tick settings stay 0, and healthReceived is left at its default. With
    /// healthPerTick 0, no regeneration is ever computed.
    /// </summary>
    public PetStats(int petClassId, float maxHealth, float maxEndurance,
                    float maxMana, float curHealth, float curEndurance,float curMana) {
        this.petClassId = petClassId;
        this.maxHealth = maxHealth;
        this.maxEndurance = maxEndurance;
        this.maxMana = maxMana;
        this.health = curHealth;
        this.endurance = curEndurance;
        this.mana = curMana;
    }

    public bool LowHP {
        get { return Health < MaxHealth; }
    }

    public bool HealthLow30percent {
        get { return Health < MaxHealth * 0.3f; }
    }

    /// <summary>
    /// The getter adds regeneration without storing it. For example, with health 50 of 100, 30 s
    /// elapsed, tickDuration 10 and healthPerTick 5, it returns 50 + 30/10*5 = 65, capped at
    /// MaxHealth. The setter clamps the value to the range 0 to maxHealth.
    /// </summary>
    public float Health {
        get {
            if (health < MaxHealth && healthPerTick > 0) {
                float newHp = health + (float)(TimeUtil.Now - healthReceived).TotalSeconds / tickDuration * healthPerTick;
                if (newHp > MaxHealth) {
                    newHp = MaxHealth;
                }
                return newHp;
            }
            return health;
        }
        set {
            if (value < 0) {
                health = 0;
            } else if (value > maxHealth) {
                health = maxHealth;
            } else {
                health = value;
            }
        }
    }

    /// <summary>
    /// This setter can only raise the maximum, so a lower value is ignored.
    /// </summary>
    public float MaxHealth {
        get { return maxHealth; }
        set { 
            if (value > maxHealth) {
                maxHealth = value;
            }
        }
    }

    public DateTime InjuryRecoveredAt {
        get { return injuryRecoveredAt; }
    }

    public float MaxEndurance {
        get { return maxEndurance; }
        set { maxEndurance = value; }
    }

    public float Endurance {
        get { return endurance; }
        set { 
            if (value < 0) {
                endurance = 0;
            } else {
                endurance = value;
            }
        }
    }

    public float MaxMana {
        get { return maxMana; }
        set { maxMana = value; }
    }

    public float Mana {
        get { return mana; }
        set {
            if (value < 0) {
                mana = 0;
            } else {
                mana = value;
            }
        }
    }

    /// <summary>
    /// Multiplies mojo by the coefficient, caps the result at the maximum, then rounds up. For
    /// example, mojo 7 times coefficient 0.5 gives 3.5, which is under a cap of 5, so the result is
    /// 4.
    /// </summary>
    public int ManaRegenrationValue {
        get {
            return Mathf.CeilToInt(Mathf.Min(mojo * SettingsProvider.Instance.FightSettings.manaRegenerationCoef, 
                SettingsProvider.Instance.FightSettings.maxManaRegeneration));
        }
    }

    public float Mojo {
        get { return mojo; }
        set { mojo = value; }
    }

    public float Ferocity {
        get { return ferocity; }
        set { ferocity = value; }
    }

    public int SkillPoints {
        get { return skillPoints; }
        set {
            if (value < 0) {
                skillPoints = 0;
            } else {
                skillPoints = value;
            }
        }
    }

   
}
