/*
 * A debug panel whose public methods act as button handlers: resetting progress, firing repeated
 * account-preview requests, spawning looping sounds, moving the log text and switching language.
 * Awake stores the panel in a static field, so Instance returns the most recently awakened panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugPanel : BasePanel
{
	[SerializeField] private Text log;
	[SerializeField] private Text resetProgresButtonLabel;
	[SerializeField] private Text startTestsButtonLabel;
    public AudioClip[] sounds;
    private static DebugPanel _instance;
    public static DebugPanel Instance { get { return _instance; } }
    private int soundsAdded = 0;
    protected override void Awake()
    {
        base.Awake();
        _instance = this;
    }
    public void OnResetProgress()
    {
        // The pets manager is null-checked, but the screen, account and city singletons are used
        // directly.
        if (WalkingPetsManager.Instance != null)
        {
            WalkingPetsManager.Instance.DestroyAllpets();
        }
        ScreenController.Instance.CloseAll();
        Account.Instance.Logout();
        City.Instance.ResetProgress();
    }
    public void StartTests()
    {
        // Integer Random.Range excludes its upper bound, so about a third of the 10000 iterations
        // call AccountPreview.
        for (int i = 0; i < 10000;  i++)
        {
            switch (UnityEngine.Random.Range(0, 3))
            {
                case 0:
                    UserManagement.AccountPreview(() => { }, 
                    success => { log.text = "AccountPreview fail " + success + "\n" + log.text; });
                    break;
                case 1:
                    break;
                case 3:
                    break;
                case 4:
                    break;
                default:
                    break;
            }
        }
    }
    public void SoundStress()
    {
        for (int i = 0; i < 5; i++)
        {
            var go = new GameObject("sound test");
            var source = go.AddComponent<AudioSource>();
            source.loop = true;
            source.clip = sounds[Random.Range(0, sounds.Length)];
            source.Play();
            // The count carries across calls and the sources are never stopped here, so two calls
            // leave ten playing and the log shows "10".
            soundsAdded++;
        }
        log.text = soundsAdded.ToString();
    }
    public void ShowLog()
    {
        // Flipping pivot x between 0 and 1, with y kept at 1, swaps which top corner the text is
        // placed from.
        if (log.rectTransform.pivot.x > 0f)
            log.rectTransform.pivot = new Vector2(0f, 1f);
        else
            log.rectTransform.pivot = new Vector2(1f, 1f);
    }
	
	public void SetLangToEN()
	{
		LocalizationProvider.CurrentLanguage = LocalizationProvider.LanguageKey.EN;
	}
	
	public void SetLangToUA()
	{
		LocalizationProvider.CurrentLanguage = LocalizationProvider.LanguageKey.UA;
	}
	
	public override void OnLocalizationUpdated ()
	{
		resetProgresButtonLabel.text = LocalizationProvider.GetString (StringKey.DEBUG_RESET_PROGRES);
		startTestsButtonLabel.text = LocalizationProvider.GetString (StringKey.DEBUG_START_SOUND_TESTS);
	}
}
