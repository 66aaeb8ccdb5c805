/*
 * Shows this object once the linked battle effect plays and hides it once the effect stops, each
 * after its own delay. Start subscribes to both effect events and hides the object at once, and
 * OnDestroy removes those subscriptions.
 */
using UnityEngine;

public class ObjectEffectActivator : MonoBehaviour
{
#pragma warning disable 649
    [SerializeField]
    private BaseBattleEffect effect;
    [SerializeField]
    private float startDelay;
    [SerializeField]
    private float stopDelay;
#pragma warning restore 649

    private void Start()
    {
        effect.effectWasStopedEvent += EffectWasStopedEvent;
        effect.effectWasPlayedEvent += EffectWasPlayedEvent;
        Deactive();
    }

    private void EffectWasPlayedEvent()
    {
        // Active is found by its name string, so renaming that method breaks the delayed show.
        Invoke("Active", startDelay);
    }

    private void Active()
    {
        gameObject.SetActive(true);
    }

    private void EffectWasStopedEvent()
    {
        Invoke("Deactive", stopDelay);
    }

    private void Deactive()
    {
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        effect.effectWasStopedEvent -= EffectWasStopedEvent;
        effect.effectWasPlayedEvent -= EffectWasPlayedEvent;
    }
}
