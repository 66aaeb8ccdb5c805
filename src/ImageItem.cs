/*
 * A general tile button with a background sprite, a label, an optional cost object and class icon,
 * and a pressed look. The Init and InitAll overloads set the sprite from a resource path or a
 * Sprite, and the text from a string or an IUIUpdatable source. The updatable source is re-read
 * every FixedUpdate: an empty string hides the cost object and disables the button, and any other
 * string shows the cost object and enables the button. OnClick raises both click callbacks.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ImageItem : MonoBehaviour
{
	[SerializeField]
	private Image background;
    [SerializeField]
    private GameObject costGO;
    [SerializeField]
    private TextMeshProUGUI label;
    [SerializeField]
    private Button button;
    [SerializeField]
    private Image info;
    [SerializeField]
    private TextMeshProUGUI infoLabel;
    [SerializeField]
    private Sprite normalSprite;
    [SerializeField]
    private Sprite pressedSprite;
    [SerializeField]
    private Image petClassIcon;

    public bool Interactable
    {
        get
        {
            return button.interactable;
        }
        set
        {
            button.interactable = value;
        }
    }
    public Button Button
    {
        get
        {
            return button;
        }
    }
    public Image ImageBackground
    {
        get
        {
            return background;
        }
    }

    public string Text
    {
        get
        {
            return label.text;
        }
    }

	public void InitSprite(string imagePath)
    {
        // Loads the sprite by resource path, then uses the Sprite overload of InitAll with empty
        // text, which hides costGO.
        InitAll(Resources.Load<Sprite>(imagePath), string.Empty);
    }

    public void InitSprite(Sprite image)
    {
        InitAll(image, string.Empty);
    }
    
    public void InitLabel(string text)
    {
        // Uses the path overload of InitAll, so the button is also made interactable and the info
        // image hidden.
        InitAll(string.Empty, text, null);
        return;
    }

    /// <summary>
    /// Sets only the label and sprite; costGO and the button's interactable flag are left
    /// unchanged.
    /// </summary>
    public void Init(string image, string text)
	{
        label.text = text;
		background.overrideSprite = Resources.Load<Sprite>(image);
    }
    private IUIUpdatable updatableText;
    public void Init(string image, IUIUpdatable updatableText)
    {
        // Storing the source makes FixedUpdate keep refreshing the label from it.
        this.updatableText = updatableText;
        label.text = updatableText.GetUpdatableString();
        background.overrideSprite = Resources.Load<Sprite>(image);
        // Any text counts as a cost, so costGO is shown and the button enabled. An empty string
        // hides costGO and disables the button.
        var needCost = !string.IsNullOrEmpty(label.text);
        if (costGO != null)
            costGO.SetActive(needCost);
        Interactable = needCost;
    }

    public void InitAll(Sprite image, string text)
	{
		label.text = text;
        background.overrideSprite = image;
        
        // Non-empty text leaves costGO in whatever state it already had.
        if(string.IsNullOrEmpty(text) && costGO != null) 
        {
    	    costGO.SetActive(false);
        }
	}

    public void InitAll(string imagePath, string text, Sprite classIcon = null)
    {
        label.text = text;
        background.overrideSprite = Resources.Load<Sprite>(imagePath);
        Interactable = true;
        if (info != null)
        {
            info.gameObject.SetActive(false);
            infoLabel.text = Random.Range(1, 8).ToString();
        }
        if(string.IsNullOrEmpty(text) && costGO != null)
        {
            costGO.SetActive(false);
        }

        // A null class icon leaves the icon object as it was.
        if (classIcon != null)
        {
            petClassIcon.gameObject.SetActive(true);
            petClassIcon.overrideSprite = classIcon;
        }
    }

    public System.Action<ImageItem> Click;
    public System.Action Clicked;
    /// <summary>
    /// Clicked runs before Click, and either one may be unset.
    /// </summary>
    public void OnClick()
	{
        if (Clicked != null)
            Clicked();
		if(Click != null)
            Click(this);
	}

    public Color TextColor
    {
        set
        {
            label.color = value;
        }
    }

    public Color ImageColor
    {
        set
        {
            background.color = value;
        }
    }

    /// <summary>
    /// Changes only the look of the tile: the pressed sprite with a 1.1 scale, or the normal sprite
    /// at scale 1. The GameObject's active state is not touched.
    /// </summary>
    public void SetActive(bool state)
    {
        ImageBackground.sprite = state ? pressedSprite : normalSprite;
        background.gameObject.transform.localScale = state ? new Vector3(1.1f, 1.1f, 1.1f) : Vector3.one;
    }

    /// <summary>
    /// The label is rewritten every fixed step, but costGO and the button change only when the
    /// empty or non-empty state flips.
    /// </summary>
    private void FixedUpdate()
    {
        if(updatableText != null)
        {
            label.text = updatableText.GetUpdatableString();
            var needCost = !string.IsNullOrEmpty(label.text);
            if (needCost != Interactable)
            {
                if (costGO != null)
                    costGO.SetActive(needCost);
                Interactable = needCost;
            }
        }
    }
}
