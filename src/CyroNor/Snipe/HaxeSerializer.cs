using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CyroNor.Snipe
{
	/// <summary>
	/// Writes a value in the Haxe serialization format that the server side reads: n null, t/f
	/// bools, z zero, i ints, d floats, y strings (URL-encoded, "y" length ":" text, and R index for
	/// a string already written), o ... g objects, a ... h arrays.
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
			if (value == null)
			{
				buf.Append('n');
			}
			else if (value is bool)
			{
				buf.Append((bool)value ? 't' : 'f');
			}
			else if (value is int || value is long || value is short || value is byte)
			{
				long number = Convert.ToInt64(value);
				if (number == 0)
					buf.Append('z');
				else
					buf.Append(number >= int.MinValue && number <= int.MaxValue ? 'i' : 'd').Append(number);
			}
			else if (value is float || value is double)
			{
				double number = Convert.ToDouble(value);
				if (double.IsNaN(number))
					buf.Append('k');
				else if (double.IsInfinity(number))
					buf.Append(number > 0 ? 'p' : 'm');
				else
					buf.Append('d').Append(number.ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is ExpandoObject)
			{
				buf.Append('o');
				foreach (KeyValuePair<string, object> member in (ExpandoObject)value)
				{
					SerializeString(buf, member.Key, strings);
					Serialize(buf, member.Value, strings);
				}
				buf.Append('g');
			}
			else if (value is IList)
			{
				buf.Append('a');
				foreach (object item in (IList)value)
				{
					Serialize(buf, item, strings);
				}
				buf.Append('h');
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
