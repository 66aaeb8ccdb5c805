/*
 * Builds and queries synergy requirements for abilities, keyed by ability meta id and then by
 * group id. Parse turns a JSON "array" of typed entries into that nested map, and
 * SynergyActiveForAbilityMetaId reads the same shape from
 * SettingsProvider.Instance.SynergyRequirements against a battle panel. A synergy is active when
 * every requirement in at least one group is met.
 */
using System.Collections.Generic;
using LitJson;

public class SynergyFactory
{
    private SynergyFactory()
    {
    }

    /// <summary>
    /// Created on first read and the same object returned afterwards.
    /// </summary>
    public static SynergyFactory Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SynergyFactory();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Groups are alternatives and requirements within a group must all hold: group 1 [A true, B
    /// false] and group 2 [C true] gives true through group 2. An unknown meta id gives false,
    /// while an empty group leaves result true.
    /// </summary>
    public static bool SynergyActiveForAbilityMetaId(int metaId, BattlePanel battlepanel)
    {
        if (!SettingsProvider.Instance.SynergyRequirements.ContainsKey(metaId))
        {
            return false;
        }
        foreach (List<SympleSynergyRequirement> synergies in SettingsProvider.Instance.SynergyRequirements[metaId].Values)
        {
            bool result = true;
            foreach (SympleSynergyRequirement req in synergies)
            {
                // The &= does not short-circuit, so each requirement is still evaluated and logged
                // after a failure; IsSynergyActive runs a second time for the log.
                result &= req.IsSynergyActive(battlepanel);
                Logger.Log(LogMode.Normal, LoggerLogType.Synergy, new object[]
                {
                    req.MetaId,
                    " ",
                    req.GetType(),
                    " ",
                    req.IsSynergyActive(battlepanel),
                    req.GroupId
                });
            }
            // The first fully met group ends the search, so later groups go unchecked.
            if (result)
            {
                return result;
            }
        }
        return false;
    }

    public static Dictionary<int, Dictionary<int, List<SympleSynergyRequirement>>> Parse(JsonData jSynergies)
    {
        var result = new Dictionary<int, Dictionary<int, List<SympleSynergyRequirement>>>();
        // Without an "array" key the map comes back empty.
        if (jSynergies["array"] == null)
        {
            return result;
        }
        foreach (JsonData entry in (IEnumerable<JsonData>)jSynergies["array"].List)
        {
            if (entry["type"] == null)
            {
                Logger.Log(LogMode.Error, LoggerLogType.Settings, new object[]
                {
                    "no synergy type for " + entry
                });
            }
            else
            {
                SympleSynergyRequirement req = null;
                switch ((string)entry["type"])
                {
                    case "effects":
                        req = new EffectsSynergyRequirement().Parse(entry);
                        break;
                    case "stats":
                        req = new StatSynergyRequirement().Parse(entry);
                        break;
                    case "startRound":
                        req = new StartRoundSynergyRequirement().Parse(entry);
                        break;
                    case "effectType":
                        req = new EffectTypeSynergyRequirement().Parse(entry);
                        break;
                }
                // Type strings outside the four cases leave req null and the entry is skipped.
                if (req == null)
                {
                    Logger.Log(LogMode.Error, LoggerLogType.Settings, new object[]
                    {
                        "unknown synergy type for " + entry
                    });
                    continue;
                }
                // Buckets are made on demand, so requirements sharing meta and group ids collect
                // in JSON order.
                if (!result.ContainsKey(req.MetaId))
                {
                    result.Add(req.MetaId, new Dictionary<int, List<SympleSynergyRequirement>>());
                }
                if (!result[req.MetaId].ContainsKey(req.GroupId))
                {
                    result[req.MetaId].Add(req.GroupId, new List<SympleSynergyRequirement>());
                }
                result[req.MetaId][req.GroupId].Add(req);
            }
        }
        return result;
    }

    private static SynergyFactory _instance;
}
