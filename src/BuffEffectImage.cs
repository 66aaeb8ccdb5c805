/*
 * Shows one delayed effect as an icon with a rounds-left counter. Init sets the sprite and counter
 * and gives the icon its own material, and Refresh updates the counter. Pointer down and up open
 * and close a detail popup. SelfDestroy closes the popup, then burns the icon away through the
 * material's _ClipIntens before destroying it.
 */
using TMPro;
using UnityEngine;
using System.Collections;

public class BuffEffectImage : MonoBehaviour 
{
    [SerializeField]
    CustomImage image;
    [SerializeField]
    TextMeshProUGUI stepsLeft;

    public int AbilityId { get { return effect.abilityId; } }

    BattleEffect effect;

    DelayedEffectPopup popup;

    Material currentMaterial;

    float burnSpeed = 0.3f;
    public void Init(BattleEffect effect)
    {
        this.effect = effect;
        image.overrideSprite = effect.DelayedImage;
        stepsLeft.text = effect.roundsLeft > 0 ? effect.roundsLeft.ToString() : string.Empty;
        Refresh(effect.roundsLeft);
        // Copied once and reused on later Init calls, so setting _ClipIntens changes only this
        // icon.
        if(currentMaterial == null)
        {
            currentMaterial = new Material(image.material);
        }
        currentMaterial.SetFloat("_ClipIntens", 0);
        image.material = currentMaterial;
    }

    public void Refresh(int stepsLeft)
    {
        // A zero count never replaces a positive one. With roundsLeft 3, Refresh(0) changes
        // nothing, while Refresh(2) shows 2 and stores it.
        if (effect.roundsLeft >0 && stepsLeft == 0)
        {
            return;
        }

        this.stepsLeft.text = stepsLeft > 0 ? stepsLeft.ToString() : string.Empty;
        effect.roundsLeft = stepsLeft;
    }

    public void SelfDestroy()
    {
        OnPointerUp();
        PlayDestroyAnimation();
    }

    void PlayDestroyAnimation()
    {        
        if(this == null || gameObject == null)
        {
            return;
        }

        // Coroutines can only start on an active GameObject.
        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }

        StartCoroutine("EDestroyAnimation");
    }

    IEnumerator EDestroyAnimation()
    {
        stepsLeft.text = string.Empty;
        float timer = 0;
        float timeToHide = Random.Range(0.5f, 1.5f);
        while(timer < timeToHide)
        {
            // Progress grows by deltaTime × 0.3 each frame, so a timeToHide of 1.5 takes about 5
            // seconds.
            timer += Time.deltaTime * burnSpeed;
            currentMaterial.SetFloat("_ClipIntens", timer / timeToHide);
            yield return null;
        }
        if (this != null && gameObject != null)
        {
            Destroy(gameObject);
        }
    }

    public void OnPointerDown()
    {
        popup = BattleController.Instance.panel.ShowDelayedPopupCard(effect);
    }

    public void OnPointerUp()
    {
        if(popup != null)
        {
            popup.SelfDestroy();
            popup = null;
        }
    }
}
