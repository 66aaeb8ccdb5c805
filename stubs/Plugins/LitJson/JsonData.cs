// Stands in for LitJson's JsonData as the game shipped it: null for a missing key, List/Dictionary, casts between numbers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace LitJson
{
	public class JsonData : IEnumerable
	{
		// A scalar (string, int, long, double or bool), or one of the two collections; all unset while untyped.
		object value;
		List<JsonData> list;
		Dictionary<string, JsonData> dictionary;

		public JsonData() { }
		internal JsonData(object scalar) { value = scalar; }

		public IList<JsonData> List { get { return list; } }
		public IDictionary<string, JsonData> Dictionary { get { return dictionary; } }

		/// <summary>
		/// An untyped instance turns into an empty object and counts 0 here; LitJson throws until
		/// it has been made a list or object.
		/// </summary>
		public int Count
		{
			get
			{
				if (list != null)
					return list.Count;
				return AsObject.Count;
			}
		}

		Dictionary<string, JsonData> AsObject
		{
			get
			{
				if (dictionary == null && list == null && value == null)
					dictionary = new Dictionary<string, JsonData>();
				if (dictionary == null)
					throw new InvalidOperationException("Instance of JsonData is not a dictionary");
				return dictionary;
			}
		}

		List<JsonData> AsArray
		{
			get
			{
				if (dictionary == null && list == null && value == null)
					list = new List<JsonData>();
				if (list == null)
					throw new InvalidOperationException("Instance of JsonData is not a list");
				return list;
			}
		}

		public JsonData this[string key]
		{
			get
			{
				JsonData result;
				AsObject.TryGetValue(key, out result);
				return result;
			}
			set { AsObject[key] = value; }
		}

		/// <summary>
		/// Only a list takes a position here; LitJson also indexes an object's values in insertion
		/// order.
		/// </summary>
		public JsonData this[int index]
		{
			get { return AsArray[index]; }
		}

		// Arrays give their elements (JsonData), objects KeyValuePair<string, JsonData>, as LitJson does.
		public IEnumerator GetEnumerator()
		{
			if (list != null)
				return list.GetEnumerator();
			if (dictionary != null)
				return dictionary.GetEnumerator();
			throw new InvalidOperationException("Instance of JsonData is not a collection");
		}

		public string ToJson()
		{
			return JsonMapper.ToJson(this);
		}

		public override string ToString()
		{
			// A list or object gives its JSON text here, where LitJson's ToString gives only
			// "JsonData array" or "JsonData object".
			if (list != null || dictionary != null)
				return ToJson();
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		internal object Value { get { return value; } }

		internal static JsonData From(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.Null:
				return null;
			case JsonValueKind.Object:
				var o = new JsonData { dictionary = new Dictionary<string, JsonData>() };
				foreach (var p in e.EnumerateObject())
					o.dictionary[p.Name] = From(p.Value);
				return o;
			case JsonValueKind.Array:
				var a = new JsonData { list = new List<JsonData>() };
				foreach (var item in e.EnumerateArray())
					a.list.Add(From(item));
				return a;
			case JsonValueKind.String:
				return new JsonData(e.GetString());
			case JsonValueKind.True:
				return new JsonData(true);
			case JsonValueKind.False:
				return new JsonData(false);
			default:
				int i;
				long l;
				if (e.TryGetInt32(out i))
					return new JsonData(i);
				if (e.TryGetInt64(out l))
					return new JsonData(l);
				return new JsonData(e.GetDouble());
			}
		}

		static InvalidCastException NotA(string kind)
		{
			return new InvalidCastException("Instance of JsonData doesn't hold " + kind);
		}

		public static implicit operator JsonData(string data) { return new JsonData(data); }
		public static implicit operator JsonData(int data) { return new JsonData(data); }
		public static implicit operator JsonData(long data) { return new JsonData(data); }
		public static implicit operator JsonData(double data) { return new JsonData(data); }
		public static implicit operator JsonData(bool data) { return new JsonData(data); }

		public static explicit operator string(JsonData data)
		{
			if (data == null)
				return null;
			if (!(data.value is string))
				throw NotA("a string");
			return (string)data.value;
		}

		public static explicit operator bool(JsonData data)
		{
			if (!(data.value is bool))
				throw NotA("a boolean");
			return (bool)data.value;
		}

		// Integer casts take int and long (truncating a long, as LitJson does); a fraction throws.
		public static explicit operator int(JsonData data)
		{
			if (data.value is int)
				return (int)data.value;
			if (data.value is long)
				return unchecked((int)(long)data.value);
			throw NotA("an int");
		}

		public static explicit operator int?(JsonData data)
		{
			if (data == null)
				return null;
			return (int)data;
		}

		public static explicit operator long(JsonData data)
		{
			if (data.value is int || data.value is long)
				return Convert.ToInt64(data.value);
			throw NotA("a long");
		}

		public static explicit operator double(JsonData data)
		{
			if (data.value is int || data.value is long || data.value is double)
				return Convert.ToDouble(data.value);
			throw NotA("a double");
		}

		public static explicit operator float(JsonData data)
		{
			return (float)(double)data;
		}
	}
}
