/*
 * Holds six tunable floats for pet guards, with defaults set in the constructor and public setters
 * so loaded data can replace them.
 */
using System;

[Serializable]
public class PetGuardsCoefficients
{
    /// <summary>
    /// Any deserializer that sets these properties after construction overrides the defaults.
    /// </summary>
    public PetGuardsCoefficients()
    {
        VaultCoefK = 3f;
        VaultCoefMax = 15f;

        GoldMineCoefK = 2f;
        GoldMineCoefMax = 11f;

        BasicProtectedGoldPercentage = 0.6f; //60%
        MiningProtection = 0.1f; //10%
    }

    public float VaultCoefK { get; set; }
    public float VaultCoefMax { get; set; }
    public float GoldMineCoefK { get; set; }
    public float GoldMineCoefMax { get; set; }
    public float BasicProtectedGoldPercentage { get; set; }
    public float MiningProtection { get; set; }
}
