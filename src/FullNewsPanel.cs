/*
 * Fills a panel's title and body text from an inbox item's caption and description.
 */
using TMPro;
using UnityEngine;

public class FullNewsPanel : BasePanel
{
    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private TextMeshProUGUI body;

    public void Init(IInboxItem article)
    {
        title.text = article.GetCaption();
        body.text = article.GetDescription();
    }
}
