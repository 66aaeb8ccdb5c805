/*
 * Shows a battle effect's remaining duration, description and name, skipping any text field that
 * is not assigned, and can destroy its own object at once.
 */
using Effects;
using UnityEngine;

public class DelayedEffectPopup : MonoBehaviour
{
    [SerializeField]
    private TMPro.TextMeshProUGUI coolDown;
    [SerializeField]
    private TMPro.TextMeshProUGUI description;
    [SerializeField]
    private TMPro.TextMeshProUGUI caption;
    
    public void Init(BattleEffect effect)
    {
        if (coolDown != null)
            coolDown.text = effect.roundsLeft > 0 ? "Duration : " + effect.roundsLeft + " turns" : "Infinite";

        if(description != null)
            description.text = effect.DelayedDescription;

        if(caption != null)
            caption.text = effect.DelayedName;
    }

    public void SelfDestroy()
    {
        if (gameObject)
            DestroyImmediate(gameObject);
    }
}
