/*
 * Serializable holder of fight counts, regeneration rates and the auto-fight price, with defaults
 * kept unless something else assigns them.
 */
using System;

[Serializable]
public class FightSettings
{
    public int baseBeastsFightsPerDay = 10;
    public int maxBeastsFightsPerDay = 10;
    public int fightRestoreCoefficient = 10;
    public int fightBeastsRegenerationMinutes = 60;
    public float manaRegenerationCoef = 0.06f;
    public float maxManaRegeneration = 15.0f;
    public Cash autoFightPrice = new Cash(0, 1, 0);
}
