/*
 * Holds the data for one ability, including its research cost, time and requirements, and the ids
 * of the battle effects it applies. It is serializable, so Unity can store and show it. The
 * computed properties do not store anything: each read asks Account, SettingsProvider,
 * LocalizationProvider, ResourcesManager or TimeUtil for the current value. State therefore
 * changes as the account's research progresses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BattleAbility
{
    public int Level;
    public int MetaId;
    public int PetLevelRequired;
    public int LibraryLevelRequired;
    public AbilityType Type;
    public int Cooldown;
    public int RequireMana;
    public List<int> EffectsIds;
    public int RequiredBeast;
    public int RequiredChapter;
    /// <summary>
    /// These four fields and ComlitedAt are not set by the constructor and are not carried over by
    /// Copy.
    /// </summary>
    public bool playerIsOwner;
    public string ownerName;
    public int turnNumber;
    public string description;

    public string ServerAbilityId;
    public int AbilityId;
    public List<int> RequireList;
    public bool BeastAbility;
    public DateTime ComlitedAt;

    public int ReserchTime;
    public Cash ReserchCost;

    public BattleAbility(string serverId, int abilityId, int metaId, int level,
        int petLevelRequired, int libraryLevelRequired, AbilityType type,
        int cooldown, int requireMana,
        int reserchTime, Cash cost, List<int> requireList, List<int> effectsIds, bool beastAbility, int requiredBeast, int requiredChapter)
    {
        ServerAbilityId = serverId;
        MetaId = metaId;
        Level = level;
        PetLevelRequired = petLevelRequired;
        LibraryLevelRequired = libraryLevelRequired;
        AbilityId = abilityId;
        Type = type;
        Cooldown = cooldown;
        RequireMana = requireMana;
        ReserchTime = reserchTime;
        ReserchCost = cost;
        RequireList = requireList;
        EffectsIds = effectsIds;
        BeastAbility = beastAbility;
        RequiredBeast = requiredBeast;
        RequiredChapter = requiredChapter;
    }

    /// <summary>
    /// An ability the account owns counts as Researched once its entry is completed, and
    /// Researching until then. Otherwise, an empty requirements string from Account means it can be
    /// researched (InProcessReserching); anything else means NotAvalible.
    /// </summary>
    public AbilityState State
    {
        get
        {
            if (Account.Instance.AbilityList.ContainsKey(AbilityId))
            {
                return Account.Instance.AbilityList[AbilityId].IsCompleted
                    ? AbilityState.Researched
                    : AbilityState.Researching;
            }
            else
            {
                return string.IsNullOrEmpty(Account.Instance.GetAbilityRequerements(AbilityId))
                                           ? AbilityState.InProcessReserching
                                           : AbilityState.NotAvalible;
            }
        }
    }

    public Sprite Image
    {
        get { return ResourcesManager.GetAbilityImageSprite(MetaId); }
    }

    public string Name
    {
        // The key is the enum name joined to the id: AbilityId 12 gives "ABILITY_NAME_12".
        get { return LocalizationProvider.GetString(StringKey.ABILITY_NAME_.ToString() + AbilityId); }
    }

    public string Description
    {
        get { return LocalizationProvider.GetString(StringKey.ABILITY_DESCRIPTION_.ToString() + AbilityId); }
    }

    public long SecondsLeft
    {
        // This goes negative once ComlitedAt has passed. The cast drops fractions, so 90.7 seconds
        // left reads as 90.
        get { return (long)(ComlitedAt - TimeUtil.Now).TotalSeconds; }
    }

    public bool IsCompleted
    {
        get { return ComlitedAt <= TimeUtil.Now; }
    }

    public bool IsSkipTurn
    {
        // Id 0 is used to mean the pet skipped its turn, so ToString returns a fixed text for it.
        get { return AbilityId == 0; }
    }

    public override string ToString()
    {
        if (IsSkipTurn)
            return " skiped turn";

        System.Text.StringBuilder sb = new System.Text.StringBuilder();

        foreach (var effectId in EffectsIds)
        {
            // Effect ids missing from the settings are left out of the text and do not throw.
            if (!SettingsProvider.Instance.Effects.ContainsKey(effectId)) continue;
            var effect = SettingsProvider.Instance.Effects[effectId];

            sb.Append(effect.Description).Append("\n");
        }
        return string.Format(" casted {0} and {1}", Name, sb);
    }

    public BattleAbility Copy()
    {
        // The new object gets the same RequireList and EffectsIds list references, so changing a
        // list through one object also changes it for the other.
        return new BattleAbility(ServerAbilityId, AbilityId, MetaId, Level, PetLevelRequired,
            LibraryLevelRequired, Type, Cooldown, RequireMana, ReserchTime,
            ReserchCost, RequireList, EffectsIds, BeastAbility, RequiredBeast, RequiredChapter);
    }

}
