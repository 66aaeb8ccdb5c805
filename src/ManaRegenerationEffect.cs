/// <summary>
/// Shows the player's mana regeneration as a localized label in the effect's color, followed by its
/// influence value.
/// </summary>
public class ManaRegenerationEffect : BaseBattleEffect
{
    protected override void ShowPlayerInfluanceText(BattleEffect effect)
    {
        parentPet.uiController.ShowMovable(LocalizationProvider.GetString(StringKey.MANA_REGENERATION), effect.TextColor);
        parentPet.uiController.ShowInfluance(effect, string.Empty);
    }
}
