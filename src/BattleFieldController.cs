/*
 * Requirement is a base condition whose defaults are: an empty title, never passed, the slider
 * left untouched, and Parse returning the object unchanged. BuildingRequirement passes when the
 * city has a given building at or above a given level. It reads both values from JSON and shows
 * the result as a 0-or-1 slider. Parse returns the same instance, so it can be chained after
 * construction.
 */
using System;
using UnityEngine;
using LitJson;
/// <summary>
/// Requirement.
/// </summary>
/// 
[System.Serializable]
public	class 	Requirement
{
    public	RequirementType				type;

    public	Requirement()
    {
        this.type = RequirementType.None;
    }
    public virtual	string	GetTitle()
    {
        return string.Empty;
    }
    public virtual 	void	SetSliderValues(UnityEngine.UI.Slider slider)
    {
    }
    public virtual	bool	PassedRequirement()
    {
        return false;
    }
    public virtual	Requirement	Parse(JsonData req)
    {
        return this;
    }
    public override string ToString ()
    {
        return string.Format ("[Requirement]");
    }
}

[System.Serializable]
public	class	BuildingRequirement:Requirement
{
    public	int			buildingId;
    public	int			level;

    public	BuildingRequirement()
    {
        type = RequirementType.Building;
    }
    public override	bool	PassedRequirement()
    {
        // A building the city does not have fails whatever level is required.
        if (City.Instance.BaseBuildings.ContainsKey (this.buildingId))
        {
            if (City.Instance.BaseBuildings [this.buildingId].Level >= this.level)
            {
                return	true;
            }
            return	false;
        }
        return	false;
    }
    public override	Requirement	Parse(JsonData req)
    {
        // A null entry falls back to 0. A level of 0 passes as long as the building exists and its
        // level is not negative.
        this.buildingId = (req["buildingId"] != null? (int)req["buildingId"]:0);
        this.level = (req["level"] != null? (int)req["level"]:0);
        return	this;
    }
    public override 	void	SetSliderValues(UnityEngine.UI.Slider slider)
    {
        slider.maxValue = 1;
        // Shows either 0/1 or 1/1, depending on whether the requirement is met right now.
        slider.value = (PassedRequirement()? 1:0);
    }
    public override	string	GetTitle()
    {
        return	LocalizationProvider.GetString (StringKey.REQUIREMENT_BUILDING_TITLE);
    }
    public override string ToString ()
    {
        // The name key is built by appending the id to the BUILDING_NAME_ key name; id 5 gives
        // "BUILDING_NAME_5".
        return string.Format (LocalizationProvider.GetString (StringKey.BUILDING_REQUIRED), LocalizationProvider.GetString(StringKey.BUILDING_NAME_.ToString() + buildingId), level);
    }
}
