// Stand-in for the Facebook SDK for Unity: Facebook.MiniJSON.Json (handed on to System.Text.Json,
// with MiniJSON's types: objects as Dictionary<string, object>, arrays as List<object>, integers as
// long, other numbers as double) and the FBResult that its callbacks receive.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Facebook
{
	public class FBResult
	{
		/// <summary>
		/// The error of the call, or null when it succeeded.
		/// </summary>
		public string Error { get; set; }
	}
}

namespace Facebook.MiniJSON
{
	public static class Json
	{
		private static readonly JsonWriterOptions sWriterOptions = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		/// <summary>
		/// The value of the JSON text, or null when the text is not JSON.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null) return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					return ToObject(doc.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static object ToObject(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject()) dict[p.Name] = ToObject(p.Value);
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray()) list.Add(ToObject(item));
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					string raw = e.GetRawText();
					long l;
					if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && e.TryGetInt64(out l)) return l;
					return e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		/// <summary>
		/// JSON text for dictionaries (keys as strings), lists and other sequences, strings, numbers,
		/// booleans, enums (as their number) and null; anything else is written as its string.
		/// </summary>
		public static string Serialize(object obj)
		{
			using (MemoryStream stream = new MemoryStream())
			{
				using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, sWriterOptions))
				{
					Write(writer, obj);
				}
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		private static void Write(Utf8JsonWriter w, object value)
		{
			switch (value)
			{
				case null:
					w.WriteNullValue();
					break;
				case string s:
					w.WriteStringValue(s);
					break;
				case char c:
					w.WriteStringValue(c.ToString());
					break;
				case bool b:
					w.WriteBooleanValue(b);
					break;
				case Enum en:
					w.WriteNumberValue(Convert.ToInt64(en));
					break;
				case float f:
					if (float.IsFinite(f)) w.WriteNumberValue(f);
					else w.WriteNullValue();
					break;
				case double d:
					if (double.IsFinite(d)) w.WriteNumberValue(d);
					else w.WriteNullValue();
					break;
				case decimal m:
					w.WriteNumberValue(m);
					break;
				case ulong ul:
					w.WriteNumberValue(ul);
					break;
				case sbyte or byte or short or ushort or int or uint or long:
					w.WriteNumberValue(Convert.ToInt64(value));
					break;
				case IDictionary dict:
					w.WriteStartObject();
					foreach (DictionaryEntry entry in dict)
					{
						w.WritePropertyName(entry.Key.ToString());
						Write(w, entry.Value);
					}
					w.WriteEndObject();
					break;
				case IEnumerable items:
					w.WriteStartArray();
					foreach (object item in items) Write(w, item);
					w.WriteEndArray();
					break;
				default:
					w.WriteStringValue(value.ToString());
					break;
			}
		}
	}
}
