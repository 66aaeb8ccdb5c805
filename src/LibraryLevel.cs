/*
 * Builds one library tier. It looks up the tier's ability meta ids in the settings and creates a
 * LibraryItem under the grid for each id that has level-1 ability data. It then relays item clicks
 * out through the SelectAbility action.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System;

public class LibraryLevel : MonoBehaviour
{
    [SerializeField]
    protected GridLayoutGroup grid;
    [SerializeField]
    protected Image background;
    [SerializeField]
    protected TextMeshProUGUI label;
    [SerializeField]
    protected Sprite notReaserchedYetSpriteBG;
    List<LibraryItem> items;
    /// <summary>
    /// Invoked with the clicked item. If it is null, clicks are dropped.
    /// </summary>
    public System.Action<LibraryItem> SelectAbility; 
    /// <summary>
    /// Returns the same list the level keeps, so changes the caller makes to it are seen here too.
    /// </summary>
    public List<LibraryItem> Init(int libraryLevelToInit)
    {
        Transform content = grid.transform;
        var list = SettingsProvider.Instance.LibraryLevels[libraryLevelToInit];
        // The tier number is appended straight after the localized caption, for example caption
        // plus 3.
        label.text = LocalizationProvider.GetString(StringKey.LIBRARY_TIER_CAPTION.ToString()) + libraryLevelToInit;
        // Only odd tiers switch to the alternate background. Even tiers keep whatever sprite the
        // Image already has.
        if (libraryLevelToInit % 2 == 1)
        {
            background.overrideSprite = notReaserchedYetSpriteBG;
        }
        items = new List<LibraryItem>();
        foreach (int item in list)
        {
            Dictionary<int, BattleAbility> meta = SettingsProvider.Instance.AbilitiesByMetaByLevel[item];
            // An ability with no level entries, or none for level 1, is logged as a settings error
            // and skipped. A null level-1 entry is skipped without a log.
            if (meta.Count == 0)
            {
                Logger.Log(LogMode.Error, LoggerLogType.Settings, "no settings for abilities");
                continue;
            }
            if (!meta.ContainsKey(1))
            {
                Logger.Log(LogMode.Error, LoggerLogType.Settings, "no abilities settings for level 1 for ability meta id = " + item);
                continue;
            }
            BattleAbility ability = meta[1];

            if (ability==null)
            {
                continue;
            }
            GameObject itemPrefab = ResourcesManager.GetUIPrefab("LibraryItem");
            GameObject itemObject = Instantiate(itemPrefab);
            // Passing false keeps the prefab's local layout values, so the GridLayoutGroup places
            // it correctly.
            itemObject.transform.SetParent(content, false);
            LibraryItem itemScript = itemObject.GetComponent<LibraryItem>();
            itemScript.Init(ability.MetaId);
            itemScript.Click += OnSelectAbility;
            items.Add(itemScript);
        }
        return items;
    }

    /// <summary>
    /// Virtual so a subclass can change how a click is forwarded.
    /// </summary>
    public virtual void OnSelectAbility(LibraryItem item)
    {
        if (SelectAbility != null)
        {
            SelectAbility(item);
        }
    }
}
