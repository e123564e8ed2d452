/*
 * Wraps a social network code as an object that converts between integer codes, two-letter string
 * codes and display names, and compares against any of these forms. Every way of setting the value
 * ends in mValue: integers pass a range check, strings go through GetIDByStringID, and anything
 * unrecognised becomes NONE. The static lookups are parallel if-else chains, so the
 * integer-to-string, string-to-integer, FromStringID and display-name chains must be kept in step
 * when a network is added. The == and != operators handle a null left side before delegating to
 * the Equals overloads.
 */
using System;

namespace CyroNor.Social
{
	/// <summary>
	/// Тип социальной сети
	/// </summary>
	public class SocialNetworkType
	{
		/// <summary>
		/// Codes 0 to 10 are contiguous so that setID(int) can accept them with a single range test
		/// against MAX_VALUE.
		/// </summary>
		public const int NONE				= 0;
		public const int VKONTAKTE			= 1;
		public const int MAILRU				= 2;
		public const int ODNOKLASSNIKI		= 3;
		public const int FACEBOOK			= 4;
		public const int STUDIVZ			= 5;
		public const int FOTOSTRANA			= 6;
		public const int NEXTGAME			= 7;
		public const int NASZA_KLASA		= 8;
		public const int KONGREGATE			= 9;
		public const int YAHOO_MOBAGE		= 10;

		/// <summary>
		/// These sit outside the contiguous range; setID(int) accepts UNITY_SOCIAL_API explicitly
		/// but not DUMMY_UNITY_SOCIAL_API, so 101 is stored as NONE, and no lookup table has an
		/// entry for 101.
		/// </summary>
		public const int UNITY_SOCIAL_API	= 100;
		public const int DUMMY_UNITY_SOCIAL_API = 101;

		/// <summary>
		/// Upper bound of the contiguous range checked in setID(int); it must be raised if a code
		/// above 10 is appended to that run.
		/// </summary>
		private const int MAX_VALUE = 10;

		/// <summary>
		/// NONE maps to this string, and any unrecognised string maps back to NONE in
		/// GetIDByStringID.
		/// </summary>
		public const string STRING_NONE				= "";
		public const string STRING_VKONTAKTE		= "VK";
		public const string STRING_MAILRU			= "MM";
		public const string STRING_ODNOKLASSNIKI	= "OD";
		public const string STRING_FACEBOOK			= "FB";
		public const string STRING_STUDIVZ			= "VZ";
		public const string STRING_FOTOSTRANA		= "FS";
		public const string STRING_NEXTGAME			= "NG";
		public const string STRING_NASZA_KLASA		= "NK";
		public const string STRING_KONGREGATE		= "KG";
		public const string STRING_YAHOO_MOBAGE		= "YJ";
		public const string STRING_UNITY_SOCIAL_API	= "AN";

		/// <summary>
		/// Код текущей социальной сети
		/// </summary>
		private int mValue;

		/// <summary>
		/// Конструктор
		/// </summary>
		public SocialNetworkType(int id = SocialNetworkType.NONE)
		{
			// Assigning through the id property routes the argument into setID(int), so an
			// out-of-range code such as 42 or -1 is stored as NONE.
			this.id = id;		
		}
		
		/// <summary>
		/// Конструктор с произвольного параметра
		/// </summary>
		public SocialNetworkType(object id)
		{
			// The overload is chosen at runtime by type: a SocialNetworkType is copied, a string
			// is looked up, and anything else, including a boxed int, yields NONE.
			setID(id);
		}

		/// <summary>
		/// Идентификатор в числовом формате
		/// </summary>
		public int id
		{
			get
			{
				return mValue;
			}
			set
			{
				setID(value);
			}
		}

		/// <summary>
		/// Установка идентификатора в числовом формате
		/// </summary>
		public void setID(int value)
		{
			// Accepted codes are 0 through 10 plus 100; for example 100 is kept, while 11, 101 and
			// negative values all become 0.
			if ((value >= 0 && value <= MAX_VALUE) || value == SocialNetworkType.UNITY_SOCIAL_API)
			{
				mValue = value;
			}
			else 
			{
				mValue = 0;
			}
		}

