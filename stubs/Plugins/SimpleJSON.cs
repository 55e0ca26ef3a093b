// Replacement for the SimpleJSON plug-in: JSONNode, JSONClass, JSONArray and JSONData with the
// members the scripts call. Parsing is handed to System.Text.Json; ToString() writes JSON text.
// A missing key reads as null.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace SimpleJSON
{
	public class JSONNode : IEnumerable
	{
		public virtual JSONNode this[string key] { get { return null; } set { } }
		public virtual JSONNode this[int index] { get { return null; } set { } }
		public virtual string Value { get { return string.Empty; } set { } }
		public virtual int Count { get { return 0; } }
		public virtual IEnumerable<JSONNode> Childs { get { yield break; } }
		public virtual void Add(string key, JSONNode item) { }
		public virtual void Add(JSONNode item) { Add(string.Empty, item); }
		/// <summary>
		/// Enumerating a JSONClass yields only its values in this stub, while SimpleJSON's
		/// JSONClass enumerates KeyValuePair&lt;string, JSONNode&gt; entries.
		/// </summary>
		public IEnumerator GetEnumerator() { return Childs.GetEnumerator(); }

		public int AsInt { get { int v; return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0; } }
		public float AsFloat { get { float v; return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0f; } }
		public bool AsBool { get { bool v; return bool.TryParse(Value, out v) ? v : !string.IsNullOrEmpty(Value) && Value != "0"; } }
		public JSONArray AsArray { get { return this as JSONArray; } }
		public JSONClass AsObject { get { return this as JSONClass; } }

		public static implicit operator JSONNode(string s) { return s == null ? null : new JSONData(s); }
		public static implicit operator string(JSONNode d) { return d == null ? null : d.Value; }

		internal virtual void Write(StringBuilder sb) { }
		public override string ToString() { StringBuilder sb = new StringBuilder(); Write(sb); return sb.ToString(); }
		internal static string Quote(string s) { return JsonSerializer.Serialize(s); }

		public static JSONNode Parse(string json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json)) return From(doc.RootElement);
		}

		static JSONNode From(JsonElement e)
		{
			switch (e.ValueKind) {
			case JsonValueKind.Object:
				JSONClass c = new JSONClass();
				foreach (JsonProperty p in e.EnumerateObject()) c.Add(p.Name, From(p.Value));
				return c;
			case JsonValueKind.Array:
				JSONArray a = new JSONArray();
				foreach (JsonElement item in e.EnumerateArray()) a.Add(From(item));
				return a;
			case JsonValueKind.String:
				return new JSONData(e.GetString());
			default:
				return new JSONData(e.GetRawText(), false);
			}
		}
	}

	public class JSONData : JSONNode
	{
		string mValue;
		bool mQuoted;
		public JSONData(string value) : this(value, true) { }
		public JSONData(int value) : this(value.ToString(CultureInfo.InvariantCulture), false) { }
		public JSONData(float value) : this(value.ToString(CultureInfo.InvariantCulture), false) { }
		public JSONData(bool value) : this(value ? "true" : "false", false) { }
		internal JSONData(string value, bool quoted) { mValue = value; mQuoted = quoted; }
		public override string Value { get { return mValue; } set { mValue = value; mQuoted = true; } }
		internal override void Write(StringBuilder sb) { sb.Append(mQuoted ? Quote(mValue) : mValue); }
	}

	public class JSONArray : JSONNode
	{
		List<JSONNode> mList = new List<JSONNode>();
		public override JSONNode this[int index]
		{
			get { return index >= 0 && index < mList.Count ? mList[index] : null; }
			set { if (index >= 0 && index < mList.Count) mList[index] = value; else mList.Add(value); }
		}
		public override int Count { get { return mList.Count; } }
		public override IEnumerable<JSONNode> Childs { get { return mList.ToArray(); } }
		public override void Add(string key, JSONNode item) { mList.Add(item); }
		internal override void Write(StringBuilder sb)
		{
			sb.Append('[');
			for (int i = 0; i < mList.Count; i++) {
				if (i > 0) sb.Append(',');
				if (mList[i] == null) sb.Append("null"); else mList[i].Write(sb);
			}
			sb.Append(']');
		}
	}

	public class JSONClass : JSONNode
	{
		List<KeyValuePair<string, JSONNode>> mItems = new List<KeyValuePair<string, JSONNode>>();
		int IndexOf(string key) { return mItems.FindIndex(kv => kv.Key == key); }
		public override JSONNode this[string key]
		{
			// A missing key gives plain null here, so a chain such as node["a"]["b"] = v throws
			// when "a" is absent; in SimpleJSON a missing key gives a placeholder that compares
			// equal to null yet creates the object once something is assigned into it.
			get { int i = IndexOf(key); return i >= 0 ? mItems[i].Value : null; }
			set { Add(key, value); }
		}
		public override int Count { get { return mItems.Count; } }
		public override IEnumerable<JSONNode> Childs { get { foreach (KeyValuePair<string, JSONNode> kv in mItems.ToArray()) yield return kv.Value; } }
		public override void Add(string key, JSONNode item)
		{
			int i = IndexOf(key);
			if (i >= 0) mItems[i] = new KeyValuePair<string, JSONNode>(key, item);
			else mItems.Add(new KeyValuePair<string, JSONNode>(key, item));
		}
		internal override void Write(StringBuilder sb)
		{
			sb.Append('{');
			for (int i = 0; i < mItems.Count; i++) {
				if (i > 0) sb.Append(',');
				sb.Append(Quote(mItems[i].Key)).Append(':');
				if (mItems[i].Value == null) sb.Append("null"); else mItems[i].Value.Write(sb);
			}
			sb.Append('}');
		}
	}
}
