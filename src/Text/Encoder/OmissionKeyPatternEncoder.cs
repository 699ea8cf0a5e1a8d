using System;

namespace SolreNia.Text.Encoder
{
	/// <summary> 
	///The Omission Key takes the consonants of the Skeleton Key, ordered by the sequence
	///JKQXZVWYBFMGPDHCLNTSR, followed by the vowels in the order of their first appearance.
	/// </summary>
	public class OmissionKeyPatternEncoder : SkeletonKeyPatternEncoder
	{
		/// <summary>
		/// Encodes value using the OmissionKey algorithmus 
		/// </summary>
		/// <param name="text">Value to be encoded</param>
		/// <returns>Encoded string using the OmissionKey algorithmus</returns>
		protected override string DoEncode( string text )
		{
			// The base call runs only to fill _consonants and _vowels. "MEYER" has the consonants
			// MYR, which the fixed order turns into "YMR", giving "YMRE".
			base.DoEncode( text );

			string orderedConsonants = "JKQXZVWYBFMGPDHCLNTSR";
			string consonants = "";
			foreach( char ch in orderedConsonants )
			{
				if( _consonants.IndexOf( ch ) >= 0 )
					consonants += ch.ToString();
			}
			return consonants + _vowels;
		
		}

		private static bool isVowel( char ch )
		{
			return "AEIOUÄÖÜ".IndexOf( ch ) >= 0;
		}

		private static bool charExists( string s , char c )
		{
			return s.IndexOf( c ) >= 0;
		}
	}
}
