/*
 * Holds one turn's fight state: both fighters, the effects to show, effects already applied, and
 * end-of-fight results and rewards. Whose turn it is comes from comparing userTurnId with the
 * current account id. ProcessEffects prepares effects for display: it moves blocked applied
 * effects into effects for the before-round popup, builds a summary text on each AbilityName
 * effect from all effects sharing its abilityId, and sends DisplayAllDelayedEffects groups to the
 * popup. GetTypedEffects then selects effects by display moment.
 */
using System;
using System.Collections.Generic;

public class TurnFightData
{
    public DateTime turnStartedAt;
    public bool IsTutorial;
    public List<BattleEffect> effects = new List<BattleEffect>();
    public List<BattleEffect> appliedEffects = new List<BattleEffect>();
    public bool IsRecconectData;
    public PlayerFightData player;
    public PlayerFightData enemy;
    public string userTurnId;
    public int turnNumber;
    public bool endOfFight;
    public int victoryRank;
    public float damagePersantage;
    public Cash awardCash = new Cash();
    public int awardXp;
    public int awardPetId;
    public string completeReasonStr;
    public List<KeyValuePair<int, int>> rewealeadAbilities;
    public FightLogType logType;
    public Cash jackpot = new Cash();
    public int rating;

    const string PLAYER_STATUS_WINNER = "Winner";
    const string PLAYER_STATUS_LOSER = "Loser";
    const string PLAYER_STATUS_DRAW = "Draw";

    /// <summary>
    /// Both fighters are created here, so player and enemy are not null after construction; the
    /// turn start time is stamped with the current time.
    /// </summary>
    public TurnFightData()
    {
        player = new PlayerFightData(true);
        enemy = new PlayerFightData(false);
        rewealeadAbilities = new List<KeyValuePair<int, int>>();
        this.turnStartedAt = TimeUtil.Now;
    }

    /// <summary>
    /// Пропуск анимаций
    /// </summary>
    public bool SkipAniamtions
    {
        // Write-only: sets Skipped on every effect currently in both lists; effects added later
        // keep their own value.
        set 
        {
            foreach (BattleEffect effect in effects)
            {
                effect.Skipped = value;
            }
            foreach (BattleEffect effect in appliedEffects)
            {
                effect.Skipped = value;
            }
        }
    }

    /// <summary>
    /// Searches only effects, not appliedEffects, and returns a new list that is empty when nothing
    /// matches.
    /// </summary>
    public List<BattleEffect> GetTypedEffects(ShowEffectAt showAt)
    {
        List<BattleEffect> typeEffects = new List<BattleEffect>();

        foreach (BattleEffect effect in this.effects)
        {
            if (effect.ShowEffectType == showAt)
            {
                typeEffects.Add(effect);
            }
        }

        return typeEffects;
    }

    public PlayerFightData activeFighter
    {
        get
        {
            // Any other userTurnId, including null, selects the enemy.
            if (userTurnId == Account.Instance.ID)
            {
                return player;
            }
            else
            {
                return enemy;
            }
        }
    }

    public bool IsPlayerTurn
    {
        get
        {
            return this.userTurnId == Account.Instance.ID;
        }
    }

