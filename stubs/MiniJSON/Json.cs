// Stand-in for the MiniJSON helper: hands on to Newtonsoft.Json, with MiniJSON's result types.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
	public static class Json
	{
		/// <summary>Objects come back as Dictionary&lt;string, object&gt;, arrays as List&lt;object&gt;, numbers as long or double;
		/// null for null or malformed text.</summary>
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			try
			{
				return Plain(JsonConvert.DeserializeObject<JToken>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }));
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object Plain(JToken token)
		{
			switch (token == null ? JTokenType.Null : token.Type)
			{
				case JTokenType.Object: return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
				case JTokenType.Array: return token.Select(Plain).ToList();
				case JTokenType.Integer: return ((JValue)token).Value is long ? ((JValue)token).Value : (double)token;
				case JTokenType.Float: return (double)token;
				case JTokenType.Boolean: return (bool)token;
				case JTokenType.Null: case JTokenType.Undefined: return null;
				default: return token.ToString();
			}
		}

		public static string Serialize(object obj) { return JsonConvert.SerializeObject(obj); }
	}
}
