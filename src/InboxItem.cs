/*
 * Shows one inbox article's caption, short description and date text. More opens the full article
 * panel for the article stored by Setup.
 */
using TMPro;
using UnityEngine;

public class InboxItem : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI title;
    [SerializeField]
    private TextMeshProUGUI body;
    [SerializeField]
    private TextMeshProUGUI time;
    
    private string fullBody;
    private IInboxItem article;

    public enum InboxItemType
    {
        News,
        Purchase
    }

    public void Setup(IInboxItem article)
    {
        this.article = article;
        this.title.text = article.GetCaption();
        this.body.text = article.GetDescriptionShort();
        this.time.text = article.DateCreated;
    }

    /// <summary>
    /// Setup must run first, because More passes the stored article on unchanged.
    /// </summary>
    public void More()
    {
        ScreenController.Instance.Show<FullNewsPanel>(true).Init(article);
    }
}
