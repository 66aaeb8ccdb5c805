/*
 * Badge that shows a notification count. SetState(false) hides the badge and stops Amount from
 * showing it again; SetState(true) shows it and lifts the block.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// Notification handler.
/// </summary>
/// 
public class NotificationHandler:MonoBehaviour
{
    [SerializeField]
    GameObject notification;
    [SerializeField]
    TextMeshProUGUI notificationCount;

    bool isBlock = false;
    
    public	void	SetState(bool state)
    {
        this.notification.SetActive(state);
        // Blocked exactly when the state is off.
        this.isBlock = !state;
    }

    public string Amount
    {
        get
        {
            return this.notificationCount.text;
        }
        set
        {
            // When not blocked, the badge is visible only for non-empty text. The text is stored
            // even while blocked.
            if (!this.isBlock)
            {
                this.notification.SetActive (!string.IsNullOrEmpty (value));
            }
            this.notificationCount.text = value;
        }
    }
}
