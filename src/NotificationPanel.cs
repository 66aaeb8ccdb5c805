/*
 * Popup that shows a chat message's sender and text and closes itself after delay seconds, with
 * camera movement allowed while it is open.
 */
using UnityEngine;
using UnityEngine.UI;


public class NotificationPanel: BasePanel {
    [SerializeField]
    TMPro.TextMeshProUGUI competName;
    [SerializeField]
    TMPro.TextMeshProUGUI message;

    Coroutine coroutine;

    BaseMessage baseMessage;

    [SerializeField]
    float delay = 5f;

    protected override void Awake() {
        base.Awake();

        _isPopup = true;
        _allowMoveCamera = true;
    }

    public void Init(BaseMessage baseMessage) {
        // An exact type check, so other message types and subclasses of ChatMessage are ignored.
        if (baseMessage.GetType() == typeof(ChatMessage)) {
            competName.text = baseMessage.senderName;
            message.text = baseMessage.GetMessage();

            // Stopping the old timer restarts the countdown, so each new message gets the full
            // delay.
            if (coroutine != null) {
                StopCoroutine(coroutine);
            }

            coroutine = StartCoroutine(HidePanel());
        }
    }

    System.Collections.IEnumerator HidePanel() {

        yield return new WaitForSeconds(delay);

        Close();
    }
}
