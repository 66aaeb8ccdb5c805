/*
 * Holds veterinarian tuning read from JSON and prices extra beast fight slots from coefficients in
 * SettingsProvider. Parse maps JSON keys onto fields with different names and divides the tick
 * duration by 60. If reading fails, it returns an all-zero object, so Parse never returns null.
 */
using UnityEngine;
using TORTELIX.Utils;
using LitJson;
using LoggerLogType = TORTELIX.Utils.LoggerLogType;
using LogMode = TORTELIX.Utils.LogMode;
using Logger = TORTELIX.Utils.Logger;

[System.Serializable]
public class VeterinarianSettings
{
    public float bonusRegenerationPerc;
    public float timeOfInjuredPerc;
    public float tickIntervalMin;
    public int bonusBeastsSlots;
    public int decreaseBeastInterval;

    public  VeterinarianSettings(float bonusRegenerationPerc, float timeOfInjuredPerc, float tickIntervalMin, int bonusBeastsSlots, int decreaseBeastInterval)
    {
        this.bonusRegenerationPerc = bonusRegenerationPerc;
        this.timeOfInjuredPerc = timeOfInjuredPerc;
        this.tickIntervalMin = tickIntervalMin;
        this.bonusBeastsSlots = bonusBeastsSlots;
        this.decreaseBeastInterval = decreaseBeastInterval;
    }

    public static VeterinarianSettings Parse(JsonData level)
    {
        try
        {
            // Read as a float, so both whole and fractional percentages are accepted.
            float bonusRegenerationPerc = level["bonusRegenerationPerc"] != null ? (float)level["bonusRegenerationPerc"] : 0;
            float timeOfInjuredPerc = level["timeOfInjuredPerc"] != null ? (float)level["timeOfInjuredPerc"] : 0;
            // Divided by 60 before being stored in tickIntervalMin, so a value of 90 becomes 1.5.
            float tickDuration = level["tickDuration"] != null ? (float)level["tickDuration"] / 60f : 0;
            // Following the constructor's argument order, beastFightSlots is stored as
            // bonusBeastsSlots and beastRegenSpeedupPercentage as decreaseBeastInterval.
            int beastFightSlots = level["beastFightSlots"] != null ? (int)level["beastFightSlots"] : 0;
            int beastChanceSpeedup = level["beastRegenSpeedupPercentage"] != null ? (int)level["beastRegenSpeedupPercentage"] : 0;

            return new VeterinarianSettings(bonusRegenerationPerc, timeOfInjuredPerc, tickDuration, beastFightSlots, beastChanceSpeedup);
        }
        catch (System.Exception ex)
        {
            // Logs the exception and falls through to the zeroed settings below instead of
            // rethrowing.
            Logger.Log(LogMode.Error, LoggerLogType.Parsing, ex);
        }
        return new VeterinarianSettings(0, 0, 0, 0, 0);
    }

    public static Cash GetPriceForNextExtraSlot(int alreadyBuyedExtraaSlots)
    {
        // Both coefficients come from the shared SettingsProvider instance, so it must be loaded
        // before this is called.
        int base_ = SettingsProvider.Instance.ExtraBeastFightPrice.baseCoef;
        int growth = SettingsProvider.Instance.ExtraBeastFightPrice.growthCoef;
        // Price grows linearly with the slots already bought: with base 100, growth 50 and 2 slots
        // owned, the next costs 100 + 3 × 50 = 250, passed as the middle Cash amount.
        return new Cash(0, base_ + (alreadyBuyedExtraaSlots + 1) * growth, 0);
    }
}
