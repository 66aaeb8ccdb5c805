/*
 * Tints every material of the parent pet's skinned mesh while a battle effect plays. Start finds
 * the effect, stores each material's starting color, and subscribes to play and, optionally, to
 * stop. Play sets the new color at once or starts a coroutine that blends it over time. Stop
 * restores each material's stored color. The coroutine uses only the first material's stored color
 * as its base.
 */
using UnityEngine;
using System.Collections;

namespace Core.Graphics.ParticleSystems
{
    public class ChangePetColorWithEffect : MonoBehaviour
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

        Color[] baseColor;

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

            SkinnedMeshRenderer renderer = effect.parentPet.petAnimatorController.skinnedMeshRenderer;
            // Base colors are kept per material index, so EffectStopPlay can return each material
            // to its own color rather than one shared value.
            baseColor = new Color[renderer.materials.Length];

            for (int i = 0; i < baseColor.Length; i++)
            {
                baseColor[i] = effect.parentPet.petAnimatorController.skinnedMeshRenderer.materials[i].color;
            }

            effect.effectWasPlayedEvent += EffectStartPlay;

            if (resetColorImmediately)
            {
                effect.effectWasStopedEvent += EffectStopPlay;
            }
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
            // The gradient's last key becomes the first material's base color, so a gradient blend
            // ends on that color for all materials.
            colorKeys[colorKeys.Length - 1].color = baseColor[0];
            gradient.colorKeys = colorKeys;

            var timer = 0f;

            while (timer < lengthTime)
            {
                timer += Time.deltaTime;
                timer = Mathf.Min(timer, lengthTime);

                if (useGradient)
                {
                    SetColor(gradient.Evaluate(timer / lengthTime));
                }
                else
                {
                    // The curve value is the blend weight: 0 gives the first material's base color
                    // and 1 gives newColor. The result goes to every material.
                    SetColor(Color.Lerp(baseColor[0], newColor, newColorToOriginCurve.Evaluate(timer / lengthTime)));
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
            SkinnedMeshRenderer renderer = effect.parentPet.petAnimatorController.skinnedMeshRenderer;

            foreach (var material in renderer.materials)
            {
                material.color = color;
            }
        }

        void SetColor(Color color, int index)
        {
            effect.parentPet.petAnimatorController.skinnedMeshRenderer.materials[index].color = color;
        }

        void SetColor(Color[] colors)
        {
            SkinnedMeshRenderer renderer = effect.parentPet.petAnimatorController.skinnedMeshRenderer;

            // The loop runs over the renderer's current materials, so colors needs at least that
            // many entries, as the array from Start has while the material count is unchanged.
            for (int i = 0; i < renderer.materials.Length; i++)
            {
                renderer.materials[i].color = colors[i];
            }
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
