/*
 * Turns a word into a phonetic key through a fixed chain of string replacements: spellings are
 * normalised, vowels become the marker 3, letters to be dropped become the marker 2, and kept
 * letters that must escape later replacements are written in upper case. At the end every 2 and 3
 * is removed, six zeros are appended and the result is upper-cased and cut to MaxLength. Each step
 * sees the output of the one before, so the order of the Replace calls decides the result.
 */
using System;

namespace SolreNia.Text.Encoder
{
	/// <summary>
	/// Summary description for CaverPhoneticEncoder.
	/// </summary>
	public class CaverPhoneticEncoder : BasePhoneticEncoder
	{
		/// <summary>
		/// Example: for "tough" the prefix rule gives "tou2f", the vowel rules turn it into
		/// "t332f", removing the markers leaves "tf", and padding and upper-casing give "TF000000"
		/// before the cut to MaxLength.
		/// </summary>
		protected override string DoEncode( string text )
		{
			text = text.ToLower();

			if(text == string.Empty || text.Length < 2 )
				return text;

			//handling of special cases
			if( text.Length >= 5 )
			{
				// The length check above keeps Substring( 0 , 5 ) inside the string; the "enough"
				// branch needs its own check for six characters.
				if( text.Substring( 0 , 5 ) == "cough" )
					text = "cou2f" + text.Substring( 5 );
				else if( text.Substring( 0 , 5 ) == "rough" )
					text = "rou2f" + text.Substring( 5 );
				else if( text.Substring( 0 , 5 ) == "tough" )
					text = "tou2f" + text.Substring( 5 );
				else if( text.Length >= 6 && text.Substring( 0 , 6 ) == "enough" )
					text = "enou2f" + text.Substring( 6 );
			}

			if( text.Length >= 2 )
			{
				if( text.Substring( 0 , 2 ) == "gn" )
					text = "2n" + text.Substring( 2 );

				if( text.Substring( text.Length - 2 ) == "mb" )
					text = text.Substring( 0 , text.Length - 2 ) + "m2";
			}

			text = text.Replace( "cq" , "2q" );
			text = text.Replace( "ci" , "si" );
			text = text.Replace( "ce" , "se" );
			text = text.Replace( "cy" , "sy" );
			text = text.Replace( "tch" , "2ch" );
			// Runs after the c rules above, so a soft c has already become s and "tch" has become
			// "2ch"; any remaining "ch" now turns into "kh".
			text = text.Replace( "c" , "k" );
			
			text = text.Replace( "q" , "k" );
			text = text.Replace( "x" , "k" );
			text = text.Replace( "v" , "f" );
			text = text.Replace( "dg" , "2g" );
			text = text.Replace( "tio" , "sio" );
			text = text.Replace( "tia" , "sia" );
			text = text.Replace( "d" , "t" );
			text = text.Replace( "ph" , "fh" );
			text = text.Replace( "b" , "p" );
			text = text.Replace( "sh" , "s2" );
			text = text.Replace( "z" , "s" );

			if( text == "" | text.Length < 2 )
				return text;

			// Only a vowel in the first position becomes a capital A; once the first character is
			// A, the later checks for e, i, o and u no longer match, and the capital survives the
			// lowercase replacements and the removal of 3.
			if( text.Substring( 0 , 1 ) == "a" )
				text = "A" + text.Substring( 1 );
			text = text.Replace( "a" , "3" );
			if( text.Substring( 0 , 1 ) == "e" )
				text = "A" + text.Substring( 1 );
			text = text.Replace( "e" , "3" );
			if( text.Substring( 0 , 1 ) == "i" )
				text = "A" + text.Substring( 1 );
			text = text.Replace( "i" , "3" );
			if( text.Substring( 0 , 1 ) == "o" )
				text = "A" + text.Substring( 1 );
			text = text.Replace( "o" , "3" );
			if( text.Substring( 0 , 1 ) == "u" )
				text = "A" + text.Substring( 1 );
			text = text.Replace( "u" , "3" );

			if( text.Substring( text.Length - 1 ) == "j" )
				text = text.Substring( 0 , text.Length - 1 ) + "g";
			// A gh between two vowels keeps a k sound, any other gh is dropped through the marker
			// 2, and every g left over then becomes k.
			text = text.Replace( "3gh3" , "3kh3" );
			text = text.Replace( "gh" , "22" );
			text = text.Replace( "g" , "k" );

			// Runs of one consonant collapse to a single capital; triples are replaced before
			// pairs, so "sss" gives "S" rather than "Ss".
			text = text.Replace( "sss" , "S" );
			text = text.Replace( "ttt" , "T" );
			text = text.Replace( "ss" , "S" );
			text = text.Replace( "tt" , "T" );
			text = text.Replace( "ppp" , "P" );
			text = text.Replace( "kkk" , "K" );
			text = text.Replace( "pp" , "P" );
			text = text.Replace( "kk" , "K" );
			text = text.Replace( "fff" , "F" );
			text = text.Replace( "mmm" , "M" );
			text = text.Replace( "ff" , "F" );
			text = text.Replace( "mm" , "M" );
			text = text.Replace( "nnn" , "N" );
			text = text.Replace( "nn" , "N" );

			// Capitalising w before a vowel or y protects it from the last line of this group,
			// which marks every other w for removal; r, l and y below use the same pattern.
			text = text.Replace( "w3" , "W3" );
			text = text.Replace( "wy" , "Wy" );
			text = text.Replace( "wh3" , "Wh3" );
			text = text.Replace( "why" , "Why" );
			text = text.Replace( "w" , "2" );

			if( text == "" || text.Length < 2 )
				return text;

			if( text.Substring( 0 , 1 ) == "h" )
				text = "A" + text.Substring( 1 );
			text = text.Replace( "h" , "2" );
			text = text.Replace( "r3" , "R3" );
			text = text.Replace( "ry" , "Ry" );
			text = text.Replace( "r" , "2" );
			text = text.Replace( "l3" , "L3" );
			text = text.Replace( "ly" , "Ly" );
			text = text.Replace( "l" , "2" );
			text = text.Replace( "j" , "y" );
			text = text.Replace( "y3" , "Y3" );
			text = text.Replace( "y" , "2" );

			// The markers stay in place until here because earlier rules such as "w3" and "r3"
			// match on them.
			text = text.Replace( "2" , "" );
			text = text.Replace( "3" , "" );

			// Along this path the six zeros give every result at least six characters, so for a
			// MaxLength of up to six the code has exactly MaxLength characters.
			text += "000000";
			text = text.ToUpper();

			return text.Substring( 0 , Math.Min( MaxLength , text.Length ) );
		}

	}
}
