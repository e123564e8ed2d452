/*
 * Keeps a large number as two doubles, Big and Small, whose sum is the value: magnitudes below
 * float.MaxValue go into Small and larger ones into Big. The Secure flag moves both parts into
 * SecureDouble fields instead; every access goes through the Big and Small properties, which pick
 * the active store and clear a cached sum shared by Value and SecureValue. Arithmetic and
 * comparison operators treat a null operand as ZERO and build a new object rather than change
 * their inputs. Static helpers format a value with a K/M/B/T/aa… suffix, parse such strings back,
 * and round-trip the value through a base64 string via SecureDouble.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using System;
using System.Globalization;
using CyroNor;

/// <summary>
/// Модель для работы с большими числами, используется как замена вещественного типа
/// Внутри мантисса разделена на две части, с которыми происходят все операции
/// </summary>
[System.Serializable]
public class MITNumberValue
{
    /// <summary>
    /// Split threshold for the parts. For example, 1e10 goes to Small, while 5e40 (above roughly
    /// 3.4e38) goes to Big.
    /// </summary>
    protected const double SMALL_PART_LIMIT = float.MaxValue;

    /// <summary>
    /// Используется ли шифрование значения
    /// </summary>
    protected bool mSecure = false;

    /// <summary>
    /// Большая часть мантиссы
    /// </summary>
    protected double mBig = 0;

    /// <summary>
    /// Большая часть мантиссы
    /// </summary>
    protected SecureDouble mSecureBig;

    /// <summary>
    /// Маленькая часть мантиссы
    /// </summary>
    protected double mSmall = 0;

    /// <summary>
    /// Маленькая часть мантиссы
    /// </summary>
    protected SecureDouble mSecureSmall;

    /// <summary>
    /// Нулевое значение
    /// </summary>
    public static MITNumberValue Zero
    {
        get
        {
            // Returns a copy, so a caller can change it without touching the shared ZERO.
            return ZERO.Clone();
        }
    }

    /// <summary>
    /// Используется ли шифрование значения
    /// </summary>
    public bool Secure
    {
        get
        {
            return mSecure;
        }
        set
        {
            if (mSecure != value)
            {
                // Toggling moves both parts into the other store and zeroes the plain fields, so
                // only one store holds the value at a time.
                mSecure = value;
                if (mSecure) {
                    mSecureBig = mBig;
                    mSecureSmall = mSmall;

                    mBig = 0;
                    mSmall = 0;
                }
                else {
                    mBig = mSecureBig;
                    mSmall = mSecureSmall;
                }

                // Forces the next Value or SecureValue read to recompute, which also fills
                // mPrecalculatedSecureValue when Secure is on.
                mPrecalculated = false;
            }
        }
    }

    /// <summary>
    /// Большая часть мантиссы
    /// </summary>
    protected double Big
    {
        get
        {
            if (!mSecure) {
                return mBig;
            }
            return mSecureBig;
        }
        set
        {
            // Every write must go through this setter or must clear mPrecalculated itself.
            // Otherwise Value keeps returning a stale sum.
            if (mSecure) {
                mSecureBig = value;
            }
            else {
                mBig = value;
            }
            mPrecalculated = false;
        }
    }

    /// <summary>
    /// Маленькая часть мантиссы
    /// </summary>
    protected double Small
    {
        get
        {
            if (!mSecure) {
                return mSmall;
            }
            return mSecureSmall;
        }
        set
        {
            if (mSecure) {
                mSecureSmall = value;
            }
            else {
                mSmall = value;
            }
            mPrecalculated = false;
        }
    }

    /// <summary>
    /// One flag covers both mPrecalculatedValue and mPrecalculatedSecureValue. A getter that sets
    /// it true must fill both fields when Secure is on.
    /// </summary>
    private bool mPrecalculated = false;
    private double mPrecalculatedValue = 0;
    private SecureDouble mPrecalculatedSecureValue;

    /// <summary>
    /// Значение переменной, вычисляется как сумма big и small 
    /// </summary>
    public double Value
    {
        get
        {
            if (!mPrecalculated)
            {
                // With Big = 5e40 and Small = 2, the sum is 5e40: a double cannot hold the 2 next
                // to such a large number.
                mPrecalculatedValue = Big + Small;
                if (mSecure)
                    mPrecalculatedSecureValue = mPrecalculatedValue;
                mPrecalculated = true;
            }
            return mPrecalculatedValue;
        }
        set
        {
            // The setter never leaves both parts nonzero. For example, 1e40 gives Big = 1e40 and
            // Small = 0.
            if (Math.Abs(value) < SMALL_PART_LIMIT)
            {
                Big = 0;
                Small = value;
            }
            else
            {
                Big = value;
                Small = 0;
            }
        }
    }

    public SecureDouble SecureValue
    {
        get
        {
            if (Secure)
            {
                if (!mPrecalculated)
                {
                    // Caches the encrypted sum and the plain one together: the mPrecalculated flag
                    // is shared with Value.
                    mPrecalculatedSecureValue = mSecureBig + mSecureSmall;
                    mPrecalculatedValue = mPrecalculatedSecureValue;
                    mPrecalculated = true;
                }
                return mPrecalculatedSecureValue;
            }
            return Value;
        }
        set
        {
            // These run while mSecure may still be false, clearing the plain fields. mSecure is
            // then set directly, not through Secure, so no copying between stores happens.
            Big = 0;
            Small = 0;

            mSecure = true;
            if (Math.Abs(value.Value) < SMALL_PART_LIMIT)
            {
                mSecureBig = 0;
                mSecureSmall = value;
            }
            else
            {
                mSecureBig = value;
                mSecureSmall = 0;
            }

            mPrecalculated = false;
        }
    }

    /// <summary>
    /// является ли значение отрицательным
    /// </summary>
    public bool IsNegative
    {
        get
        {
            return Value < 0;
        }
    }

    /// <summary>
    /// является ли значение положительным
    /// </summary>
    public bool IsPositive
    {
        get
        {
            return Value > 0;
        }
    }


    /// <summary>
    /// Сокращения для больших чисел
    /// </summary>
    public enum Abbreviation
    {
        none,        
        K,
        M,
        B,
        T,
        aa,
        bb,
        cc,
        dd,
        ee,
        ff,
        gg,
        hh,
        ii,
        jj,
        kk,
        ll,
        mm,
        nn,
        oo,
        pp,
        qq,
        rr,
        ss,
        tt,
        uu,
        vv,
        ww,
        xx,
        yy,
        zz
    };

    public MITNumberValue()
    {
        Big = 0;
        Small = 0;
    }

    public MITNumberValue(MITNumberValue value)
    {
        // Copies only the store that is active in the source. Secure parts are passed to new
        // SecureDouble objects, and the cache starts empty.
        if (value.mSecure) {
            mSecureBig = new SecureDouble(value.mSecureBig);
            mSecureSmall = new SecureDouble(value.mSecureSmall);
            mSecure = true;
        }
        else
        {
            mBig = value.mBig;
            mSmall = value.mSmall;
        }
        mPrecalculated = false;
    }

    public MITNumberValue(double value)
    {
        Value = value;
    }

    /// <summary>
    /// Sets both parts as given, with no split by size. Unary minus and the MITNumberValue product
    /// rely on this.
    /// </summary>
    protected MITNumberValue(double big, double small)
    {
        Big = big;
        Small = small;
    }
    
    /// <summary>
    /// Возвращает копию модели
    /// </summary>
    /// <returns>Копия модели</returns>
    public MITNumberValue Clone()
    {
        return new MITNumberValue(this);
    }

    /// <summary>
    /// Сравнение значений
    /// </summary>
    public override bool Equals(object obj)
    {
        if(obj is MITNumberValue)
        {
            var value = obj as MITNumberValue;
            // Compares the parts, not their sum. Two numbers with the same Value but a different
            // split are unequal here, though == may call them equal.
            return value.Big == Big && value.Small == Small;
        }
        return false;
    }

    protected void Invalidate()
    {
    }

    public override int GetHashCode()
    {
        // Built from the same two parts that Equals compares.
        return (Big.ToString() + Small.ToString()).GetHashCode();
    }


    public override string ToString()
    {
        return Value.ToString();
    }
    
    /// <summary>
    /// Возвращает округленную строку со значением
    /// </summary>
    public string ToRoundedString()
    {
        return ToRoundedString(Value);
    }

    /// <summary>
    /// Возвращает округленную строку со значением
    /// </summary>
    /// <param name="value">Округляемое значение</param>
    public static string ToRoundedString(double value)
    {
        // Values between 1 and 1000 print with no decimals and no suffix. For example, 999.6 gives
        // "1000".
        if(value > 1 && value < 1000)
        {
            return value.ToString("F0");
        }

        // convert to scientific notation and round
        string scientific = value.ToString("0.####E+000", CultureInfo.InvariantCulture);

        int indexOfEPlus = scientific.IndexOf("E+");

        // No "E+" means a negative exponent. For example, 0.5 gives "5E-001" and falls back to
        // "0.5".
        if (indexOfEPlus < 0)
        {
            // E+ not found, return usual string
            return value.ToString("F1", CultureInfo.InvariantCulture);
        }

        // scientific string contains E+, contains abbreviation
        int power = int.Parse(scientific.Substring(indexOfEPlus + 2)); // '+' will be ignored
        // Each group of three exponent digits picks one suffix, and the remainder scales the
        // mantissa. For example, 12345 gives "1.2345E+004": letter 1 (K), remainder 1, cs 12.345,
        // result "12.3K".
        int letter = power / 3;
        power = power % 3;

        Abbreviation abbr = (Abbreviation)letter;

        string css = scientific.Substring(0, indexOfEPlus);
        float cs = float.Parse(css, CultureInfo.InvariantCulture);

        if (power > 0)
        {
            cs *= (float)Math.Pow(10.0, power);
        }

        // Dropping ".0" turns a whole mantissa into a bare number. For example, 1000 gives "1K"
        // rather than "1.0K".
        css = cs.ToString("F1", CultureInfo.InvariantCulture).Replace(".0", "");
        if ((int)abbr > 0)
        {
            return css + abbr.ToString();
        }
        return css;
    }

    /// <summary>
    /// Парсим число из строки, в которой оно записано в виде "XX.XXyyyy"
    /// </summary>
    public static MITNumberValue ParseFromStringNumber(string str)
    {
        // Only forwards to Parse.
        return Parse(str);
    }

    /// <summary>
    /// Парсим число из строки
    /// </summary>
    public static MITNumberValue Parse(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            // Null and empty strings give zero rather than throwing.
            return Zero;
        }

        double temp;
        // Uses the invariant culture, as the formatting above does.
        if (double.TryParse(str, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out temp))
        {
            return new MITNumberValue(temp);
        }

        // Strings with letters are split into a leading number and a suffix. For example, "12.5k"
        // gives 12.5 and "k", which Enum.Parse maps to K (1) ignoring case, so the result is
        // 12500.
        if (mNonDigits.Matches(str).Count > 0)
        {
            MITNumberValue val;
            // The pattern can match empty at position 0. A string that starts with a letter, such
            // as "K5", therefore gives an empty part and returns Zero.
            string numberPart = new Regex("-?[0-9.,]*", RegexOptions.IgnoreCase).Match(str).Value;
            if (string.IsNullOrEmpty(numberPart))
            {
                return Zero;
            }
            // Replace drops every occurrence of the number part, not only the first.
            string suffix = str.Replace(numberPart, "");

            try
            {
                temp = double.Parse(numberPart, CultureInfo.InvariantCulture);
                if (!string.IsNullOrEmpty(suffix))
                {
                    int type = ((int)Enum.Parse(typeof(Abbreviation), suffix, true));
                    if (type > 0)
                    {
                        temp *= Math.Pow(10, type * 3);
                    }
                }
                val = new MITNumberValue(temp);
            }
            catch
            {
                // An unknown suffix or an unparsable number part ends here, so the result is Zero
                // instead of an exception.
                val = Zero;
            }
            return val;
        }

        // Reads the string as a run of digits in groups of three, keeping at most six leading
        // digits.
        int nDigits = str.Length;
        int nNum = nDigits / 3;
        int nRemainder = nDigits % 3;

        if (nRemainder == 0)
        {
            // With a length divisible by 3, for example "123456789", this gives 0.123456 × 1000³ =
            // 123456000.
            temp = double.Parse("0." + str.Substring(0, Math.Min(nDigits, 6)));
        }
        else
        {
            int n2 = nDigits - nRemainder;
            // For example, "1234567" has remainder 1 and gives "1.23456" × 1000² = 1234560.
            temp = double.Parse(str.Substring(0, nRemainder) + "." + str.Substring(nRemainder, Math.Min(n2, 6 - nRemainder)));
        }

        for (int i = 0; i < nNum; i++)
        {
            temp *= 1000;
        }

        MITNumberValue value = new MITNumberValue(temp);
        return value;
    }

    /// <summary>
    /// Шифруем значение
    /// </summary>
    /// <returns>Возвращает строку с шифрованым значением</returns>
    public string EncryptToBase64String()
    {
        bool wasSecure = Secure;
        // Switches to the secure store for the encryption, then restores the caller's mode. Each
        // switch moves the parts between stores.
        Secure = true;

        string result = (mSecureBig + mSecureSmall).EncryptToBase64String();

        Secure = wasSecure;

        return result;
    }

    /// <summary>
    /// Дешифрация значения
    /// </summary>
    /// <param name="base64">Шифрованое значение</param>
    public static MITNumberValue DecryptFromBase64String(string base64)
    {
        MITNumberValue value = new MITNumberValue();
        if (!TryDecryptFromBase64String(base64, out value))
        {
            // Parsing failures also give a secure value. Whichever path runs, the result has
            // Secure set, through the SecureValue setter.
            value.SecureValue = 0;
        }

        return value;
    }    

    /// <summary>
    /// Безопасная дешифрация значения
    /// </summary>
    /// <param name="base64">Шифрованное значение</param>
    /// <param name="value">Вернем выводим результат</param>
    public static bool TryDecryptFromBase64String(string base64, out MITNumberValue value)
    {
        bool result = false;

        value = new MITNumberValue();

        try
        {
            SecureDouble decrypted = new SecureDouble();
            decrypted.DecryptFromBase64String(base64);
            // Runs only if decryption did not throw. On an exception, value stays a fresh zero and
            // the method returns false.
            value.SecureValue = decrypted;

            result = true;
        }
        catch (Exception)
        {
            result = false;
        }
        
        return result;
    }
    

    /// <summary>
    /// Shared instance that the operators substitute for null operands.
    /// </summary>
    public static readonly MITNumberValue ZERO = new MITNumberValue(0);
    /// <summary>
    /// Регулярное выражение для вычисления нецифровых символов (буквы)
    /// </summary>
    private static readonly Regex mNonDigits = new Regex("[a-z]", RegexOptions.IgnoreCase);

    /// <summary>
    /// Позволяем использовать значение модели вместо обычного числа
    /// </summary>
    /// <param name="x"></param>
    /// <returns></returns>
    public static implicit operator double(MITNumberValue x) {
        return x.Value;
    }

    public static explicit operator MITNumberValue(double x) {
        return new MITNumberValue(x);
    }

    // Операции с большими числами
    public static MITNumberValue operator +(MITNumberValue a, MITNumberValue b)
    {
        if(ReferenceEquals(a, null))
        {
            a = ZERO;
        }
        if (ReferenceEquals(b, null))
        {
            b = ZERO;
        }

        // The clone keeps a's secure mode, and the parts are summed separately. For example,
        // (1e40) + (3) gives Big = 1e40 and Small = 3.
        MITNumberValue c = a.Clone();
        c.Big = c.Big + b.Big;
        c.Small = c.Small + b.Small;
        return c;
    }

    public static MITNumberValue operator +(MITNumberValue a, double b)
    {
        if (ReferenceEquals(a, null))
        {
            a = ZERO;
        }
        MITNumberValue c = a.Clone();
        // The double joins the part that matches its size, as in the Value setter.
        if (Math.Abs(b) < SMALL_PART_LIMIT) {
            c.Small += b;
        }
        else {
            c.Big += b;
        }
        return c;
    }

    public static MITNumberValue operator +(double a, MITNumberValue b) {
        return b + a;
    }

    public static MITNumberValue operator -(MITNumberValue a, MITNumberValue b)
    {
        if (ReferenceEquals(a, null))
        {
            a = ZERO;
        }
        if (ReferenceEquals(b, null))
        {
            b = ZERO;
        }
        MITNumberValue c = a.Clone();
        c.Big = c.Big - b.Big;
        c.Small = c.Small - b.Small;
        return c;
    }

    public static MITNumberValue operator -(MITNumberValue a, double b)
    {
        if (ReferenceEquals(a, null))
        {
            a = ZERO;
        }
        MITNumberValue c = a.Clone();
        if (Math.Abs(b) < SMALL_PART_LIMIT)
        {
            c.Small -= b;
        }
        else
        {
            c.Big -= b;
        }
        return c;
    }

    public static MITNumberValue operator -(double a, MITNumberValue b)
    {
        // The result is always plain (not secure), whatever mode b is in.
        return new MITNumberValue(a - b.Value);
    }

    public static MITNumberValue operator -(MITNumberValue a)
    {
        // Negates each part and keeps the split. The result is plain.
        return new MITNumberValue(-a.Big, -a.Small);
    }

    public static MITNumberValue operator *(MITNumberValue a, MITNumberValue b)
    {
        if (ReferenceEquals(a, null))
        {
            return ZERO;
        }
        if (ReferenceEquals(b, null))
        {
            return ZERO;
        }

        // Expands (B1+S1)(B2+S2): the three cross terms go to Big and S1·S2 to Small. For example,
        // (0, 2e20) × (0, 3e20) keeps 6e40 in Small.
        return new MITNumberValue(a.Big * b.Big + a.Big * b.Small + a.Small * b.Big, a.Small * b.Small);
    }

    public static MITNumberValue operator *(MITNumberValue a, double b)
    {
        if (ReferenceEquals(a, null))
        {
            return ZERO;
        }
        MITNumberValue c = a.Clone();
        // A factor below the limit scales each part. A larger one folds the whole value into Big.
        if (Math.Abs(b) < SMALL_PART_LIMIT)
        {
            c.Big *= b;
            c.Small *= b;
        }
        else
        {
            c.Big = (c.Big + c.Small) * b;
            c.Small = 0;
        }
        return c;
    }

    public static MITNumberValue operator *(double a, MITNumberValue b)
    {
        return b * a;
    }

    public static MITNumberValue operator /(MITNumberValue a, MITNumberValue b)
    {
        if (ReferenceEquals(a, null))
        {
            return ZERO;
        }
        // b == ZERO calls the operator below, which compares values. Any divisor whose value is
        // zero throws.
        if (ReferenceEquals(b, null) || b == ZERO)
        {
            throw new DivideByZeroException();
        }

        return new MITNumberValue(a.Value / b.Value);
    }

    public static MITNumberValue operator /(MITNumberValue a, double b)
    {
        // Unlike the overload above, a zero b throws nothing: 1.0 / 0 is positive infinity, which
        // takes the else branch of operator *.
        return a * (1.0 / b);
    }

    public static MITNumberValue operator /(double a, MITNumberValue b)
    {
        return new MITNumberValue(a / b.Value);
    }

    public static bool operator ==(MITNumberValue a, MITNumberValue b)
    {
        if(ReferenceEquals(a, b))
        {
            return true;
        }

        if (ReferenceEquals(a, null))
        {
            if(ReferenceEquals(b, null))
            {
                return true;
            }
            // Two nulls are equal. A null compared with a non-null value counts as zero, so null
            // == Zero is true.
            a = ZERO;
        }
        if (ReferenceEquals(b, null))
        {
            b = ZERO;
        }

        // Equal means neither operand is less than the other, so == follows the tie-break in
        // operator <.
        if (a < b || b < a)
        {
            return false;
        }

        return true;
    }

    public static bool operator ==(MITNumberValue a, double b)
    {
        if(ReferenceEquals(a, null))
        {
            return false;
        }

        // A null is never equal to a double. double.Epsilon is the smallest positive double, so
        // this is in effect an exact comparison.
        return Math.Abs(a.Value - b) <= double.Epsilon;
    }

    public static bool operator !=(MITNumberValue a, MITNumberValue b)
    {
        return !(a == b);
    }

    public static bool operator !=(MITNumberValue a, double b)
    {
        return !(a == b);
    }

    public static bool operator <(MITNumberValue a, MITNumberValue b)
    {
        if(ReferenceEquals(a, null))
        {
            a = ZERO;
        }
        if (ReferenceEquals(b, null))
        {
            b = ZERO;
        }

        var left = a.Value;
        var right = b.Value;

        // When the sums match and Big matches, Small decides. For example, (Big 5, Small 1) < (Big
        // 5, Small 2).
        if (Math.Abs(left - right) <= double.Epsilon && Math.Abs(a.Big - b.Big) <= double.Epsilon)
        {
            return a.Small < b.Small;
        }

        return left < right;
    }

    public static bool operator <=(MITNumberValue a, MITNumberValue b)
    {
        // Defined as the negation of b < a, so it inherits the same tie-break.
        return !(b < a);
    }

    public static bool operator >(MITNumberValue a, MITNumberValue b)
    {
        if (ReferenceEquals(a, null))
        {
            a = ZERO;
        }
        if (ReferenceEquals(b, null))
        {
            b = ZERO;
        }

        var left = a.Value;
        var right = b.Value;

        if (Math.Abs(left - right) <= double.Epsilon && Math.Abs(a.Big - b.Big) <= double.Epsilon)
        {
            return a.Small > b.Small;
        }

        return left > right;
    }

    public static bool operator >=(MITNumberValue a, MITNumberValue b)
    {
        // Defined as the negation of b > a.
        return !(b > a);
    }    
}
