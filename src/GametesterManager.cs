/*
 * Holds serialized settings for a remote test service, five flags recording which events were
 * sent, and JSON-shaped response structs, but Awake destroys its own GameObject as soon as it
 * loads.
 */
using UnityEngine;
using System;

public class GametesterManager : MonoBehaviour
{
	public static GametesterManager Instance;

	[SerializeField]
	private string testId = "YOUR_GAMETESTER_TEST_ID";

	[SerializeField]
	private string apiKey = "YOUR_GAMETESTER_API_KEY";

	[SerializeField]
	private string testUrl = "https://account.gametester.co/app/my-tests/";

	[SerializeField]
	private string apiUrl = "http://developer.gametester.co/devApi/upload";

	[SerializeField]
	private string validateUrl = "http://developer.gametester.co/devApi/checkPin";

	private int uniqueEventCount = 5;

	/// <summary>
	/// Same length as uniqueEventCount; eventCount counts the true entries, so three sent events
	/// give 3.
	/// </summary>
	private bool[] eventsSent = new bool[5]
		{
			false,
			false,
			false,
			false,
			false
		};
	private bool endSent = false;

	public Action OnTestOver;

	/// <summary>
	/// Response carries a user test link beside the header-and-body message that Error also holds.
	/// </summary>
	[Serializable]
	public struct Response
	{
		public ResponseData message;
		public string userTestUrl;
	}
		
	[Serializable]
	public struct Error
	{
		public ResponseData message;
	}

	[Serializable]
	public struct ResponseData
	{
		public string header;
		public string body;
	}

	void Awake()
	{
		Destroy(gameObject);
	}

	private int eventCount
	{
		get
		{
			int count = 0;
			System.Array.ForEach(eventsSent, (b)=>{count += b ? 1 : 0;});
			return count;
		}
	}
}
