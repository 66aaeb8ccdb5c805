// Stands in for LitJson's JsonMapper and JsonIgnore as the game shipped them; System.Text.Json reads and writes the text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace LitJson
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class JsonIgnore : Attribute { }

	public class JsonMapper
	{
		static readonly JsonDocumentOptions readOptions = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
		static readonly JsonWriterOptions writeOptions = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public static JsonData ToObject(string json)
		{
			// Malformed text throws System.Text.Json's JsonException here, where LitJson throws
			// its own LitJson.JsonException.
			using (var doc = JsonDocument.Parse(json, readOptions))
				return JsonData.From(doc.RootElement);
		}

		public static T ToObject<T>(string json)
		{
			return (T)Read(ToObject(json), typeof(T));
		}

		public static string ToJson(object obj)
		{
			var stream = new MemoryStream();
			using (var writer = new Utf8JsonWriter(stream, writeOptions))
				Write(writer, obj);
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		// Maps as LitJson does: public fields and writable properties by name, unknown names skipped, enums as numbers.
		static object Read(JsonData data, Type type)
		{
			if (type == typeof(JsonData))
				return data;
			if (data == null)
				return type.IsValueType ? Activator.CreateInstance(type) : null;
			var underlying = Nullable.GetUnderlyingType(type);
			if (underlying != null)
				type = underlying;
			if (data.List != null)
			{
				if (type.IsArray)
				{
					var array = System.Array.CreateInstance(type.GetElementType(), data.Count);
					for (int i = 0; i < data.Count; i++)
						array.SetValue(Read(data[i], type.GetElementType()), i);
					return array;
				}
				var list = (IList)Activator.CreateInstance(type);
				var elementType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
				foreach (JsonData item in data.List)
					list.Add(Read(item, elementType));
				return list;
			}
			if (data.Dictionary != null)
			{
				var result = Activator.CreateInstance(type);
				if (result is IDictionary)
				{
					var valueType = type.IsGenericType ? type.GetGenericArguments()[1] : typeof(object);
					foreach (var pair in data.Dictionary)
						((IDictionary)result)[pair.Key] = Read(pair.Value, valueType);
					return result;
				}
				foreach (var pair in data.Dictionary)
				{
					var property = type.GetProperty(pair.Key, BindingFlags.Public | BindingFlags.Instance);
					if (property != null && property.CanWrite && property.GetIndexParameters().Length == 0)
					{
						property.SetValue(result, Read(pair.Value, property.PropertyType));
						continue;
					}
					var field = type.GetField(pair.Key, BindingFlags.Public | BindingFlags.Instance);
					if (field != null)
						field.SetValue(result, Read(pair.Value, field.FieldType));
				}
				return result;
			}
			var value = data.Value;
			if (type.IsEnum)
				return Enum.ToObject(type, value);
			if (type == typeof(DateTime))
				return Convert.ToDateTime(value, DateTimeFormatInfo.InvariantInfo);
			if (type == typeof(object))
				return value;
			return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		static void Write(Utf8JsonWriter writer, object obj)
		{
			if (obj == null)
			{
				writer.WriteNullValue();
				return;
			}
			var data = obj as JsonData;
			if (data != null)
			{
				if (data.List != null)
					obj = data.List;
				else if (data.Dictionary != null)
					obj = data.Dictionary;
				else
					obj = data.Value;
				Write(writer, obj);
				return;
			}
			if (obj is string)
				writer.WriteStringValue((string)obj);
			else if (obj is bool)
				writer.WriteBooleanValue((bool)obj);
			else if (obj is Enum)
				writer.WriteRawValue(Convert.ToInt64(obj).ToString(CultureInfo.InvariantCulture));
			else if (obj is double || obj is float)
			{
				// LitJson writes a whole double with ".0", so it reads back as a double.
				var text = Convert.ToDouble(obj).ToString("R", CultureInfo.InvariantCulture);
				if (text.IndexOf('.') < 0 && text.IndexOf('E') < 0)
					text += ".0";
				writer.WriteRawValue(text, true);
			}
			else if (obj is IConvertible && ((IConvertible)obj).GetTypeCode() >= TypeCode.SByte && ((IConvertible)obj).GetTypeCode() <= TypeCode.Decimal)
				writer.WriteRawValue(Convert.ToString(obj, CultureInfo.InvariantCulture));
			else if (obj is DateTime)
				writer.WriteStringValue(Convert.ToString((DateTime)obj, DateTimeFormatInfo.InvariantInfo));
			else if (obj is IDictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)obj)
				{
					writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
					Write(writer, entry.Value);
				}
				writer.WriteEndObject();
			}
			else if (obj is IEnumerable)
			{
				writer.WriteStartArray();
				foreach (var item in (IEnumerable)obj)
					Write(writer, item);
				writer.WriteEndArray();
			}
			else
			{
				writer.WriteStartObject();
				foreach (var property in obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
				{
					if (!property.CanRead || property.GetIndexParameters().Length > 0 || property.IsDefined(typeof(JsonIgnore)))
						continue;
					writer.WritePropertyName(property.Name);
					Write(writer, property.GetValue(obj));
				}
				foreach (var field in obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					if (field.IsDefined(typeof(JsonIgnore)))
						continue;
					writer.WritePropertyName(field.Name);
					Write(writer, field.GetValue(obj));
				}
				writer.WriteEndObject();
			}
		}
	}
}
