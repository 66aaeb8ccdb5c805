// Stand-in for UnityEngine.SocialPlatforms: the namespace only (imported, no member used).
namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
	}
}
