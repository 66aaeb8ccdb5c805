/// <summary>
/// Holds tutorial progress and two unlock flags, both of which start true.
/// </summary>
public class ClientData
{
	public ClientData()
	{		
		RaidUnlocked = true;
		ArenaUnlocked = true;
	}

	public int TutorialState
	{
		get;
		set;
	}		

	public bool RaidUnlocked
	{
		get;
		set;
	}

	public bool ArenaUnlocked
	{
		get;
		set;
	}
}
