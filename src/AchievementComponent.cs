/*
 * Holds one achievement entry for display: an icon given either directly or as a resource path, a
 * label, a level and a type, plus optional progress counts. Read-only properties turn these into
 * display values, with Level and Description formatting the level by type.
 */
using UnityEngine;

public class AchievementComponent
{
    private Sprite spite;
    private string spitePath;
    public int level;
    private string label;
    private AchievementType type;

    public AchievementComponent(Sprite spite, string label, int level, AchievementType type = AchievementType.Regular)
    {
        this.spite = spite;
        this.label = label;
        this.level = level;
        this.type = type;
    }

    public AchievementComponent(string spitePath, string label, int level, AchievementType type = AchievementType.Regular)
    {
        this.spitePath = spitePath;
        this.label = label;
        this.level = level;
        this.type = type;
    }

    /// <summary>
    /// Only this constructor sets current and expected; the other two leave both at 0.
    /// </summary>
    public AchievementComponent(string spitePath, string label, int level, int current, int expected, AchievementType type = AchievementType.Regular)
    {
        this.spitePath = spitePath;
        this.label = label;
        this.level = level;
        this.current = current;
        this.expected = expected;
        this.type = type;
    }

    /// <summary>
    /// Prefers the sprite passed in, otherwise looks it up by path through ResourcesManager on
    /// every read, and yields null when neither was given.
    /// </summary>
    public Sprite Image
    {
        get
        {
            if (spite != null)
                return spite;

            if (string.IsNullOrEmpty(spitePath) == false)
                return ResourcesManager.GetSprite(spitePath);

            return null;
        }
    }

    public string Label
    {
        get { return this.label; }
    }

    public string Level
    {
        get { 
            // A level of zero or below reads as "any" instead of a number.
            if(level <= 0)
                return "any";

            return level.ToString();
        }
    }

    public string Description
    {
        get 
        {
            switch(type)
            {
                case AchievementType.Building:
                    // Level 1 or lower reads as a new building, while level 3 gives the level
                    // label followed by "3"; Regular and any other type fall through to an empty
                    // string.
                    if(level > 1)
                        return LocalizationProvider.GetString(StringKey.PET_DETAILS_levelLabel) + " " + this.Level;
                    else 
                        return LocalizationProvider.GetString(StringKey.NEW_BUILDING);
                case AchievementType.Pet:
                    return LocalizationProvider.GetString(StringKey.PET_DETAILS_levelLabel) + " " + this.Level;
            }
            return string.Empty;
        }
    }

    public int current { get; internal set; }

    public int expected { get; internal set; }
}
