/// <summary>
/// Placeholder for an empty spot: its single build button opens the building-selection panel for
/// this spot id, it plays the spot-open sound, and its empty SelfDestroy keeps it alive across
/// swaps.
/// </summary>
public class SpotBuilding : BaseBuilding
{
	public SpotBuilding()
	{
		Building = new Building(SpotId);
		BuildButtons = new System.Collections.Generic.List<ClickButton>();
		BuildButtons.Add(new ClickButton("Buttons/HUD_IconBuild", OpenMenu, true));
	}

	public override void OpenMenu()
	{
		base.OpenMenu();
		SelectBuildingPanel panel = ScreenController.Instance.Show<SelectBuildingPanel>(true);
		panel.Init(SpotId);
	}

	public override void PlaySound()
	{
		EnviromentSoundProvider.Instance.OnSpotOpened();
	}

	public override void SelfDestroy()
	{ }
}
