using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CyroNor.Snipe
{
	/// <summary>
	/// Writes an object of strings in the Haxe serialization format that the server side reads:
	/// y strings (URL-encoded, "y" length ":" text, and R index for a string already written),
	/// o ... g objects.
	/// For example {"ref_id": "42"} gives "oy6:ref_idy2:42g".
	/// </summary>
	public static class HaxeSerializer
	{
		public static string Run(object value)
		{
			StringBuilder buf = new StringBuilder();
			Serialize(buf, value, new Dictionary<string, int>());
			return buf.ToString();
		}

		private static void Serialize(StringBuilder buf, object value, Dictionary<string, int> strings)
		{
			if (value is ExpandoObject)
			{
				buf.Append('o');
				foreach (KeyValuePair<string, object> member in (ExpandoObject)value)
				{
					SerializeString(buf, member.Key, strings);
					Serialize(buf, member.Value, strings);
				}
				buf.Append('g');
			}
			else
			{
				SerializeString(buf, Convert.ToString(value, CultureInfo.InvariantCulture), strings);
			}
		}

		private static void SerializeString(StringBuilder buf, string str, Dictionary<string, int> strings)
		{
			int index;
			if (strings.TryGetValue(str, out index))
			{
				buf.Append('R').Append(index);
				return;
			}
			strings[str] = strings.Count;
			string encoded = Uri.EscapeDataString(str);
			buf.Append('y').Append(encoded.Length).Append(':').Append(encoded);
		}
	}
}
