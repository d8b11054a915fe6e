// Stand-in for the JSONObject add-on class (a loose JSON tree), built on Newtonsoft.Json.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class JSONObject
{
	readonly JToken token;

	// The items of an array, or the values of an object's fields.
	public List<JSONObject> list;

	// The value of a string node.
	public string str;

	public JSONObject() : this(new JObject()) { }

	public JSONObject(string json) : this(JToken.Parse(json)) { }

	JSONObject(JToken token)
	{
		this.token = token;
		IEnumerable<JToken> items = token is JObject o ? o.Properties().Select(p => p.Value) : token as JArray;
		list = items == null ? new List<JSONObject>() : items.Select(t => new JSONObject(t)).ToList();
		if (token.Type == JTokenType.String) str = (string)token;
	}

	public bool HasField(string name)
	{
		return token is JObject o && o.ContainsKey(name);
	}

	public JSONObject GetField(string name)
	{
		return HasField(name) ? new JSONObject(token[name]) : null;
	}

	public void AddField(string name, string val)
	{
		JToken value = new JValue(val);
		((JObject)token).Add(name, value);
		list.Add(new JSONObject(value));
	}

	public override string ToString()
	{
		return token.ToString(Formatting.None);
	}
}
