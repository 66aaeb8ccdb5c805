/*
 * Each time the effect plays, animates the local scale from startScale to endScale along a curve
 * over time seconds. Every play restarts the tween, which can optionally loop.
 */
using System.Collections;
using UnityEngine;

public class ScaleTweenParticle : MonoBehaviour
{

    [SerializeField]
    private BaseBattleEffect effect;

    [SerializeField]
    private Vector3 startScale;

    [SerializeField]
    private Vector3 endScale;

    [SerializeField]
    private AnimationCurve curve;

    [SerializeField]
    private float time;

    [SerializeField]
    private bool isLoop;

    private float timer;

	void Awake ()
	{
        timer = 0;
	}

    void Start()
    {
        effect.effectWasPlayedEvent += EffectWasPlayedEvent;
        effect.effectWasStopedEvent += EffectWasStopedEvent;
    }

    void EffectWasPlayedEvent()
    {
        timer = 0;
        StopAllCoroutines();
        StartCoroutine("EUpdate");
    }

    void EffectWasStopedEvent()
    {
        
    }

    IEnumerator EUpdate()
    {
        while (timer < time)
        {
            timer += Time.deltaTime;

            // Looping wraps the timer below time, so the while condition stays true and the tween
            // repeats until stopped. For example, with time 1, a timer of 1.02 becomes 0.02.
            if(isLoop)
                timer %= time;

            // Vector3.Lerp clamps its factor, so curve values above 1 stop at endScale.
            transform.localScale = Vector3.Lerp(startScale, endScale, curve.Evaluate(timer/time));
            Debug.LogError(transform.localScale);
            yield return null;
        }

        // Reached only without looping. Sets the scale from the curve's value at 1.
        transform.localScale = Vector3.Lerp(startScale, endScale, curve.Evaluate(1));
    }

    void OnDestroy()
    {
        effect.effectWasPlayedEvent -= EffectWasPlayedEvent;
        effect.effectWasStopedEvent -= EffectWasStopedEvent;
        StopAllCoroutines();
    }
}
