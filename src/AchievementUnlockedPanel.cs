/*
 * Fills a grid with one achievement entry per unlocked achievement and then shifts the grid
 * sideways once the frame has finished. InitView creates an "AchievementItem" prefab instance for
 * each achievement, parents it to the grid, initialises it and keeps it in unlockedItems. A
 * coroutine then repositions the grid. The caption is set from localization.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class AchievementUnlockedPanel : BasePanel
{
	[SerializeField]
	protected GridLayoutGroup	grid;
    [SerializeField]
    TextMeshProUGUI caption;
		
    [SerializeField]
    private GameObject custombackButton;

    public GameObject BackButton
    {
        get { return this.custombackButton; }
    }

    protected int currentIndex = 0;
	protected List<AchievementItem> unlockedItems = new List<AchievementItem>();
	
	public	void	InitView(List<AchievementComponent> unlocked)
	{
		// An empty list does nothing, and no coroutine is started.
		if (unlocked.Count > 0)
	    {
	        // Once items exist, later calls return early, so the panel keeps the first list it was
	        // given.
	        if (this.unlockedItems.Count > 0)
	        {
	            return;
	        }
	        for (int i = 0; i < unlocked.Count; i++)
	        {
	            AchievementComponent achievement = unlocked [i];

	            GameObject item = ResourcesManager.GetUIPrefab ("AchievementItem");
	            GameObject banner =GameObject.Instantiate (item) as GameObject;
	            banner.transform.SetParent (this.grid.transform, false);
	            AchievementItem it = banner.GetComponent<AchievementItem>();
	            it.Init (achievement);
				this.unlockedItems.Add (it);
	        }
			this.StartCoroutine (this.GridReposition (this.grid));
	    }
	}

    IEnumerator GridReposition(GridLayoutGroup grid)
    {
        // Waits until the end of the frame, so sizeDelta is read after this frame's updates.
        yield return new WaitForEndOfFrame ();

        // A grid 600 wide moves to local x = 300, and its y and z are reset to 0.
        grid.transform.localPosition = new Vector3 (grid.transform.GetComponent<RectTransform> ().sizeDelta.x / 2f, 0, 0);
    }

    public override void OnLocalizationUpdated()
    {
        this.caption.text = LocalizationProvider.GetString(StringKey.UNLOCKED_AFTER_BUILDING_UPDATE);
    }
}
