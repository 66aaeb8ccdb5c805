/*
 * Forwards each animator state's short name hash to an IAnimatorStateInfo component on the
 * animator's object when the state starts and when it ends.
 */
using UnityEngine;

public class StateInfoSender: StateMachineBehaviour
{
    private IAnimatorStateInfo listener;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // The lookup repeats on each entry until a listener is found, and exits before that send
        // nothing.
        if (listener == null)
            listener = animator.GetComponent<IAnimatorStateInfo>();
        if (listener != null)
            listener.StartState(stateInfo.shortNameHash);
    }
    
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (listener != null)
            listener.EndState(stateInfo.shortNameHash);
    }
}
