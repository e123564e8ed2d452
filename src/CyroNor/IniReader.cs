/*
 * Parses INI-style text once into sections of key/value strings and answers lookups from that
 * table, matching section and key names without regard to case. Lines before the first section
 * header belong to the section named by the empty string, which GetSections leaves out.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyroNor
{
	namespace Utils
	{
		public class IniReader
		{
			/// category, key and value
			private Dictionary<string, Dictionary<string, string>> ini = new Dictionary<string, Dictionary<string, string>>( StringComparer.InvariantCultureIgnoreCase );

			/// load an ini file
			public IniReader( string txt )
			{
				var section = new Dictionary<string, string>( StringComparer.InvariantCultureIgnoreCase );

				ini[ "" ] = section;

				// Parse the whole text
				foreach ( string line in txt.Split( new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries ).Where( t => !string.IsNullOrEmpty( t ) ).Select( t => t.Trim() ) )
				{
					if ( line.StartsWith( ";" ) ) // is this a comment?
						continue;

					if ( line.StartsWith( "#" ) ) // is this a comment?
						continue;

					if ( line.StartsWith( "[" ) && line.EndsWith( "]" ) ) // is this a new section?
					{
						section = new Dictionary<string, string>( StringComparer.InvariantCultureIgnoreCase );
						// Everything between the first character and the last "]" becomes the
						// name, so "[ui]" opens section "ui"; repeating a header replaces the
						// earlier section.
						ini[ line.Substring( 1, line.LastIndexOf( "]" ) - 1 ) ] = section;
						continue;
					}

					// ok, it's a key/value pair so..
					// let's add it to the current section
					var keyvalue = line.Split( '=' );

					if ( keyvalue.Length == 1 )
					{
						section[ line ] = "";
					}
					else if ( keyvalue.Length >= 2 )
					{
						// Splits at the first "=" only, so "title = a=b\nc", where \n is a
						// backslash followed by n, gives key "title" and value "a=b", a real
						// newline, then "c". A repeated key keeps its last value.
						section[ line.Substring( 0, line.IndexOf( "=" ) ).Trim() ] = line.Substring( line.IndexOf( "=" ) + 1 ).Trim().Replace( "\\n", "\n" );
					}
				}
			}

			public string GetValue( string key )
			{
				return GetValue( key, "", "" );
			}

			public string GetValue( string key, string section )
			{
				return GetValue( key, section, "" );
			}

			public string GetValue( string key, string section, string @default )
			{
				if ( key == null || !ini.ContainsKey( section ) )
					return @default;

				if ( !ini[ section ].ContainsKey( key ) )
					return @default;

				return ini[ section ][ key ];
			}

			public string[] GetKeys( string section )
			{
				if ( !ini.ContainsKey( section ) )
					return new string[ 0 ];

				return ini[ section ].Keys.ToArray();
			}

			public string[] GetSections()
			{
				return ini.Keys.Where( t => t != "" ).ToArray();
			}

		}
	}
}
