/*
 * Follows the Android image-then-share flow, but the file has no extension and the share is a
 * native call into the app binary through the __Internal import.
 */
using UnityEngine;
using System.IO;
using System.Runtime.InteropServices;

public class ShareiOSController : IShareBehaviour
{
	[DllImport("__Internal")]
	private static extern void Share(string message, string path);

	public void ShareText (string text, string accountName)
	{
		string path = Path.Combine(Application.persistentDataPath, "ShareImage");

		if(!File.Exists(path))
		{
			Texture2D texture2d = Resources.Load<Texture2D>("ShareImage");

			if(texture2d != null)
			{
				var bytes = texture2d.EncodeToPNG();
				File.WriteAllBytes(path, bytes);
			}
		}

		Share(text, path);
	}
}
