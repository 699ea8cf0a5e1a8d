/*
 * Supplies the script encoder base with a sample C# script body that hashes a text to a number
 * below 99.
 */
using System;

namespace SolreNia.Text.Encoder
{
	/// <summary>
	/// Summary description for ScriptHashingEncoder.
	/// </summary>
	public class ScriptHashingEncoder : BaseScriptEncoder
	{
		/// <summary>
		/// The script adds up the alphabet positions of the first three letters and widens its
		/// window past non-letters, so "A-BC" gives 1 + 2 + 3 = "6".
		/// </summary>
		private const string _sample =
@"			// Inputvariable: text
			//////////////////////

			string code = """";
			int    sum = 0;

			text = text.ToUpper();

	 		// Quersumme der ersten 3 alphabetischen Zeichen berechnen
			int maxLen = 3;
			for( int i = 0; i < System.Math.Min( text.Length, maxLen ); i++ )
			{
				if( char.IsLetter( text[ i ] ) )
					sum += ( int )text[ i ] - ( int )'A' + 1;
				else
					maxLen++;
			}

			// Modulo 99 zur Quersumme berechnen
			return ( ( int )( sum % 99 ) ).ToString();
";

		public ScriptHashingEncoder() : base( _sample )
		{
        }
	}
}
