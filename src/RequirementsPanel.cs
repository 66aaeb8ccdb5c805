/*
 * Fills a scrollable grid with one item per requirement. A frame later it recentres the grid and
 * refreshes the scroll.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

public class RequirementsPanel : BasePanel
{
    [SerializeField]
    protected PowerScrollRect powerScroll;

    [SerializeField]
    protected GridLayoutGroup gridLayout;

    [SerializeField]
    protected TextMeshProUGUI title;

    public void Init(List<Requirement> requirements)
    {
        // Items are only added, so items from an earlier Init stay in the grid.
        foreach (var requirement in requirements)
        {
            var prefab = ResourcesManager.GetUIPrefab("RequirementItem");
            var obj = Instantiate(prefab);
            obj.transform.SetParent(gridLayout.transform, false);
            var petItem = obj.GetComponent<RequirementItem>();
            petItem.Init(requirement);
        }

        StartCoroutine(GridReposition(gridLayout));
    }

    public IEnumerator GridReposition(GridLayoutGroup petsGrid)
    {
        // Waiting for frame end lets the layout compute the grid size first.
        yield return new WaitForEndOfFrame();
        // Shifts the grid down by half its height, so a grid 400 units tall moves to y = -200.
        petsGrid.transform.localPosition = new Vector3(0, -((RectTransform)petsGrid.transform).sizeDelta.y / 2, 0);
        powerScroll.Refresh();
    }

    public override void OnLocalizationUpdated()
    {
        // The title is fixed text and does not change with the language.
        title.text = "List of tasks";
    }
}