		/// <summary>
		/// Установка идентификатора в формате SocialNetwork
		/// </summary>
		public void setID(SocialNetworkType value)
		{
			// Copies the other instance's code without re-checking it; every path that sets mValue
			// stores only an accepted code, so the copy is always in range.
			mValue = value.id;
		}
		
		/// <summary>
		/// Установка идентификатора в числовом и строковом формате
		/// </summary>
		public void setID(string value)
		{
			// Goes through the StringID setter, so "FB" gives 4 and an unknown or null string
			// gives NONE.
			StringID = value;
		}
		
		/// <summary>
		/// Установка значения из произвольной переменной
		/// </summary>
		public void setID(object value)
		{
			// The as-casts give the argument a static type, so the typed overload is called
			// instead of this object overload again.
			if (value is SocialNetworkType)
			{
				setID(value as SocialNetworkType);
			}
			else if (value is string)
			{
				setID(value as string);		
			}
			else
			{
				// Numbers reach this branch only when boxed, so setID((object)1) stores NONE
				// rather than VKONTAKTE.
				mValue = 0;
			}
		}

		/// <summary>
		/// Идентификатор в формате строки
		/// </summary>
		public string StringID
		{
			get
			{
				// Recomputed from mValue on every read; NONE reads as STRING_NONE.
				return GetNetworkStringID(mValue);
			}
			set
			{
				// Unrecognised strings store NONE, so the round trip "VK" to 1 to "VK" holds only
				// for listed codes; "XX" reads back as the NONE string.
				mValue = GetIDByStringID(value);				
			}
		}
		
		/// <summary>
		/// Сравнение с числовым идентификатором
		/// </summary>
		public bool Equals(int id)
		{
			// Compares raw integers, so an instance constructed with 101 gives Equals(101) false,
			// because that code was stored as NONE.
			return (this.id == id);
		}

		/// <summary>
		/// Сравнение с SocialNetwork переменной
		/// </summary>
		public bool Equals(SocialNetworkType value)
		{
			// A null argument gives false here; a null left side is handled by the operators
			// instead.
			return (value != null) && (this.id == value.id);
		}

		/// <summary>
		/// Сравнение со строковым идентификатором
		/// </summary>
		public bool Equals(string id)
		{
			// Uses case-sensitive string equality, so "vk" does not match VKONTAKTE.
			return (this.StringID == id);
		}
		
		/// <summary>
		/// Сравнение с любой переменной
		/// </summary>
		public bool Equals(object id)
		{
			if (id == null)
			{
				return false;
			}
			else if (id is SocialNetworkType)
			{
				return this.Equals(id as SocialNetworkType);
			}
			else 
			{
				// Anything other than a SocialNetworkType is compared by its string form, so a
				// boxed int 1 becomes "1" and does not match "VK"; integer comparison needs
				// Equals(int).
				return this.Equals(Convert.ToString(id));
			}
		}

		/// <summary>
		/// Приведение к строковому представлению
		/// </summary>
		public string ToString()
		{			
			return this.StringID;
		}

		/// <summary>
		/// Приведение к числовому значению
		/// </summary>
		public int ValueOf()
		{
			return this.id;
		}

		// ///////////////////////// СТАТИЧЕСКИЕ ФУНКЦИИ /////////////////////////

