/*
 * Shares text with an image on Android: a bundled texture is written once to persistent storage as
 * a PNG, then its path and the text go to a Java share class.
 */
using UnityEngine;
using System.IO;

public class ShareAndroidController : IShareBehaviour
{
	private const string SHARE_ACTIVITY = "welrevan.nativeshare.MainActivity";

	public void ShareText (string text, string accountName)
	{
		string path = Path.Combine(Application.persistentDataPath, "ShareImage.png");

		if(!File.Exists(path))
		{
			Texture2D texture2d = Resources.Load<Texture2D>("ShareImage");

			if(texture2d != null)
			{
				byte[] bytes = texture2d.EncodeToPNG();
				File.WriteAllBytes(path, bytes);
			}
		}

		using (AndroidJavaObject share = new AndroidJavaObject (SHARE_ACTIVITY))
		{
			share.Call ("Share", text, path);
		}
	}
}
