using System;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Generic list popup. Callers fill the grids through delegates: initData receives Close so an item
/// can close the panel, and initFilter gets both grids.
/// </summary>
public class SelectionItemPanel : BasePanel
{
    public delegate void InitDataDelegate(GridLayoutGroup dataGrid, System.Action closeAction);
    public delegate void InitFilterDelegate(GridLayoutGroup filterGrid, GridLayoutGroup dataGrid);

    [SerializeField] public GridLayoutGroup gridLayout;
    [SerializeField] protected GridLayoutGroup filerLayout;
    [SerializeField] protected TextMeshProUGUI title;
    
    private string panelTitle;

    public void Init(string title, InitDataDelegate initData, InitFilterDelegate initFilter)
    {
        panelTitle = title;
        this.title.text = panelTitle;

        if (initData != null)
        {
            // The panel is reused: the items of its last opening go, with their handlers.
            foreach (Transform child in gridLayout.transform)
                Destroy(child.gameObject);
            initData(gridLayout, Close);
        }

        if (initFilter != null)
        {
            // Its last opening's filters go at once: PetSelectionPanel collects the grid's filters
            // right after.
            while (filerLayout.transform.childCount > 0)
                DestroyImmediate(filerLayout.transform.GetChild(0).gameObject);
            initFilter(filerLayout, gridLayout);
        }
    }

    /// <summary>
    /// panelTitle is ready text, not a key, so a language change rewrites the same string.
    /// </summary>
    public override void OnLocalizationUpdated()
    {
        if (title != null)
        {
            title.text = panelTitle;
        }        
    }
}