		/// <summary>
		/// Создание объекта из строкового идентификатора
		/// </summary>
		public static SocialNetworkType FromStringID(string network_string_id)
		{
			// Mirrors GetIDByStringID; the constructor then passes the code through setID(int),
			// which accepts every code returned here.
			if (network_string_id == STRING_VKONTAKTE)
			{
				return new SocialNetworkType(VKONTAKTE);
			}
			else if (network_string_id == STRING_MAILRU)
			{
				return new SocialNetworkType(MAILRU);
			}
			else if (network_string_id == STRING_ODNOKLASSNIKI)
			{
				return new SocialNetworkType(ODNOKLASSNIKI);
			}
			else if (network_string_id == STRING_FACEBOOK)
			{
				return new SocialNetworkType(FACEBOOK);
			}
			else if (network_string_id == STRING_STUDIVZ)
			{
				return new SocialNetworkType(STUDIVZ);
			}
			else if (network_string_id == STRING_FOTOSTRANA)
			{
				return new SocialNetworkType(FOTOSTRANA);
			}
			else if (network_string_id == STRING_NEXTGAME)
			{
				return new SocialNetworkType(NEXTGAME);
			}
			else if (network_string_id == STRING_NASZA_KLASA)
			{
				return new SocialNetworkType(NASZA_KLASA);
			}
			else if (network_string_id == STRING_KONGREGATE)
			{
				return new SocialNetworkType(KONGREGATE);
			}
			else if (network_string_id == STRING_YAHOO_MOBAGE)
			{
				return new SocialNetworkType(YAHOO_MOBAGE);
			}
			else if (network_string_id == STRING_UNITY_SOCIAL_API)
			{
				return new SocialNetworkType(UNITY_SOCIAL_API);
			}
			else
			{
				// An unknown or null string yields an instance holding NONE rather than null.
				return new SocialNetworkType();
			}
		}

		/// <summary>
		/// Возвращает int-идентификатор, полученный из строкового
		/// </summary>
		public static int GetIDByStringID(string network_string_id)
		{
			if (network_string_id == STRING_VKONTAKTE)
			{
				return VKONTAKTE;
			}
			else if (network_string_id == STRING_MAILRU)
			{
				return MAILRU;
			}
			else if (network_string_id == STRING_ODNOKLASSNIKI)
			{
				return ODNOKLASSNIKI;
			}
			else if (network_string_id == STRING_FACEBOOK)
			{
				return FACEBOOK;
			}
			else if (network_string_id == STRING_STUDIVZ)
			{
				return STUDIVZ;
			}
			else if (network_string_id == STRING_FOTOSTRANA)
			{
				return FOTOSTRANA;
			}
			else if (network_string_id == STRING_NEXTGAME)
			{
				return NEXTGAME;
			}
			else if (network_string_id == STRING_NASZA_KLASA)
			{
				return NASZA_KLASA;
			}
			else if (network_string_id == STRING_KONGREGATE)
			{
				return KONGREGATE;
			}
			else if (network_string_id == STRING_YAHOO_MOBAGE)
			{
				return YAHOO_MOBAGE;
			}
			else if (network_string_id == STRING_UNITY_SOCIAL_API)
			{
				return UNITY_SOCIAL_API;
			}
			else
			{
				return NONE;
			}
		}

		/// <summary>
		/// Возвращает строковый идентификатор, который соответствует выбранному типу соцсети (пустую строку для Local)
		/// </summary>
		public static string GetNetworkStringID(int network_type)
		{
			// Inverse of GetIDByStringID for the listed codes; any other integer, including
			// DUMMY_UNITY_SOCIAL_API, yields STRING_NONE.
			if (network_type == SocialNetworkType.VKONTAKTE)
			{
				return STRING_VKONTAKTE;
			}
			else if (network_type == SocialNetworkType.MAILRU)
			{
				return STRING_MAILRU;
			}
			else if (network_type == SocialNetworkType.ODNOKLASSNIKI)
			{
				return STRING_ODNOKLASSNIKI;
			}
			else if (network_type == SocialNetworkType.FACEBOOK)
			{
				return STRING_FACEBOOK;
			}
			else if (network_type == SocialNetworkType.STUDIVZ)
			{
				return STRING_STUDIVZ;
			}
			else if (network_type == SocialNetworkType.FOTOSTRANA)
			{
				return STRING_FOTOSTRANA;
			}
			else if (network_type == SocialNetworkType.NEXTGAME)
			{
				return STRING_NEXTGAME;
			}
			else if (network_type == SocialNetworkType.NASZA_KLASA)
			{
				return STRING_NASZA_KLASA;
			}
			else if (network_type == SocialNetworkType.KONGREGATE)
			{
				return STRING_KONGREGATE;
			}
			else if (network_type == SocialNetworkType.YAHOO_MOBAGE)
			{
				return STRING_YAHOO_MOBAGE;
			}
			else if (network_type == SocialNetworkType.UNITY_SOCIAL_API)
			{
				return STRING_UNITY_SOCIAL_API;
			}
			else
			{
				return STRING_NONE;
			}
		}

