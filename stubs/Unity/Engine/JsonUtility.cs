// Stands in for UnityEngine.JsonUtility.ToJson: the fields Unity serializes (public or [SerializeField]), written as Unity writes them.
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using StandIn;

namespace UnityEngine
{
	public static class JsonUtility
	{
		/// <summary>
		/// Only ToJson(object) exists; Unity also offers a pretty-print overload, FromJson and
		/// FromJsonOverwrite.
		/// </summary>
		public static string ToJson(object obj)
		{
			if (obj == null || obj is string || obj.GetType().IsPrimitive || obj.GetType().IsEnum) return "{}";
			using (MemoryStream ms = new MemoryStream())
			{
				using (Utf8JsonWriter w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
					WriteObject(w, obj, obj.GetType(), 0);
				return Encoding.UTF8.GetString(ms.ToArray());
			}
		}

		static void WriteObject(Utf8JsonWriter w, object obj, Type type, int depth)
		{
			w.WriteStartObject();
			foreach (FieldInfo f in Host.SerializedFields(type))
			{
				if (!Writable(f.FieldType) || depth > 7) continue;
				w.WritePropertyName(f.Name);
				WriteValue(w, obj != null ? f.GetValue(obj) : null, f.FieldType, depth);
			}
			w.WriteEndObject();
		}

		static bool Writable(Type t)
		{
			if (t.IsArray) return Writable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) return Writable(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t) && !typeof(IDictionary).IsAssignableFrom(t) || t.Assembly == typeof(Object).Assembly;
		}

		static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
		{
			if (t == typeof(string)) w.WriteStringValue((string)v ?? "");
			else if (t == typeof(bool)) w.WriteBooleanValue((bool)v);
			else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(v));
			else if (t == typeof(float)) w.WriteNumberValue((float)v);
			else if (t == typeof(double)) w.WriteNumberValue((double)v);
			else if (t == typeof(char)) w.WriteNumberValue((char)v);
			else if (t.IsPrimitive) w.WriteNumberValue(Convert.ToDecimal(v));
			else if (typeof(Object).IsAssignableFrom(t))
			{
				w.WriteStartObject();
				w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0);
				w.WriteEndObject();
			}
			else if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>))
			{
				Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				w.WriteStartArray();
				if (v != null) foreach (object e in (IEnumerable)v) WriteValue(w, e, et, depth + 1);
				w.WriteEndArray();
			}
			else WriteObject(w, v, t, depth + 1);
		}
	}
}
