/*
 * Keeps a double XORed with a random per-process mask, so its bits in memory differ from the plain
 * value, and Value unmasks or remasks it on every access. The saved form uses the fixed key
 * instead and adds a sum check byte, so a saved string can still be read after a restart, when the
 * mask is different.
 */
using System;

namespace CyroNor
{
	/// <summary>
	/// A double kept masked in memory. The saved form is Base64 of the masked bytes and a check byte;
	/// decrypting bad input throws.
	/// </summary>
	public class SecureDouble
	{
		private static readonly byte[] mKey = { 0x0C, 0xAC, 0x18, 0xF6, 0x7F, 0xD5, 0x77, 0xEC };

		/// <summary>
		/// The mask is drawn once per process. Masked values are never written out; only the
		/// key-based form is saved.
		/// </summary>
		private static readonly long mMask = ((long)new Random().Next() << 32) | (uint)new Random().Next();

		private long mValue;

		public SecureDouble()
		{
			Value = 0;
		}

		public SecureDouble(double value)
		{
			Value = value;
		}

		public SecureDouble(SecureDouble value)
		{
			Value = value.Value;
		}

		public double Value
		{
			get { return BitConverter.Int64BitsToDouble(mValue ^ mMask); }
			set { mValue = BitConverter.DoubleToInt64Bits(value) ^ mMask; }
		}

		public string EncryptToBase64String()
		{
			byte[] data = new byte[mKey.Length + 1];
			byte[] raw = BitConverter.GetBytes(Value);
			for (int i = 0; i < mKey.Length; i++)
			{
				data[i] = (byte)(raw[i] ^ mKey[i]);
				// The check byte is the sum of the plain bytes, wrapping at 256. For 1.0 on a
				// little-endian machine, the bytes 0xF0 and 0x3F give 0x2F.
				data[mKey.Length] += raw[i];
			}
			return Convert.ToBase64String(data);
		}

		public void DecryptFromBase64String(string base64)
		{
			byte[] data = Convert.FromBase64String(base64);
			if (data.Length != mKey.Length + 1)
				throw new FormatException("SecureDouble: wrong length");

			byte[] raw = new byte[mKey.Length];
			byte check = 0;
			for (int i = 0; i < mKey.Length; i++)
			{
				raw[i] = (byte)(data[i] ^ mKey[i]);
				check += raw[i];
			}
			if (check != data[mKey.Length])
				throw new FormatException("SecureDouble: bad check byte");

			Value = BitConverter.ToDouble(raw, 0);
		}

		public static implicit operator SecureDouble(double value)
		{
			return new SecureDouble(value);
		}

		public static implicit operator double(SecureDouble value)
		{
			return value.Value;
		}

		public static SecureDouble operator +(SecureDouble a, SecureDouble b)
		{
			return new SecureDouble(a.Value + b.Value);
		}
	}
}
