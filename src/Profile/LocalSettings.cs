/*
 * Stores device preferences: display toggles, language (English by default), two sound levels
 * starting at 1, and a purchase count.
 */
namespace Profile
{
	public class LocalSettings
	{
		public LocalSettings ()
		{
	
		}

		public bool hud;				  
		public bool fps;
		public bool petButtons;
		public LocalizationProvider.LanguageKey language=LocalizationProvider.LanguageKey.EN;
		public float playSounds = 1.0f;
		public float playEnviromentSounds = 1.0f;
		public int purchaseNumber;
	}
}
