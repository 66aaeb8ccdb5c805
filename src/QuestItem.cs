/*
 * Shows one quest card in the quest panel and handles opening, removing and completing it. Init
 * stores the quest id and the owning QuestPanel. Every read goes through the quest property, which
 * looks the id up in Account.Instance.AvaibleQuests each time. Refresh toggles the available,
 * in-progress and completed views from the quest state and fills the texts. FixedUpdate advances
 * the timer of an in-progress quest and, once the quest reports completion, switches it to
 * ReadyToCollect and tells the panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class QuestItem : MonoBehaviour {

    [SerializeField]
    private Image background;
    [SerializeField]
    private Image questImage;
    [SerializeField]
    private TextMeshProUGUI questName;
    [SerializeField]
    private TextMeshProUGUI questTime;
    [SerializeField]
    private TextMeshProUGUI questPrice;
    [SerializeField]
    private TextMeshProUGUI questReward;
    [SerializeField]
    private GridLayoutGroup questPetsTypeNeeded;

    [SerializeField]
    private Slider timeLeftSlider;
    [SerializeField]
    private TextMeshProUGUI timeLeftText;

    [SerializeField]
    private GameObject AvaibleState;
    [SerializeField]
    private GameObject CloseButton;
    [SerializeField]
    private GameObject InProgressState;
    [SerializeField]
    private GameObject Completed;

    [SerializeField]
    private Image backgroundEffectImage;
    [SerializeField]
    private TextMeshProUGUI completedText;
    [SerializeField]
    private TextMeshProUGUI petsAmountNeededText;

    [SerializeField]
    private GameObject petsAmountNeeded;

    private string questId;
    /// <summary>
    /// When the id is gone from the account, the card destroys its own GameObject, which Unity
    /// defers to the end of the frame. It then returns an empty Quest so callers' reads do not hit
    /// a missing key.
    /// </summary>
    public Quest quest
    {
        get
        {

            if (!Account.Instance.AvaibleQuests.ContainsKey(questId))
            {
                if (gameObject != null)
                    Destroy(gameObject);
                return new Quest();
            }
            return Account.Instance.AvaibleQuests[questId];
        }
    }

    /// <summary>
    /// One instance shared by all cards, created by the first Init.
    /// </summary>
    static ColorFromPetRarity colorFromPetRarity;

    private QuestPanel panel;
    public void Init(string questId, QuestPanel panel)
    {
        this.questId = questId;

        this.panel = panel;
        if (colorFromPetRarity == null)
            colorFromPetRarity = new ColorFromPetRarity();

        // The needed-pets count is written once here, not in Refresh.
        petsAmountNeededText.text = "x" + quest.petsAmountNeeded;
        Refresh();
    }

    public void Refresh()
    {
        AvaibleState.SetActive(quest.State == QuestState.Avaible);
        CloseButton.SetActive(quest.State == QuestState.Avaible);
        InProgressState.SetActive(quest.State == QuestState.InProgres);
        Completed.SetActive(quest.State == QuestState.ReadyToCollect);

        completedText.text = LocalizationProvider.GetString(StringKey.QUEST_COMPETED);

        backgroundEffectImage.color = colorFromPetRarity.GetColor(quest.rarity);

        questImage.overrideSprite = quest.Level;
        background.overrideSprite = quest.Background;

        questName.text = quest.Name;
        questTime.text = "<sprite=4>" + quest.TimeInString;
        questPrice.text = quest.price.ToStringReverse();
        questReward.text = quest.GerRewardLineWithoutScale(false);

        if (quest.State == QuestState.InProgres)
        {
            timeLeftSlider.maxValue = quest.duration;
            timeLeftSlider.value = quest.timeLeft;
            timeLeftText.text = quest.TimeLeftInString;
        }


        questPetsTypeNeeded.gameObject.SetActive(quest.State == QuestState.Avaible);
        petsAmountNeeded.SetActive(quest.State == QuestState.Avaible);

        // Class icons are built only while the grid has no children, so repeated Refresh calls add
        // no duplicates.
        if (questPetsTypeNeeded.transform.childCount == 0)
            foreach (var item in quest.petsClassesNeeded)
            {
                var prefab = ResourcesManager.GetUIPrefab("Image");
                var obj = Instantiate(prefab);
                obj.transform.SetParent(questPetsTypeNeeded.transform, false);
                var imageItem = obj.GetComponent<ImageItem>();
                // Turns off the button's visual transition so the icons do not react to pointer
                // states.
                imageItem.Button.transition = Selectable.Transition.None;
                imageItem.InitSprite(ResourcesManager.GetClassSprite(item));
            }
    }

    /// <summary>
    /// Moves the card to the end of its parent, so calling this on cards in the desired order lays
    /// them out in that order.
    /// </summary>
    public void Sort()
    {
        this.gameObject.transform.SetAsLastSibling();
    }

    public void OnClick()
    {
        ScreenController.Instance.Show<QuestDetailsPanel>(true).Init(questId);
    }

    /// <summary>
    /// Asks for confirmation, then removes the quest through QuestsManagement. Only on success is
    /// the card taken out of the panel and destroyed at once; errors go to MainController's error
    /// handler, and cancelling does nothing.
    /// </summary>
    public void OnRemove()
    {
        MainController.Instance.ShowConfirmPopup(LocalizationProvider.GetString(StringKey.QUESTS_REMOVE_FROM_LIST_TITLE), LocalizationProvider.GetString(StringKey.QUESTS_REMOVE_FROM_LIST_DESCRIPTION),
            () =>
            {
                QuestsManagement.RemoveQuest(questId, () =>
                {
                    panel.RemoveQuest(this);
                    DestroyImmediate(this.gameObject);
                }, MainController.Instance.RequestErrorHappened);
            },
            () =>
            {
            });
    }

    /// <summary>
    /// While the quest is in progress, the slider shows elapsed time: a duration of 600 and a
    /// timeLeft of 150 give 450. Quest is a class, so setting State changes the account's own
    /// entry; with State no longer InProgres, the completion step runs only once.
    /// </summary>
    void FixedUpdate()
    {
        if (quest.State == QuestState.InProgres)
        {
            timeLeftSlider.value = quest.duration - quest.timeLeft;
            timeLeftText.text = quest.TimeLeftInString;
            if (quest.Complited)
            {
                quest.State = QuestState.ReadyToCollect;
                Refresh();
                panel.StateChanged();
            }
        }
    }

}
