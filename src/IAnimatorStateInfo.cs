/// <summary>
/// Told by StateInfoSender when an animator state starts and ends.
/// </summary>
public interface IAnimatorStateInfo
{
	int currentAnimationHash { get; }

	int previousAnimationHash { get; }

	void StartState(int shortNameHash);

	void EndState(int shortNameHash);
}
