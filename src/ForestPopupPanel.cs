/*
 * Popup captioned Forest: OnQuests opens the quest panel over it, while OnBeasts closes it first
 * and opens chapter selection.
 */
using Logic;
using UnityEngine;
using UnityEngine.UI;

public class ForestPopupPanel : BasePanel
{
    [SerializeField]
    private Text caption;

	private void Start()
	{
		caption.text = "Forest";
	}

	public void OnQuests()
	{
		ScreenController.Instance.Show<QuestPanel>(true);
	}

    public void OnBeasts()
    {
        Close();
        ScreenController.Instance.Show<ChapterSelectPanel>(true);
    }
}
