/*
 * Computes pet progression per level from coefficients: XP needed, level-up price, skill points
 * gained, and the level and count of pets to sacrifice. The empty constructor keeps the field
 * defaults. Parse overwrites every coefficient and uses 0 for any missing field.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

[System.Serializable]
public class PetLevelRequirement
{
	private float xpBCoef = 1f; 
	private float xpGCoef = 1f; 
	private float levelUpCoef = 1f; 
	private int skillPointsPerLevel = 5; 
	private Dictionary<int, KeyValuePair<int, int>> petsRequires = new Dictionary<int, KeyValuePair<int, int>>();

	public PetLevelRequirement()
	{
		
	}

	public PetLevelRequirement(float xpBCoef, float xpGCoef, float levelUpCoef, int skillPointsPerLevel, Dictionary<int, KeyValuePair<int, int>> petsRequires)
	{
		this.xpBCoef = xpBCoef;
		this.xpGCoef = xpGCoef;
		this.levelUpCoef = levelUpCoef;
		this.skillPointsPerLevel = skillPointsPerLevel;
		this.petsRequires = petsRequires;
	}

	public int GerSkillpointsAdded(int level)
	{
		// The same count for every level; the level argument is not used.
		return skillPointsPerLevel;
	}

	public int XpForLevelRequired(int level)
	{
		// Example: xpB 10, xpG 2 and level 3 give (10 + 6) * 3 / 10 = 4.8, which rounds up to 5.
		return Mathf.CeilToInt((xpBCoef + level * xpGCoef) * level / xpBCoef);
	}

	public Cash LevelUpPrice(int level)
	{
		// The square root of the level, rounded up to two decimals, is the exponent of
		// levelUpCoef. Level 4 with coefficient 10 gives 10^2 = 100 as the first Cash amount.
		return new Cash(Mathf.CeilToInt(Mathf.Pow(levelUpCoef, (Mathf.CeilToInt(Mathf.Sqrt((float)(level)) * 100) / 100.0f))), 0, 0);
	}

	public KeyValuePair<int, int> PetsNeededToSacrifice(int level)
	{
		if(petsRequires.ContainsKey(level))
		{
			return petsRequires[level];
		}
		return new KeyValuePair<int, int>(0, 0);
	}

	public static PetLevelRequirement Parse(JsonData jObject)
	{
		var result = new PetLevelRequirement();

		result.xpBCoef = jObject["xpB"] != null ? (int)jObject["xpB"] : 0;
		// xpG is read as a float and then truncated, so 1.5 becomes 1.
		result.xpGCoef = jObject["xpG"] != null ? (int)(float)jObject["xpG"] : 0;
		result.skillPointsPerLevel = jObject["skillPoints"] != null ? (int)jObject["skillPoints"] : 0;
		result.levelUpCoef = jObject["LevelUpCoef"] != null ? (float)jObject["LevelUpCoef"] : 0;

		if(jObject["petRequired"] != null)
		{
			var petRequirements = new Dictionary<int, KeyValuePair<int, int>>();

			foreach(var lvl_info in jObject["petRequired"].Dictionary)
			{
				int key = 0;
				// Keys that are not integers are skipped.
				if(Int32.TryParse(lvl_info.Key, out key))
				{
					petRequirements.Add(key, new KeyValuePair<int, int>((int)lvl_info.Value["petLevel"], (int)lvl_info.Value["count"]));
				}
			}

			result.petsRequires = petRequirements;
		}

		return result;
	}
}
