/// <summary>
/// Panel with no members of its own, relying entirely on BasePanel behavior.
/// </summary>
public class VeterinarianPanel : BasePanel
{
    
}
