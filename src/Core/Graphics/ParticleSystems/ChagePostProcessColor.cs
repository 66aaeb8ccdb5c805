/*
 * Tints the battle camera's post-process color while a battle effect plays. Start finds the
 * effect, looking in parents if none is set, and records the current color as the base. It then
 * subscribes to play and, optionally, to stop, and sets white. On play the new color is applied at
 * once or blended by a coroutine. On stop, if subscribed, the base color comes back.
 */
using UnityEngine;
using System.Collections;

namespace Core.Graphics.ParticleSystems
{
    public class ChagePostProcessColor : MonoBehaviour
    {
        [SerializeField]
        private BaseBattleEffect effect;

        [SerializeField]
        private float delay;

        [SerializeField]
        private bool resetColorImmediately;

        [SerializeField]
        private float lengthTime;

        [SerializeField]
        private Color newColor;

        [SerializeField]
        private bool setColorImmediately;

        [SerializeField]
        private AnimationCurve newColorToOriginCurve;

        [SerializeField]
        private bool useGradient;

        [SerializeField]
        private Gradient gradient;

        Color baseColor;
        PostProcess postProcess;

        void Start()
        {
            if (effect == null)
            {
                effect = GetComponentInParent<BaseBattleEffect>();
            }

            if (effect == null)
            {
                Debug.LogWarning("Can't find BaseBattleEffect component in " + gameObject.name);
                enabled = false;
                return;
            }

            postProcess = BattleCameraController.Instance.GetComponent<PostProcess>();

            baseColor = postProcess.GetColor();

            effect.effectWasPlayedEvent += EffectStartPlay;

            if (resetColorImmediately)
            {
                effect.effectWasStopedEvent += EffectStopPlay;
            }

            // White is set only after baseColor is read, so the recorded base is the color from
            // before this component ran.
            SetColor(Color.white);
        }

        void EffectStartPlay()
        {
            if (setColorImmediately)
            {
                SetColor(newColor);
            }
            else
            {
                StartCoroutine("SetColorInTime");
            }
        }

        IEnumerator SetColorInTime()
        {
            yield return new WaitForSeconds(delay);

            var colorKeys = gradient.colorKeys;
            // Overwriting the gradient's last key with the base color makes a gradient blend end
            // on the color captured in Start; the change is stored back into this component's
            // gradient.
            colorKeys[colorKeys.Length - 1].color = baseColor;
            gradient.colorKeys = colorKeys;

            var timer = 0f;

            while (timer < lengthTime)
            {
                timer += Time.deltaTime;
                // Clamping makes the last frame evaluate at exactly 1. A lengthTime of zero or
                // less skips the loop and leaves the color unchanged.
                timer = Mathf.Min(timer, lengthTime);

                if (useGradient)
                {
                    SetColor(gradient.Evaluate(timer / lengthTime));
                }
                else
                {
                    SetColor(Color.Lerp(baseColor, newColor, newColorToOriginCurve.Evaluate(timer / lengthTime)));
                }

                yield return null;
            }
        }

        void EffectStopPlay()
        {
            SetColor(baseColor);
        }

        void SetColor(Color color)
        {
            postProcess.SetColor(color);
        }

        void OnDestroy()
        {
            if (effect == null)
                return;

            effect.effectWasPlayedEvent -= EffectStartPlay;

            if (resetColorImmediately)
            {
                effect.effectWasStopedEvent -= EffectStopPlay;
            }

            StopAllCoroutines();
        }
    }
}
