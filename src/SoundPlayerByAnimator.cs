/*
 * Animator state behaviour that plays its clip through the shared sound provider on state entry,
 * unless the parent object's name starts with "W".
 */
using UnityEngine;

public class SoundPlayerByAnimator : StateMachineBehaviour
{
	public AudioClip clip;

	private bool walkableChecked = false;
	private bool walkable = true; // player will play animator exept cell

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (!walkableChecked)
		{
			// Read once and cached; the animator's object needs a parent transform.
			walkable = animator.gameObject.transform.parent.gameObject.name.StartsWith("W");
			walkableChecked = true;
		}

		if (clip != null && !walkable)
			EnviromentSoundProvider.Instance.PlaySound(clip);
	}
}
