using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyroNor
{
	/// <summary>
	/// Named values as they travel to and from JSON (server messages, social network answers).
	/// Reading a missing member gives null. FromJSONString makes JSON objects ExpandoObject, arrays
	/// ArrayList, whole numbers int (long when too big for int), other numbers double.
	/// </summary>
	public class ExpandoObject : Dictionary<string, object>
	{
		public new object this[string key]
		{
			get
			{
				object value;
				TryGetValue(key, out value);
				return value;
			}
			set { base[key] = value; }
		}

		public bool HasMember(string name)
		{
			return ContainsKey(name);
		}

		public IEnumerable<string> GetDynamicMemberNames()
		{
			return Keys;
		}

		public string ToJSONString()
		{
			return JsonConvert.SerializeObject(this);
		}

		/// <summary>
		/// Gives null when the text is not JSON or not a JSON object.
		/// </summary>
		public static ExpandoObject FromJSONString(string json)
		{
			try
			{
				JsonTextReader reader = new JsonTextReader(new StringReader(json));
				// Date-like strings stay strings.
				reader.DateParseHandling = DateParseHandling.None;
				return FromToken(JToken.ReadFrom(reader)) as ExpandoObject;
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static object FromToken(JToken token)
		{
			if (token is JObject)
			{
				ExpandoObject obj = new ExpandoObject();
				foreach (JProperty property in ((JObject)token).Properties())
				{
					obj[property.Name] = FromToken(property.Value);
				}
				return obj;
			}
			if (token is JArray)
			{
				ArrayList list = new ArrayList();
				foreach (JToken item in (JArray)token)
				{
					list.Add(FromToken(item));
				}
				return list;
			}
			object value = ((JValue)token).Value;
			if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
			{
				return (int)(long)value;
			}
			return value;
		}
	}
}
