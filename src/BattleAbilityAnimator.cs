/*
 * Wraps the attached Animator to play show, hide and move-to-history transitions; every call logs
 * an error and returns when no animator was assigned.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class BattleAbilityAnimator : MonoBehaviour
{
    [SerializeField]
    private Animator animator;

    private void Awake()
    {
        if (null == this.animator)
        Logger.Log(LogMode.Error, LoggerLogType.Settings, "No animator found");
    }

    public void Show()
    {
        if (null == this.animator)
        {
            Logger.Log(LogMode.Error, LoggerLogType.Settings, "No animator found");
            return;
        }

        // Clearing the opposite trigger first keeps a queued hide from firing right after the
        // show.
        this.animator.ResetTrigger("StartHide");
        this.animator.SetTrigger("StartShow");
    }

    public void Hide()
    {
        if (null == this.animator)
        {
            Logger.Log(LogMode.Error, LoggerLogType.Settings, "No animator found");
            return;
        }

        // Same pairing as Show, so a pending show trigger cannot override this hide.
        this.animator.ResetTrigger("StartShow");
        this.animator.SetTrigger("StartHide");
    }

    public void MoveToHistory()
    {
        if (null == this.animator)
        {
            Logger.Log(LogMode.Error, LoggerLogType.Settings, "No animator found");
            return;
        }

        this.animator.SetTrigger("MoveToHistory");
    }
}
