/*
 * Fills one chapter reward row with a sprite, a name and an amount text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChapterRewardItem : MonoBehaviour
{
    [SerializeField]
    private Image contentImage;
    [SerializeField]
    private TextMeshProUGUI contentName;
    [SerializeField]
    private TextMeshProUGUI contentAmount;

    public void Init(Sprite contentSprite, string contentName, string contentAmount, bool scale = false)
    {
        contentImage.overrideSprite = contentSprite;
        this.contentName.text = contentName;
        this.contentAmount.text = contentAmount;

        // The scale multiplies the current one, so each call with scale true grows the image
        // again: 1, then 1.5, then 2.25.
        if (scale)
        {
            RectTransform temp = contentImage.rectTransform;
            temp.localScale = temp.localScale * 1.5f;
        }
    }
}
