using LitJson;

/// <summary>
/// Request bodies and small replies go through LitJson, so what Encode writes JsonMapper reads back.
/// </summary>
public static class JsonParser
{
	public static string Encode(object data)
	{
		return JsonMapper.ToJson(data);
	}

	public static JsonData Decode(string json)
	{
		return JsonMapper.ToObject(json);
	}

	public static T Decode<T>(string json)
	{
		return JsonMapper.ToObject<T>(json);
	}
}
