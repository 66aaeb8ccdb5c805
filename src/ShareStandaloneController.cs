/*
 * Shares by opening a mail link whose body is URL-escaped fixed text around the escaped account
 * name.
 */
using UnityEngine;
using System;

public class ShareStandaloneController : IShareBehaviour
{
	private const string SHARE_TEXT_BEGIN = "Join%20me%20and%20let%27s%20play%20ComPet%20together.%0A%0ADon%27t%20forget%20to%20enter%20my%20account%20details%20during%20registration%3A%0A%0A";
	private const string SHARE_TEXT_END = "%0A%0ACheck%20more%20information%20about%20the%20game%20at%20the%20official%20website%3A%0Agamesite.example%0A%0A";

	public void ShareText(string message, string accountName)
	{
		// The incoming message is replaced, not used, and a null account name becomes empty.
		message = SHARE_TEXT_BEGIN + Uri.EscapeDataString(accountName ?? string.Empty) + SHARE_TEXT_END;
		Application.OpenURL(string.Format("mailto:?body={0}&subject={1}", message, "Invite"));
	}
}
