/*
 * Drives a pooled floating label with an optional icon. Reset parks it off-screen with full
 * opacity and a zero lifetime. InitText or InitAll fills it, stamps the start time and activates
 * it. Update then adds frame time to the lifetime, which other code can read along with Alpha,
 * Height and CachedTransform.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MovableText : MonoBehaviour {
    [SerializeField]
    private TextMeshProUGUI label;
    [SerializeField]
    private Image image;

    [SerializeField]
    private CanvasGroup canvasGroup;
    /// <summary>
    /// Zeroed by Reset. Nothing in this class reads it.
    /// </summary>
    public float Offset = 0;
    public DateTime _startTime;
    public float _lifetime;

    public Transform _tr;

    public float LifeTime {
        get { return _lifetime; }
    }

    public DateTime StartTime {
        get { return _startTime; }
    }

    public float Alpha {
        get { return canvasGroup.alpha; }
        set { canvasGroup.alpha = value; }
    }

    public float Height {
        get { return label.rectTransform.rect.height; }
    }

    public Transform CachedTransform {
        get { return _tr; }
    }

    /// <summary>
    /// Caches the transform so CachedTransform is valid once Awake has run, and hides the icon by
    /// default.
    /// </summary>
    void Awake () {
        _tr = transform;
        image.gameObject.SetActive(false);
    }

    public void Reset () {
        Offset = 0;
        _lifetime = 0;
        Alpha = 1;
        _tr.localScale = Vector3.one;
        // Moving it to -1000 on every axis takes the text out of view until its position is set
        // again.
        _tr.localPosition = new Vector3(-1000, -1000, -1000);
    }

    /// <summary>
    /// Text only: the icon from an earlier InitAll is hidden again.
    /// </summary>
    public void InitText (string text, Color color) {
        image.gameObject.SetActive(false);
        label.color = color;
        label.text = text;
        _startTime = TimeUtil.Now;
        gameObject.SetActive(true);
    }

    public void InitAll(Sprite image, string text, Color color)
    {
        this.image.gameObject.SetActive(true);
        this.image.overrideSprite = image;
        label.color = color;
        label.text = text;
        _startTime = TimeUtil.Now;
        gameObject.SetActive(true);
    }

    void Update ()
    {
        // Time.deltaTime follows Time.timeScale, so the lifetime slows or stops when the game is
        // slowed or paused. StartTime does not.
        _lifetime += Time.deltaTime;
    }
}