    public bool playerIsWinner
    {
        get
        {
            // Only the exact status Winner counts; a draw or a loss gives false.
            return player.status == PLAYER_STATUS_WINNER;
        }
    }
    public void ProcessEffects()
    {
        // Blocked effects are collected first and removed afterwards, because removing from
        // appliedEffects while iterating it would throw.
        List<BattleEffect> stayEffect = new List<BattleEffect>();
        foreach (BattleEffect effect in this.appliedEffects)
        {
            if (effect.BeenBlocked)
            {
                stayEffect.Add(effect);
                effect.ShowEffectType = ShowEffectAt.BeforeRoundPopup;
                // Moved effects now take part in the ability summaries below, which is how the
                // resisted note can appear.
                this.effects.Add(effect);
            }
        }

        foreach (var effect in stayEffect)
        {
            this.appliedEffects.Remove(effect);
        }

        // Each call appends to TurnFightDataString, so running this twice repeats the summary
        // text.
        foreach (var effect in effects)
        {
            if (effect.type == BattleEffectType.AbilityName)
            {
                var effectsList = new List<BattleEffect>();

                // The group includes the AbilityName effect itself.
                foreach (var item in effects)
                {
                    if (item.abilityId == effect.abilityId)
                        effectsList.Add(item);
                }

                var deltaSelfHit = new PetStatsInfluance();
                var deltaSelfBuff = new PetStatsInfluance();

                var deltaEnemyHit = new PetStatsInfluance();
                var deltaEnemyBuff = new PetStatsInfluance();

                // Influences are summed into four totals by target (self or other) and by whether
                // they are restorable; non-applyable ones are skipped.
                foreach (var e in effectsList)
                {
                    if (!e.Influance.Applyable)
                    {
                        continue;
                    }

                    if (e.applyTo == BattleEffectApplyTo.Self)
                    {
                        if (e.Influance.Restorable == true)
                        {
                            deltaSelfBuff += e.Influance;
                        }
                        else
                        {
                            deltaSelfHit += e.Influance;
                        }
                    }
                    else
                    {
                        if (e.Influance.Restorable == true)
                        {
                            deltaEnemyBuff += e.Influance;
                        }
                        else
                        {
                            deltaEnemyHit += e.Influance;
                        }
                    }
                }

                // Damage to the other side is shown as an absolute number with an optional
                // critical note; the other totals use their own detail text.
                if (deltaEnemyHit.Applyable)
                {
                    effect.TurnFightDataString += 
                        LocalizationProvider.GetString(StringKey.ABILITY_INFO_DMG_DEALT) +
                        " " + Math.Abs(deltaEnemyHit.DeltaHealth);
                    if (deltaEnemyHit.critical == true)
                    {
                        effect.TurnFightDataString += LocalizationProvider.GetString(StringKey.ABILITY_INFO_CRITICAL);                        
                    }
                    effect.TurnFightDataString += ", \n";
                }

                if (deltaSelfHit.Applyable)
                {
                    effect.TurnFightDataString += deltaSelfHit.ToStringDetail() + ",\n";
                }

                if (deltaSelfBuff.Applyable)
                {
                    effect.TurnFightDataString += deltaSelfBuff.ToStringDetail() + ",";
                }

                if (deltaEnemyBuff.Applyable)
                {
                    effect.TurnFightDataString += deltaEnemyBuff.ToStringDetail() + ",\n";
                }

                // Buff names end with a newline and debuff names with nothing, so a following
                // entry joins a debuff name directly.
                foreach (var e in effectsList)
                {
                    if (e.delayedEffectType == DelayedEffectType.Buff)
                    {
                        effect.TurnFightDataString += 
                            LocalizationProvider.GetString(StringKey.ABILITY_INFO_BUFF_APPLIED) +
                            " " + e.DelayedName + "\n";
                    }

                    if (e.delayedEffectType == DelayedEffectType.Debuff)
                    {
                        effect.TurnFightDataString += 
                            LocalizationProvider.GetString(StringKey.ABILITY_INFO_DEBUFF_APPLIED) +
                            " " + e.DelayedName;
                    }
                }

                // Adds the resisted text once per blocked effect in the group, so two blocked
                // effects add it twice.
                foreach (var item in effects)
                {
                    if (item.abilityId == effect.abilityId && item.BeenBlocked)
                    {
                        effect.TurnFightDataString += LocalizationProvider.GetString(StringKey.ABILITY_INFO_RESISTED);
                    }
                }

                // Trims a trailing separator: in 'Damage 12, \n' the last comma sits three
                // characters from the end, and cutting from it leaves 'Damage 12'; a comma earlier
                // in the text is left in place.
                if (effect.TurnFightDataString.Length > 0 && effect.TurnFightDataString.LastIndexOf(',') >= effect.TurnFightDataString.Length - 3)
                {
                    effect.TurnFightDataString = effect.TurnFightDataString.Substring(0, effect.TurnFightDataString.LastIndexOf(','));
                }
            }

            // Sends every effect with the same abilityId, in both lists, to the before-round
            // popup.
            if (effect.type == BattleEffectType.DisplayAllDelayedEffects)
            {
                foreach (var item in effects)
                {
                    if (item.abilityId == effect.abilityId)
                    {
                        item.ShowEffectType = ShowEffectAt.BeforeRoundPopup;
                    }
                }

                foreach (var item in appliedEffects)
                {
                    if (item.abilityId == effect.abilityId)
                    {
                        item.ShowEffectType = ShowEffectAt.BeforeRoundPopup;
                    }
                }
            }
        }
    }
}
