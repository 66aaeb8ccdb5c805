/// <summary>
/// Plays the stamina penalty sound before the inherited influence display, and labels the player's
/// influence text with a localized stamina penalty string.
/// </summary>
public class StaminaPenaltyEffect : BaseBattleEffect
{
    public override void ShowInfluance()
    {
        EnviromentSoundProvider.Instance.OnStaminaPenalty();
        base.ShowInfluance();
    }
    protected override void ShowPlayerInfluanceText(BattleEffect effect)
    {
        parentPet.uiController.ShowInfluance(effect, LocalizationProvider.GetString(StringKey.STAMINA_PENALTY));
    }
}
