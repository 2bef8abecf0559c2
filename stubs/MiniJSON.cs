// Stand-in for MiniJSON: JSON text <-> Hashtable/ArrayList/string/double/bool/null, handing on to System.Text.Json.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

public static class MiniJSON
{
	public static object jsonDecode(string json)
	{
		if (json == null) return null;
		try {
			using (JsonDocument doc = JsonDocument.Parse(json)) return Read(doc.RootElement);
		} catch (JsonException) {
			return null;
		}
	}

	public static string jsonEncode(object obj)
	{
		MemoryStream stream = new MemoryStream();
		using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
			Write(writer, obj);
		return Encoding.UTF8.GetString(stream.ToArray());
	}

	static object Read(JsonElement e)
	{
		switch (e.ValueKind) {
		case JsonValueKind.Object:
			Hashtable table = new Hashtable();
			foreach (JsonProperty p in e.EnumerateObject()) table[p.Name] = Read(p.Value);
			return table;
		case JsonValueKind.Array:
			ArrayList list = new ArrayList();
			foreach (JsonElement item in e.EnumerateArray()) list.Add(Read(item));
			return list;
		case JsonValueKind.String: return e.GetString();
		case JsonValueKind.Number: return e.GetDouble();
		case JsonValueKind.True: return true;
		case JsonValueKind.False: return false;
		default: return null;
		}
	}

	static void Write(Utf8JsonWriter w, object value)
	{
		if (value == null) { w.WriteNullValue(); return; }
		if (value is string || value is char) { w.WriteStringValue(value.ToString()); return; }
		if (value is IDictionary dict) {
			w.WriteStartObject();
			foreach (DictionaryEntry entry in dict) {
				w.WritePropertyName(entry.Key.ToString());
				Write(w, entry.Value);
			}
			w.WriteEndObject();
			return;
		}
		if (value is IEnumerable items) {
			w.WriteStartArray();
			foreach (object item in items) Write(w, item);
			w.WriteEndArray();
			return;
		}
		switch (Convert.GetTypeCode(value)) {
		case TypeCode.Boolean: w.WriteBooleanValue((bool)value); break;
		case TypeCode.Single: w.WriteNumberValue((float)value); break;
		case TypeCode.Double: w.WriteNumberValue((double)value); break;
		case TypeCode.Decimal: w.WriteNumberValue((decimal)value); break;
		case TypeCode.UInt64: w.WriteNumberValue((ulong)value); break;
		case TypeCode.SByte: case TypeCode.Byte: case TypeCode.Int16: case TypeCode.UInt16:
		case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64:
			w.WriteNumberValue(Convert.ToInt64(value)); break;
		default: w.WriteStringValue(value.ToString()); break;
		}
	}
}
