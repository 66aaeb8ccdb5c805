/// <summary>
/// Keys of the values that panels pass to each other through ScreenController.SetData/GetData.
/// </summary>
public enum DataType
{
	BattlePetID
}
