using System.Collections;
using UnityEngine;

/// <summary>
/// The blocking cover shown while the game waits for the server. It covers the screen at once;
/// its message appears after the given delay (0 shows it at once), so quick replies do not flash
/// it. One instance, made from its UI prefab on first use.
/// </summary>
public class InformPopup : MonoBehaviour
{
	[SerializeField]
	private TMPro.TextMeshProUGUI message;

	[SerializeField]
	private GameObject messageRoot;

	private static InformPopup instance;

	public static void ShowPopup(string text, float seconds)
	{
		if (instance == null)
		{
			instance = Instantiate(ResourcesManager.GetUIPrefab("InformPopup")).GetComponent<InformPopup>();
			if (ScreenController.Instance != null)
				instance.transform.SetParent(ScreenController.Instance.transform, false);
		}
		instance.gameObject.SetActive(true);
		instance.transform.SetAsLastSibling();
		instance.StopAllCoroutines();
		instance.message.text = text;
		instance.messageRoot.SetActive(seconds <= 0);
		if (seconds > 0)
			instance.StartCoroutine(instance.ShowMessage(seconds));
	}

	public static void ClosePopup()
	{
		if (instance != null)
			instance.gameObject.SetActive(false);
	}

	private IEnumerator ShowMessage(float seconds)
	{
		yield return new WaitForSeconds(seconds);
		messageRoot.SetActive(true);
	}
}
