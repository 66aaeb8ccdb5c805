/*
 * Holds one pet class's stat multipliers and starting mana, loaded from JSON through Parse, and
 * looks up the class's display name and icon from its id. Parse starts from a default instance
 * whose id is -1 and replaces it only when every field reads without an exception. A failed read
 * therefore still returns an object, and its -1 id sets it apart from a parsed class, whose id
 * falls back to 0.
 */
using UnityEngine;
using LitJson;
using Logger = TORTELIX.Utils.Logger;
using LoggerLogType = TORTELIX.Utils.LoggerLogType;
using LogMode = TORTELIX.Utils.LogMode;

[System.Serializable]
public class PetClassModifier  {
    
    public PetClassModifier(int id, float healthModifier, float mojoModifier, float enduranceModifier, float ferocityModifier, int mana)
    {
        this.id = id;
        this.healthModifier = healthModifier;
        this.mojoModifier = mojoModifier;
        this.enduranceModifier = enduranceModifier;
        this.ferocityModifier = ferocityModifier;
        this.mana = mana;
    }
    /// <summary>
    /// Used as the failure result of Parse: id -1 with every stat left at 0.
    /// </summary>
    public PetClassModifier()
    {
        id = -1;
    }
    public int id { get; internal set; }
    public float healthModifier { get; internal set; }
    public float mojoModifier { get; internal set; }
    public float enduranceModifier { get; internal set; }
    public float ferocityModifier { get; internal set; }
    public int mana { get; internal set; }



    public string ClassName
    {
        // The localization key is StringKey.PET_CLASS_ with the id's text appended, so each class
        // id needs its own string entry.
        get { return LocalizationProvider.GetString(StringKey.PET_CLASS_ + id.ToString()); }
    }

    public Sprite ClassIcon
    {
        get { return ResourcesManager.GetClassSprite(id); }
    }

    public static PetClassModifier Parse(JsonData classToParse)
    {
        PetClassModifier modifier = new PetClassModifier();
        try
        {
            // Each field falls back to 0 when its key yields null. An exception from any indexer
            // or cast is caught below and keeps the default instance.
            int id = classToParse["id"] != null ? (int)classToParse["id"] : 0;
            float baseHealth = classToParse["healthModifier"] != null ? (float)classToParse["healthModifier"] : 0;
            float baseMojo = classToParse["mojoModifier"] != null ? (float)classToParse["mojoModifier"] : 0;
            float baseEndurance = classToParse["enduranceModifier"] != null ? (float)classToParse["enduranceModifier"] : 0;
            float baseFerocity = classToParse["ferocityModifier"] != null ? (float)classToParse["ferocityModifier"] : 0;
            int startMana = classToParse["mana"] != null ? (int)classToParse["mana"] : 0;
            modifier = new PetClassModifier(id, baseHealth, baseMojo, baseEndurance, baseFerocity, startMana);
        }
        catch(System.Exception ex)
        {
            // Only the exception message is logged. The caller still gets the id -1 instance with
            // zero stats.
            Logger.Log(LogMode.Error, LoggerLogType.Parsing, "Failed to parse" + ex.Message);
        }
        return modifier;
    }
}          
