/*
 * After the sibling BaseBattleEffect plays, shows a localized floating text on the player's or the
 * enemy's battle UI. The played event looks up the text by key and schedules ShowText after delay.
 * The stop event does nothing.
 */
using UnityEngine;

/// <summary>
/// Предназначен для срабатывания как правило в индикаторах кастомезации. Срабатывает после того как отыграет основной эффект и выводит в качестве дополнительной инфы в UI.
/// </summary>
public class ShowInfoParticle : MonoBehaviour 
{
    public enum StayOn
    {
        Player,
        Enemy
    }

    private BaseBattleEffect effect;

    [SerializeField]
    private string key;

    [SerializeField]
    private float delay;

    [SerializeField]
    private Color color;

    [SerializeField]
    private float lifeTime = 1;

    [SerializeField]
    private StayOn stayOn;

    private string text;

    /// <summary>
    /// Write-only setter that lets other code choose the side before the text is shown.
    /// </summary>
    public StayOn StayOnPosition
    {
        set
        {
            stayOn = value;
        }
    }

    void Start()
    {
        effect = GetComponent<BaseBattleEffect>();

        effect.effectWasPlayedEvent += EffectWasPlayedEvent;
        effect.effectWasStopedEvent += EffectWasStopedEvent;
    }

    void EffectWasStopedEvent()
    {

    }

    void EffectWasPlayedEvent()
    {
        text = LocalizationProvider.GetString(key);

        // A missing translation falls back to the key itself.
        if (string.IsNullOrEmpty(text))
        {
            text = key;
        }

        // Each play schedules another call, so two plays within the delay show the text twice.
        Invoke("ShowText", delay);
    }

    void ShowText()
    {
        // Any value other than Player, including Enemy, uses the enemy panel.
        if (stayOn == StayOn.Player)
        {
            BattleController.Instance.panel.playerUIController.ShowMovable(text, lifeTime, color, string.Empty);
        }
        else
        {
            BattleController.Instance.panel.enemyUIController.ShowMovable(text, lifeTime, color, string.Empty);
        }
    }

    void OnDestroy()
    {
        effect.effectWasPlayedEvent -= EffectWasPlayedEvent;
        effect.effectWasStopedEvent -= EffectWasStopedEvent;
    }
}
