/*
 * Holds the changes an action makes to a pet's health, mana, stamina and initiative. It classifies
 * them as restoring or dealing, formats them for display and adds two sets of changes together.
 */
using UnityEngine;
using System;
using System.Text;

[Serializable]
public class PetStatsInfluance
{    
	private const string PLUS = "+";

	public int DeltaHealth;
	public int DeltaMana;
	public int DeltaStamina;
	public int DeltaInitiative;
	public int MaxDamage;
	public bool critical;

	/// <summary>
	/// DeltaInitiative is not assigned here and keeps its default of 0.
	/// </summary>
	public PetStatsInfluance()
	{
		DeltaHealth = 0;
		DeltaMana = 0;
		DeltaStamina = 0;
		MaxDamage = 0;
		critical = false;
	}

	public PetStatsInfluance(int deltaHealth, int deltaMana, int deltaStamina, int deltaInitiative, bool critical)
	{
		DeltaHealth = deltaHealth;
		DeltaMana = deltaMana;        
		DeltaStamina = deltaStamina;
		DeltaInitiative = deltaInitiative;
		this.critical = critical;
	}

	public bool Applyable
	{
		get
		{
			return DeltaHealth != 0 || DeltaMana != 0 || DeltaStamina != 0 || DeltaInitiative != 0;
		}
	}

	public bool Restorable
	{
		get
		{
			// All zeros count as restorable. A mix such as +5 HP with -3 MP does not, so it is
			// Dealable.
			return DeltaHealth >= 0 && DeltaMana >= 0 && DeltaStamina >= 0 && DeltaInitiative >= 0;
		}
	}

	public bool Dealable
	{
		get
		{
			return !Restorable;
		}
	}

	public override string ToString ()
	{
		StringBuilder builder = new StringBuilder ();
		// Example: DeltaHealth -10 with MaxDamage 10 and DeltaMana 5 gives "-10 HP " plus the
		// localized max-damage text, then "+5 MP ". Plus signs are added by hand because integer
		// formatting only prints the minus sign. Initiative is not shown.
		if (DeltaHealth != 0) {
			if (DeltaHealth > 0)
				builder.Append(PLUS);
			builder.Append (DeltaHealth).Append (" HP ");
			if (DeltaHealth < 0 && Mathf.Abs (DeltaHealth) == MaxDamage) {
				builder.Append(LocalizationProvider.GetString(StringKey.MAX_DAMAGE));
			}
		}

		if (DeltaMana != 0) {
			if (DeltaMana > 0)
				builder.Append(PLUS);
			builder.Append (DeltaMana).Append (" MP ");
		}
		if (DeltaStamina!=0){
			if(DeltaStamina>0)
				builder.Append(PLUS);
			builder.Append (DeltaStamina).Append (" S ");
		}
		return builder.ToString ();
	}

	public string ToStringDetail ()
	{
		StringBuilder builder = new StringBuilder ();
		if (DeltaHealth != 0) {
			if (DeltaHealth > 0)
				builder.Append (LocalizationProvider.GetString (StringKey.ABILITY_INFO_HP_RESTORED) + " ");
			else
				builder.Append (LocalizationProvider.GetString (StringKey.ABILITY_INFO_HP_LOST) + " ");
			// The label carries the sign, so the number is written without it.
			builder.Append (Mathf.Abs (DeltaHealth));
		}

		if (DeltaMana != 0) {
			if (DeltaMana > 0)
				builder.Append (LocalizationProvider.GetString (StringKey.ABILITY_INFO_MP_RESTORED) + " ");
			else
				builder.Append (LocalizationProvider.GetString (StringKey.ABILITY_INFO_MP_LOST) + " ");
			builder.Append (Mathf.Abs (DeltaMana));
		}
		if (DeltaStamina != 0) {
			if (DeltaStamina > 0)
				builder.Append (PLUS);
			builder.Append (DeltaStamina).Append (" S ");
		}
		return builder.ToString ();
	}

	public static PetStatsInfluance operator +(PetStatsInfluance infl1, PetStatsInfluance infl2)
	{
		// The sum carries no MaxDamage, because this constructor leaves it at 0. critical is kept
		// if either side had it.
		return new PetStatsInfluance(infl1.DeltaHealth + infl2.DeltaHealth, infl1.DeltaMana + infl2.DeltaMana, infl1.DeltaStamina + infl2.DeltaStamina, infl1.DeltaInitiative + infl2.DeltaInitiative, infl1.critical || infl2.critical);	
	}
}
