/*
 * Shows a beast chapter card with its image, its localized name and either a short description or
 * a locked message. Locked cards get a grayscale image and a dimmed background and ignore presses;
 * unlocked cards raise Click with themselves.
 */
using UnityEngine;
using TMPro;
using System;
using UnityEngine.UI;

public class ChapterItem : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI label;
    [SerializeField]
    private TextMeshProUGUI description;
    [SerializeField]
    private Image image;
    [SerializeField]
    private Image lightBG;
    public Action<ChapterItem> Click;

    private int chapter;

    public bool IsLocked { get; private set; }

    public int Chapter
    {
        get
        {
            return chapter;
        }
    }

    public void Init(int chapter, bool isLocked)
    {
        IsLocked = isLocked;
        image.overrideSprite = ResourcesManager.GetBeastChapterImageSprite(chapter);
        if (isLocked)
        {
            image.material = ResourcesManager.GetGrayscale();
            // Dark gray at half alpha, with 40/255 in each color channel.
            lightBG.color = new Color(40.0f / 255.0f, 40.0f / 255.0f, 40.0f / 255.0f, 0.5f);
        }
        // The chapter must be stored before RefreshUI, which builds localization keys from it;
        // chapter 3 gives the key text BEAST_CHAPTER_NAME_3.
        this.chapter = chapter;
        RefreshUI();
    }

    private void RefreshUI()
    {
        label.text = string.Format(LocalizationProvider.GetString(StringKey.BEAST_CHAPTER_NAME_ + chapter.ToString()));
        if (!IsLocked)
        {
            description.text = LocalizationProvider.GetString(StringKey.BEAST_CHAPTER_SHORT_DESCRIPTION_ + chapter.ToString());
        }
        else
        {
            description.text = LocalizationProvider.GetString(StringKey.BEAST_CHAPTER_DESCRIPTION_LOCKED);
        }
    }

    /// <summary>
    /// Locked cards ignore presses even when a Click handler is set.
    /// </summary>
    public void OnClick()
    {
        if (IsLocked)
        {
            return;
        }
        if (Click != null)
        {
            Click(this);
        }
    }
}