		/// <summary>
		/// Returns a display name; UNITY_SOCIAL_API is shown as "Local", and NONE or any unlisted
		/// code gives an empty string.
		/// </summary>
		public static string GetFullNetworkName(int networktype)
		{
			if (networktype == VKONTAKTE)
			{
				return "ВКонтакте";
			}
			else if (networktype == MAILRU)
			{
				return "Мой Мир";
			}
			else if (networktype == ODNOKLASSNIKI)
			{
				return "Одноклассники";
			}
			else if (networktype == FACEBOOK)
			{
				return "Facebook";
			}
			else if (networktype == STUDIVZ)
			{
				return "StudiVZ";
			}
			else if (networktype == FOTOSTRANA)
			{
				return "Фотострана";
			}
			else if (networktype == NEXTGAME)
			{
				return "NextGame";
			}
			else if (networktype == NASZA_KLASA)
			{
				return "Nasza Klasa";
			}
			else if (networktype == KONGREGATE)
			{
				return "Kongregate";
			}
			else if (networktype == YAHOO_MOBAGE)
			{
				return "Yahoo! Mobage";
			}
			else if (networktype == UNITY_SOCIAL_API)
			{
				return "Local";
			}

			return "";
		}

		public static string GetFullNetworkNameByStringID(string network_string_id) 
		{ 
			// An unrecognised string first becomes NONE, which then yields the empty name.
			return GetFullNetworkName(GetIDByStringID(network_string_id));
		}

		// ///////////////////////////// ПЕРЕГРУЗКА ОПЕРАТОРОВ ///////////////////////////

		// SocialNetwork = SocialNetwork
		public static bool operator == (SocialNetworkType x, SocialNetworkType y)
		{
			// object.Equals is used instead of == so the null test does not re-enter this
			// operator; two nulls are equal, and a null left side never equals a non-null right
			// side.
			if (object.Equals(x, null)) 
				return object.Equals(y, null);
			return x.Equals(y);
		}
		
		// SocialNetwork = int
		public static bool operator == (SocialNetworkType x, int y)
		{
			// A null instance is treated as NONE, so null == 0 is true and null == 1 is false.
			if (object.Equals(x, null)) 
				return (y == NONE);
			return x.Equals(y);
		}
		
		// SocialNetwork = any value
		public static bool operator == (SocialNetworkType x, object y)
		{
			// With a null left side only a null right side matches; otherwise Equals(object)
			// compares by type or by string form.
			if (object.Equals(x, null)) 
				return object.Equals(y, null);
			return x.Equals(y);
		}

		// SocialNetwork != SocialNetwork
		public static bool operator != (SocialNetworkType x, SocialNetworkType y)
		{
			// Each != returns the negation of the matching == branch, including its null handling.
			if (object.Equals(x, null)) 
				return !object.Equals(y, null);
			return !x.Equals(y);
		}
		
		// SocialNetwork != int
		public static bool operator != (SocialNetworkType x, int y)
		{
			// null != 0 is false, keeping the rule that a null instance stands for NONE.
			if (object.Equals(x, null)) 
				return (y != NONE);
			return !x.Equals(y);
		}
		
		// SocialNetwork != any value
		public static bool operator != (SocialNetworkType x, object y)
		{
			if (object.Equals(x, null)) 
				return !object.Equals(y, null);
			return !x.Equals(y);
		}
	}
}
