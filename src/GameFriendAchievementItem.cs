/*
 * Shows one friend achievement with its reward and claim state. Init stores the claim callback and
 * shows either the reward preview or the claim button. Claim hands this item to that callback, and
 * AchiveClaimed switches the item to its claimed look. AchievementId and Reward let the owner tell
 * which achievement was claimed and what it gave.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameFriendAchievementItem : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI nameText;
    [SerializeField]
    private TextMeshProUGUI descriptionText;
    [SerializeField]
    private TextMeshProUGUI claimButtonText;
    [SerializeField]
    private GameObject claimObj;
    [SerializeField]
    private GameObject rewardObj;
    [SerializeField]
    private Image achievementImage;
    [SerializeField]
    private GameObject moneyRewardObj;
    [SerializeField]
    private GameObject petRewardObj;
    [SerializeField]
    private TextMeshProUGUI moneyRewardText;
    [SerializeField]
    private Image petRewardImage;

    private Action<GameFriendAchievementItem> claimReward;

    public string AchievementId { get; set; }
    public string Reward { get; set; }

    public void Init(Achievement achievment, Action<GameFriendAchievementItem> claimReward, int index)
    {
        this.claimReward = claimReward;
        this.AchievementId = achievment.Id;
        // There are three states. Not completed and unclaimed shows the reward, completed and
        // unclaimed shows the claim button, and claimed shows neither.
        rewardObj.SetActive(!achievment.IsCompleted && !achievment.RewardClimed);
        claimObj.SetActive(achievment.IsCompleted && !achievment.RewardClimed);
        // The image stays grayscale until the reward is claimed.
        achievementImage.material = achievment.RewardClimed ? null : ResourcesManager.GetGrayscale();
        // The sprite is picked by the index passed in, not by the achievement id.
        achievementImage.overrideSprite = ResourcesManager.GetFriendAchievementSprite(index.ToString());

        this.nameText.text = LocalizationProvider.GetString(StringKey.ACHIEVEMENT_NAME_.ToString() + achievment.AchievementId);
        this.descriptionText.text = LocalizationProvider.GetString(StringKey.ACHIEVEMENT_DESCRIPTION_.ToString() + achievment.AchievementId);
        claimButtonText.text = LocalizationProvider.GetString(StringKey.FRIEND_ACHIEVEMENT_CLAIM_REWARD_BUTTON);

        // A money reward takes precedence over a pet. A PetIdReward of -1 means no pet.
        if (!achievment.MoneyReward.IsEmpty)
        {
            moneyRewardObj.SetActive(true);
            moneyRewardText.text = achievment.MoneyReward.ToString();
            Reward = moneyRewardText.text;
        }
        else if (achievment.PetIdReward != -1)
        {
            petRewardObj.SetActive(true);
            // An id missing from the pet settings still shows the pet object but leaves its image
            // and Reward unset.
            if(SettingsProvider.Instance.Pets.ContainsKey(achievment.PetIdReward))
            {
                petRewardImage.overrideSprite = SettingsProvider.Instance.Pets[achievment.PetIdReward].ImageSmall;
                Reward = SettingsProvider.Instance.Pets[achievment.PetIdReward].Name;
            }
        }
    }

    public void AchiveClaimed()
    {
        // Matches what Init produces when RewardClimed is true.
        achievementImage.material = null;
        rewardObj.SetActive(false);
        claimObj.SetActive(false);
    }

    public void Claim()
    {
        if (claimReward != null)
            claimReward(this);
    }
}
