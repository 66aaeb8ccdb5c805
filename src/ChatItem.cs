/*
 * Shows one chat message, plus the avatar for other people's messages. Each frame it copies the
 * message rect's height into the layout element's minimum height, so the layout reserves room for
 * the text.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChatItem : MonoBehaviour
{
    [SerializeField]
    private Text message;
    [SerializeField]
    private RectTransform messageRect;
    [SerializeField]
    private LayoutElement layoutElement;
    [SerializeField]
    private RawImage avatar;

    public float ElementHeight { get { return messageRect.sizeDelta.y; } }

    private void Update()
    {
        layoutElement.minHeight = ElementHeight;
    }

    public void SetMessage(string message, Texture2D avatar, bool isMe)
    {
        this.message.text = message;
        if (isMe == true)
        {
            // For your own messages the avatar's parent object is hidden, not just the avatar
            // image.
            this.avatar.transform.parent.gameObject.SetActive(false);
        }
        else
        {
            this.avatar.texture = avatar;
            this.avatar.gameObject.SetActive(true);
        }
    }
}
