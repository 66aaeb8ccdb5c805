/*
 * Stores quest tuning read from JSON: a distribution period, a quest count per level and a table
 * of named success coefficients. Parse fills two private dictionaries. Each public coefficient
 * property looks up its key through GetValue on every access, so a missing key reads as 0 instead
 * of throwing. An instance created directly has empty tables, so every coefficient and per-level
 * count reads 0 until Parse fills them.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

[System.Serializable]
public class QuestSettings
{
    /// <summary>
    /// This default is kept when the JSON omits the period or gives null for it.
    /// </summary>
    public int questDistributionPeriod = 7200;

    private Dictionary<int, int> questsPerLevel = new Dictionary<int, int>();
    private Dictionary<string, float> successSettings = new Dictionary<string, float>();

    public float min { get { return GetValue("min"); } }
    public float max { get { return GetValue("max"); } }
    public float baseValue { get { return GetValue("base"); } }

    /// <summary>
    /// The K-named properties read keys whose names differ from the property names, for example K2
    /// reads levelMax. These getters are the only link between the two names.
    /// </summary>
    public float K1 { get { return GetValue("levelBase"); } }
    public float K2 { get { return GetValue("levelMax"); } }
    public float K3 { get { return GetValue("levelStep"); } }
    public float K4 { get { return GetValue("levelMin"); } }

    public float health_K5 { get { return GetValue("healthMax"); } }
    public float health_K6 { get { return GetValue("healthStep"); } }
    public float health_K7 { get { return GetValue("healthMin"); } }
    public float health_K8 { get { return GetValue("healthBase"); } }

    public float mana_K5 { get { return GetValue("mojoMax"); } }
    public float mana_K6 { get { return GetValue("mojoStep"); } }
    public float mana_K7 { get { return GetValue("mojoMin"); } }
    public float mana_K8 { get { return GetValue("mojoBase"); } }

    public float initiative_K5 { get { return GetValue("ferocityMax"); } }
    public float initiative_K6 { get { return GetValue("ferocityStep"); } }
    public float initiative_K7 { get { return GetValue("ferocityMin"); } }
    public float initiative_K8 { get { return GetValue("ferocityBase"); } }

    public float stamina_K5 { get { return GetValue("enduranceMax"); } }
    public float stamina_K6 { get { return GetValue("enduranceStep"); } }
    public float stamina_K7 { get { return GetValue("enduranceMin"); } }
    public float stamina_K8 { get { return GetValue("enduranceBase"); } }

    public float K8 { get { return GetValue("classMax"); } }

    /// <summary>
    /// A level with no entry gets 0 quests instead of an error.
    /// </summary>
    public int GetQuestPerLevel(int level)
    {
        if (questsPerLevel.ContainsKey(level))
        {
            return questsPerLevel[level];
        }
        return 0;
    }

    private float GetValue(string key)
    {
        if (successSettings.ContainsKey(key))
        {
            return successSettings[key];
        }
        return 0;
    }

    public static QuestSettings Parse(JsonData jSettings)
    {
        QuestSettings settings = new QuestSettings();

        // The JSON value is used only when the key is present and its nullable int cast is not
        // null. Otherwise the 7200 default stays.
        settings.questDistributionPeriod = jSettings["questDistributionPeriod"] != null ? (int?)jSettings["questDistributionPeriod"] != null ? (int)jSettings["questDistributionPeriod"] : settings.questDistributionPeriod : settings.questDistributionPeriod;
        if (jSettings["questsPerLevel"] != null)
        {
            foreach (var v in jSettings["questsPerLevel"].Dictionary)
            {
                // JSON object keys are strings, so each one is parsed as an int. A non-numeric key
                // throws, and so do two keys that parse to the same level, such as 1 and 01,
                // because Add rejects the duplicate. Nothing here catches, so the exception leaves
                // Parse.
                settings.questsPerLevel.Add(int.Parse(v.Key), (int)v.Value);
            }
        }
        if (jSettings["successSettings"] != null)
        {
            foreach (var v in jSettings["successSettings"].Dictionary)
            {
                // Stored under the raw JSON key, which must match the strings the properties above
                // pass to GetValue.
                settings.successSettings.Add(v.Key, (float)v.Value);
            }
        }

        return settings;
    }
}
