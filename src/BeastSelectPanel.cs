/*
 * Shows one chapter's beasts as a grid on a reused panel. Init colours the background for the
 * chapter, builds a BeastItem for each beast in that chapter's settings entry, and gives each item
 * a state from the account's progress. It then orders the items by BeastNumber and scrolls to one
 * of them. Clicking an item opens PetDetailsPanel, and the closeAction given to Init is passed
 * along there or run by CustomClose.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class BeastSelectPanel : BasePanel
{
    [SerializeField]
    protected GridLayoutGroup gridLayout;

    [SerializeField]
    protected TMPro.TextMeshProUGUI title;

    [SerializeField]
    private TMPro.TextMeshProUGUI descriptionText;

    [SerializeField]
    private Image backgorund;

    [SerializeField]
    private Image backgorundGradient;

    [SerializeField]
    private Image backgorundCover;

    [SerializeField]
    protected ScrollRect scrollRect;

    [SerializeField]
    protected RectTransform contentPanel;

    List<BeastItem> items = new List<BeastItem>();

    int chapter;
    Action closeAction;

    /// <summary>
    /// Returns the item whose BeastNumber is 0, or null when no item has that number, such as
    /// before Init has run.
    /// </summary>
    public BeastItem FirstBeast
    {
        get
        {
            foreach(var b in items)
            {
                if (b.BeastNumber == 0)
                    return b;
            }
            return null;
        }
    }
    
    public void Init(int chapter, Action closeAction = null)
    {
        this.chapter = chapter;
        this.closeAction = closeAction;

        var beastsDict = SettingsProvider.Instance.Beasts[chapter];

        // The colour lists are indexed by chapter and may be shorter than the chapter count, so a
        // chapter past their end keeps the current colour.
        if (UISetingsHolder.Instance.backgroundColors.Count > chapter)
        {
            backgorund.color = UISetingsHolder.Instance.backgroundColors[chapter];
        }

        if (UISetingsHolder.Instance.backgroundGradientColors.Count > chapter)
        {
            backgorundGradient.color = UISetingsHolder.Instance.backgroundGradientColors[chapter];
        }
        else
        {
            // With no gradient colour for this chapter, the cover is hidden, but its sprite below
            // is still set.
            backgorundCover.gameObject.SetActive(false);
        }
        backgorundCover.overrideSprite = ResourcesManager.GetBeastChapterBackground(chapter);

        // The panel is reused: its last opening's items go, so this chapter's are built with the
        // account's progress now.
        foreach (var item in items)
            DestroyImmediate(item.gameObject);
        items.Clear();
        // Items are built only when the grid has no children left after the old ones are
        // destroyed.
        if(gridLayout.transform.childCount == 0)
        {
            foreach (var b in beastsDict)
            {
                var beastItemPref = ResourcesManager.GetUIPrefab("BeastItem");
                var beastItemObj = Instantiate(beastItemPref);

                beastItemObj.transform.SetParent(gridLayout.transform, false);
                var beastItem = beastItemObj.GetComponent<BeastItem>();
                beastItem.Click += BeastClick;

                var beastNumber = b.Key;

                // Each item's state comes from GetBeastItemState, which reads chapter, so chapter
                // must be assigned before this loop.
                beastItem.Init(chapter, beastNumber, GetBeastItemState(beastNumber));
                items.Add(beastItem);
            }
        }

        // Sorting by BeastNumber and moving each item to last sibling makes the on-screen grid
        // order match the list order.
        items.Sort((b1, b2) =>
        {
            if (b1.BeastNumber > b2.BeastNumber)
                return 1;
            if (b1.BeastNumber < b2.BeastNumber)
                return -1;
            return 0;
        });

        foreach(var b in items)
        {
            b.transform.SetAsLastSibling();
        }

        // Scans from the highest BeastNumber down and snaps to the first item found with no stars,
        // if there is one.
        for(int i = items.Count-1;i>=0;i--)
        {
            if(items[i].BeastStarAmount == 0)
            {
                SnapTo(items[i].transform as RectTransform);
                break;
            }
        }

        OnLocalizationUpdated();
    }

    public void SnapTo(RectTransform target)
    {
        // Forces a layout pass first so the positions read below include the grid's latest layout.
        Canvas.ForceUpdateCanvases();

        // Moves the content by the gap between its own position and the target's, both taken in
        // the scroll rect's local space.
        contentPanel.anchoredPosition =
                (Vector2)scrollRect.transform.InverseTransformPoint(contentPanel.position)
                - (Vector2)scrollRect.transform.InverseTransformPoint(target.position);
    }

    /// <summary>
    /// Example: with last chapter 2 and last beast 3 opened, beast 1 of chapter 2 is Passed, beast
    /// 3 is Unlocked and beast 5 is Locked. Every beast of chapter 1 is Passed, and every beast of
    /// chapter 3 is Locked.
    /// </summary>
    BeastItemState GetBeastItemState(int beastItemNumber)
    {
        var beastState = BeastItemState.Locked;

        if(chapter > Account.Instance.Info.lastChapterOpenned)
        {
            beastState = BeastItemState.Locked;
        }
        else if(chapter < Account.Instance.Info.lastChapterOpenned)
        {
            beastState = BeastItemState.Passed;
        }
        else
        {
            if (beastItemNumber > Account.Instance.Info.lastBeastOpenned)
            {
                beastState = BeastItemState.Locked;
            }
            else if (beastItemNumber < Account.Instance.Info.lastBeastOpenned)
            {
                beastState = BeastItemState.Passed;
            }
            else if (beastItemNumber == Account.Instance.Info.lastBeastOpenned)
            {
                beastState = BeastItemState.Unlocked;
            }
        }

        return beastState;
    }

    public void BeastClick(BeastItem beastItem)
    {
        var petDetailsPanel = ScreenController.Instance.Show<PetDetailsPanel>(true);
        petDetailsPanel.Init(beastItem.ChapterNumber, beastItem.BeastNumber, closeAction);
    }
    
    public void OnInfoButtonPressed()
    {
        ScreenController.Instance.Show<ChapterRewardPanel>(false).Init(chapter);
    }

    public override void OnLocalizationUpdated()
    {
        // The key is the prefix followed by the chapter number, so chapter 2 uses the name prefix
        // ending in 2.
        title.text = LocalizationProvider.GetString(StringKey.BEAST_CHAPTER_NAME_ + chapter.ToString());
        descriptionText.text = LocalizationProvider.GetString(StringKey.BEAST_CHAPTER_DESCRIPTION_ + chapter.ToString());
    }

    public void CustomClose(bool back)
    {
        // Going back closes only this panel and skips closeAction.
        if (back)
        {
            Close();
            return;
        }

        closeAction?.Invoke();
        CloseAll();
    }
}
