/*
 * Turns LitJson raid data into plain records. RaidPlayer.Parse reads a candidate opponent with
 * their loot, raid cost and guard pet.
 */
using UnityEngine;
using LitJson;

public class AvailableForRaid
{
	public string accountId;
	public bool isAvaible;	
	
	public AvailableForRaid()
	{
	}
	
	public static AvailableForRaid Parse(JsonData data)
	{
		AvailableForRaid availableRaid = new AvailableForRaid();
		try 
		{
		} 
		catch (System.Exception e) 
		{
			Logger.Log(LogMode.Error, LoggerLogType.Parsing, e);
		}
		return availableRaid;
	}
}

public class RaidPlayer
{
    public string name;
    public string id;
    public int level;
    public int rating;
    public Cash avaibleResources;
    public Cash raidCost;

    public Pet guardPet;

    /// <summary>
    /// These defaults let a partly parsed player still be used: empty strings, zero level and
    /// rating, no guard pet, and null Cash fields until their keys are present.
    /// </summary>
    public RaidPlayer()
    {
        name = string.Empty;
        id = string.Empty;
        guardPet = null;
    }

    public RaidPlayer(string name, string id, Pet guardPet)
    {
        this.name = name;
        this.id = id;
        this.guardPet = guardPet;
    }

    public static RaidPlayer Parse(JsonData player)
    {
        RaidPlayer raid = new RaidPlayer();
        // Each field is set only when its value is non-null. A failing cast or lookup is logged,
        // and the player filled so far is returned.
        try
        {
            if (player["name"] != null)
            {
                raid.name = (string)player["name"];
            }

            if (player["id"] != null)
            {
                raid.id = (string)player["id"];
            }

            if (player["level"] != null)
            {
                raid.level = (int)player ["level"];
            }

            if (player["rating"] != null)
            {
                raid.rating = (int)player ["rating"];
            }

            if (player["maxLoot"] != null)
            {
                // maxLoot fills only the first Cash amount, and the other two are 0.
                raid.avaibleResources = new Cash((int)player["maxLoot"], 0, 0);
            }

            if (player["raidCost"] != null)
            {
                raid.raidCost = Cash.Parse(player["raidCost"]);
            }

            if (player["guard"] != null)
            {
                // A guard needs petId, level and name together, and Pet gets an empty string as
                // its first argument.
                int petId = (int)player["guard"]["petId"];
                int level = (int)player["guard"]["level"];
                string name = (string)player["guard"]["name"];
                raid.guardPet = new Pet(string.Empty, petId, name, level);
            }
        }
        catch (System.Exception e)
        {
            Logger.Log(LogMode.Error, LoggerLogType.Parsing, e);
        }
        return raid;
    }
}
