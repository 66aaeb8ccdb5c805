/*
 * Lazy singleton that picks a platform share behaviour on first access, Android, iOS or a mail
 * link elsewhere, and hands it an invite text with the account name inserted.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

public class ShareController
{
    /// <summary>
    /// Static and assigned only inside the Instance getter, so it is set once Instance has been
    /// read.
    /// </summary>
    private static IShareBehaviour shareBehaviour;

    private static ShareController instance = null;
    public static ShareController Instance
    {
        get
        {
            if(instance == null)
            {
                instance = new ShareController();

				if (Application.platform == RuntimePlatform.Android)
					shareBehaviour = new ShareAndroidController();
				else if (Application.platform == RuntimePlatform.IPhonePlayer)
					shareBehaviour = new ShareiOSController();
				else
					shareBehaviour = new ShareStandaloneController();
            }

            return instance;
        }
    }

	public void Share(string accountName)
    {
		string message = string.Format("Join me and let's play ComPet together. Don't forget to enter my account details during registration: \n\n {0} \n\n Check more information about the game at the official website: \n gamesite.example", accountName);

        if(shareBehaviour != null)
		shareBehaviour.ShareText(message, accountName);
    }
}
