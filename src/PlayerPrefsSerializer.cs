/*
 * Saves serializable objects to PlayerPrefs: Save writes the bytes from one shared BinaryFormatter
 * as a Base64 string under a key, and Load decodes that string with the same formatter and casts
 * the result to T.
 */
using UnityEngine;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System;

public class PlayerPrefsSerializer
{
	public static BinaryFormatter bf = new BinaryFormatter();
	public static void Save(string prefKey, object serializableObject)
	{
		MemoryStream ms = new System.IO.MemoryStream();
		bf.Serialize(ms, serializableObject);
		string prefValue = System.Convert.ToBase64String(ms.ToArray());
		PlayerPrefs.SetString(prefKey, prefValue);
	} 
	
	public static object Load<T>(string prefKey)
	{
		// A missing key returns default(T) without deserializing anything.
		if (!PlayerPrefs.HasKey (prefKey))
			return default(T);

		string objBase64 = PlayerPrefs.GetString(prefKey);
		System.IO.MemoryStream ms = new MemoryStream(System.Convert.FromBase64String(objBase64));
		var instance = (T)bf.Deserialize(ms);
		return instance;
	}
	
}
