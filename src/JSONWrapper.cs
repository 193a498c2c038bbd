using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// A JSON object for server requests and replies: Put fills it, ConvertToJSON writes it, and
/// the getters read values with a fallback when a key is missing.
/// </summary>
public class JSONWrapper
{
	private JObject obj;

	public JSONWrapper()
	{
		obj = new JObject();
	}

	public JSONWrapper(string json)
	{
		try
		{
			obj = string.IsNullOrEmpty(json) ? new JObject() : JObject.Parse(json);
		}
		catch (Newtonsoft.Json.JsonReaderException)
		{
			obj = new JObject();
		}
	}

	public void Put(string key, string value)
	{
		obj[key] = value;
	}

	public void Put(string key, int value)
	{
		obj[key] = value;
	}

	public void Put(string key, bool value)
	{
		obj[key] = value;
	}

	public void Put(string key, List<int> values)
	{
		obj[key] = new JArray(values);
	}

	public string GetString(string key, string defaultValue = null)
	{
		JToken token;
		if (obj.TryGetValue(key, out token) && token.Type != JTokenType.Null)
		{
			return token.ToString();
		}
		return defaultValue;
	}

	public int GetInt(string key, int defaultValue = 0)
	{
		JToken token;
		if (obj.TryGetValue(key, out token))
		{
			try
			{
				return token.Value<int>();
			}
			catch (System.FormatException)
			{
			}
		}
		return defaultValue;
	}

	public bool GetBool(string key, bool defaultValue = false)
	{
		JToken token;
		if (obj.TryGetValue(key, out token))
		{
			try
			{
				return token.Value<bool>();
			}
			catch (System.FormatException)
			{
			}
		}
		return defaultValue;
	}

	/// <summary>
	/// Fills list with the array stored under key; leaves it unchanged when the key is missing.
	/// </summary>
	public void Get(string key, ref List<int> list)
	{
		JArray storedArray = obj[key] as JArray;
		if (storedArray == null)
		{
			return;
		}
		list = new List<int>();
		foreach (JToken token in storedArray)
		{
			list.Add(token.Value<int>());
		}
	}

	public string ConvertToJSON()
	{
		return obj.ToString(Newtonsoft.Json.Formatting.None);
	}
}
