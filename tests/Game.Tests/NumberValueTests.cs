/*
 * Checks MITNumberValue alone, with no engine run: arithmetic and comparison across very different
 * sizes, abbreviated strings and their parsing, also under a decimal-comma culture, and the
 * encrypted Base64 form of secured money.
 */
using System.Globalization;
using Xunit;

/// <summary>The big-number rules that money, prices and damage rest on, and the saved money's encryption.</summary>
public class NumberValueTests
{
	[Fact]
	public void ArithmeticKeepsBigAndSmallPartsTogether()
	{
		var a = new MITNumberValue(2e12);
		var b = new MITNumberValue(350);
		Assert.Equal(2e12 + 350, (a + b).Value);
		Assert.Equal(2e12 - 350, (a - b).Value);
		// 2e12 times 350 gives 7e14, which a double holds exactly, so Equal needs no tolerance.
		Assert.Equal(7e14, (a * b).Value);
		Assert.Equal(700, (b * 2d).Value);
		Assert.True(a > b && b < a && a == new MITNumberValue(2e12));
	}

	[Fact]
	public void RoundedStringsUseAbbreviations()
	{
		Assert.Equal("124", MITNumberValue.ToRoundedString(123.6));
		Assert.Equal("12.3K", MITNumberValue.ToRoundedString(12345));
		Assert.Equal("5M", MITNumberValue.ToRoundedString(5e6));
		Assert.Equal("1.5aa", MITNumberValue.ToRoundedString(1.5e15));
		Assert.Equal(12500, MITNumberValue.ParseFromStringNumber("12.5K").Value);

		// Read back the same where numbers are written with a decimal comma.
		var culture = CultureInfo.CurrentCulture;
		// de-DE makes the comma the decimal separator, so "12.5K" must still read as 12500 rather
		// than follow the current culture; the finally restores the culture for the tests that run
		// after.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			Assert.Equal(12500, MITNumberValue.ParseFromStringNumber("12.5K").Value);
			Assert.Equal(0.5, MITNumberValue.ParseFromStringNumber(MITNumberValue.ToRoundedString(0.5)).Value);
		}
		finally
		{
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void SavedMoneyRoundTripsAndBadTextIsRefused()
	{
		var money = new MITNumberValue(1234567.25) { Secure = true };
		string saved = money.EncryptToBase64String();
		Assert.DoesNotContain("1234567", saved);
		Assert.True(MITNumberValue.TryDecryptFromBase64String(saved, out MITNumberValue back));
		Assert.Equal(1234567.25, back.Value);
		Assert.True(back.Secure);
		Assert.False(MITNumberValue.TryDecryptFromBase64String("not base64!", out _));
		// Text cut from the front of a valid saved string must be refused, not decrypted to some
		// other number.
		Assert.False(MITNumberValue.TryDecryptFromBase64String(saved.Substring(4), out _));
	}
}
