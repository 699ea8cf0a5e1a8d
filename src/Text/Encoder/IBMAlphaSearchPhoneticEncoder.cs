using System;

namespace SolreNia.Text.Encoder
{
	/// <summary>
	/// Summary description for IBMAlphaSearchPhoneticEncoder.
	/// </summary>
	public class IBMAlphaSearchPhoneticEncoder : BasePhoneticEncoder
	{
		/// <summary>
		/// Codes are padded with '0' or cut so that they are exactly 14 characters long.
		/// </summary>
		public IBMAlphaSearchPhoneticEncoder()
		{
			MaxLength = 14;
		}

		protected override string DoEncode( string text )
		{
			string code = "";
			/* Words beginning vowels */
			string[][] VowRepl = new string[][]
				{
					new string[]{ "A", "1","1" }, 
					new string[]{ "E", "1","1" }, 
					new string[]{ "I", "1","1" }, 
					new string[]{ "O", "1","1" }, 
					new string[]{ "U", "1","1" }, 
					new string[]{ "GF", "08","2"}, 
					new string[]{ "PF", "08","2"}, 
					new string[]{ "GM", "03","2"}, 
					new string[]{ "GN", "02","2"}, 
					new string[]{ "PN", "02","2"}, 
					new string[]{ "KN", "02","2"}, 
					new string[]{ "PS", "00","2"}, 
					new string[]{ "H", "2","1"}, 
					new string[]{ "J", "3","1"}, 
					new string[]{ "Y", "5","1"}, 
					new string[]{ "W", "04","1"} 
				};

			/* 
			** Replacements for specific letter sequences
			** We assume here that our strings are upper case
			*/
			string[][] Repl = new string[][]
				{
					new string[]{ "SCH", "6"}, 
					new string[]{ "SH", "6" },
					new string[]{ "CH", "6" },
					new string[]{ "CI", "0" },
					new string[]{ "CY", "0" },
					new string[]{ "CE", "0" },
					new string[]{ "TS", "0" },
					new string[]{ "TZ", "0" },
					new string[]{ "DG", "7" },
					new string[]{ "PH", "8" },
					new string[]{ "Z", "0" },
					new string[]{ "S", "0" },
					new string[]{ "D", "1" },
					new string[]{ "T", "1" },
					new string[]{ "N", "2" },
					new string[]{ "M", "3" },
					new string[]{ "R", "4" },
					new string[]{ "L", "5" },
					new string[]{ "J", "6" },
					new string[]{ "C", "7" },
					new string[]{ "G", "7" },
					new string[]{ "K", "7" },
					new string[]{ "Q", "7" },
					new string[]{ "X", "7" },
					new string[]{ "F", "8" },
					new string[]{ "V", "8" },
					new string[]{ "B", "9" },
					new string[]{ "P", "9" }
				};

			text = text.ToUpper();
			if( string.IsNullOrEmpty( text ) )
				return text;

			/* Rule A: Initial Vowels */
			int count = 0;
			// Each entry holds a prefix, its code and the number of characters it consumes; the
			// first match wins. Text starting with "WR" matches none of them.
			foreach( string[] repl in VowRepl )
				if( text.StartsWith( repl[ 0 ] ) && !text.StartsWith( "WR" ) )
				{
					code += repl[ 1 ];
					count = int.Parse( repl[ 2 ] );
					break;
				}

			// If no prefix matched, the code gets "0" and the first letter is dropped unencoded,
			// so "SMITH" gives "031" and then "03100000000000".
			if( count == 0 )
			{
				count = 1;
				code += "0";
			}

			text = text.Remove( 0 , count );

			/* Rule B: Discard subsequent vowels, H, W and Y: Rule C has no replacement for them
			** and drops them after its sequences (SCH, CH, CI, PH, ...) have been read */

			/* Rule C: Source string replacements */
			while( text.Length > 0 )
			{
				count = 0;
				// Longer sequences are listed before single letters so that, for example, SCH wins
				// over SH and S. A character with no entry is consumed without output.
				foreach( string[] repl in Repl )
					if( text.StartsWith( repl[ 0 ] ) )
					{
						code += repl[ 1 ];
						count = repl[ 0 ].Length;
						break;
					}
				// Every pass removes at least one character, so the loop always ends.
				text = text.Remove( 0 , count == 0 ? 1 :  count );
			}

			/* Rule D: Fill out to MaxLength with 0 */
			code = code.PadRight( MaxLength , '0' );

			/* Rule E: Truncate excess to MaxLength) */
			return code.Substring( 0 , MaxLength );
		}
	}
}
