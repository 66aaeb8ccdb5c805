/// <summary>
/// The quest panel's tab index is cast to this, so Avaible is 0 and InProgres is 1.
/// </summary>
public enum QuestState
{
	Avaible,
	InProgres,
	ReadyToCollect,
	Late
}
