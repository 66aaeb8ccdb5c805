/*
 * Shows a frame rate averaged over updateInterval seconds, with its visibility kept in
 * PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;

public class HUDFPS : MonoBehaviour
{
	public static HUDFPS Instance;

	private const string SHOW_HUD_FPS = "@SHOW_HUD_FPS";

	public const int SHOW_HUD_FPS_SHOW = 1;

	public const int SHOW_HUD_FPS_HIDE = 0;

	public Text debugText;

	public float updateInterval = 0.5f;

	private float accum = 0f;
	private int frames = 0;
	private float timeleft;

	void Start ()
	{
		Instance = this;

        // Hidden unless the stored flag equals 1; an inactive object also stops Update.
        this.gameObject.SetActive(PlayerPrefs.GetInt(SHOW_HUD_FPS, SHOW_HUD_FPS_HIDE) == SHOW_HUD_FPS_SHOW);

		timeleft = updateInterval;
	}

	public void SetActive ( bool active )
	{
		this.gameObject.SetActive(active);

		PlayerPrefs.SetInt ( SHOW_HUD_FPS, active ? SHOW_HUD_FPS_SHOW : SHOW_HUD_FPS_HIDE );
	}

	void Update ()
	{
		timeleft -= Time.deltaTime;

		// Each frame adds its instant rate, so timeScale 1 and deltaTime 0.02 add 50, and 25 such
		// frames average to 50.
		accum += Time.timeScale / Time.deltaTime;

		++frames;

		if (timeleft <= 0.0)
		{
			float fps = accum / frames;

			debugText.text = "FPS: "+fps.ToString ("0");

			timeleft = updateInterval;

			accum = 0f;
			frames = 0;

			return;
		}
	}
}
