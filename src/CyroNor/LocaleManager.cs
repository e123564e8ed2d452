/*
 * Holds localized strings as one static IniReader, filled from text, a Resources asset or a URL,
 * and looks keys up only in the unnamed section before any header. A missing key, or no data
 * loaded, returns the key itself. Loading from a URL creates a temporary GameObject that runs the
 * download coroutine and replaces the data on success. It then calls the callback either way and
 * destroys itself.
 */
using System.Collections;
using UnityEngine;


namespace CyroNor
{
	namespace Utils
	{

		public class LocaleManager : MonoBehaviour
		{
			protected static IniReader mLocaleStrings;

			private LocaleManager()
			{
			}

			public static void SetLocaleData( string text )
			{
				mLocaleStrings = new IniReader( text );
			}

			public static string GetString( string key )
			{
				if ( mLocaleStrings != null )
				{
					return mLocaleStrings.GetValue( key, "", key );
				}
				return key;
			}

			/// <summary>
			/// A missing key comes back as the key text, which fails to convert unless it is itself
			/// a number, so default_value is returned; "lives = 3" gives 3.
			/// </summary>
			public static int GetInt( string key, int default_value = 0 )
			{
				try
				{
					return System.Convert.ToInt32( GetString( key ) );
				}
				catch ( System.Exception )
				{
					return default_value;
				}
			}

			public static float GetFloat( string key, float default_value = 0f )
			{
				try
				{
					return System.Convert.ToSingle( GetString( key ) );
				}
				catch ( System.Exception )
				{
					return default_value;
				}
			}


			public static void LoadFromResources( string path )
			{
				TextAsset stringsFile = Resources.Load( path ) as TextAsset;
				if ( stringsFile != null )
				{
					SetLocaleData( stringsFile.text );
				}
			}

			public static void Load( string url, System.Action callback = null )
			{
				GameObject go = new GameObject( "LocaleLoader" );
				LocaleManager lm = go.AddComponent<LocaleManager>();

				lm.DoLoad( url, callback );
			}

			private void DoLoad( string url, System.Action callback = null )
			{
				StartCoroutine( LoadLocaleCoroutine( url, callback ) );
			}

			private IEnumerator LoadLocaleCoroutine( string url, System.Action callback = null )
			{
				WWW loader = new WWW( url );

				yield return loader;

				if ( loader.isDone && loader.error == null )
				{
					Debug.Log( "[Localemanager] strings loader finished " + loader.bytes.Length.ToString() );

					SetLocaleData( loader.text );

					Debug.Log( "[Localemanager] strings loaded" );
				}
				loader.Dispose();

				if ( callback != null ) callback();

				Destroy( gameObject );
			}

		}
	}
}
