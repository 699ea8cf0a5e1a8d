using System;

namespace SolreNia.Text.Encoder
{
	/// <summary>
	/// The Skeleton Key 
	///The key keeps the first character, followed by all further consonants in the order
	///of their first appearance, each only once, and then the vowels in the order of their
	///first appearance, each only once.
	/// </summary>
	public class SkeletonKeyPatternEncoder : BasePatternEncoder
	{
		/// <summary>
		/// Encodes value using the SkeletonKey alogorithmus
		/// </summary>
		/// <param name="text">Value to be encoded</param>
		/// <returns>Encoded string using the SkeletonKey algorithmus</returns>
		protected override string DoEncode( string text )
		{
			if( string.IsNullOrEmpty( text ) )
				return text;

			text = text.ToUpper();
			// The first character is always kept, vowel or not, and also blocks later repeats of
			// itself; "MEYER" gives "MYRE". Other non-letters are dropped.
			_consonants = text[ 0 ].ToString();
			_vowels = "";
			for( int i = 1; i < text.Length; i++ )
			{
				char ch = text[ i ];
				if( isVowel( ch ) )
				{
					if( !charExists( _vowels , ch ) )
						_vowels += ch.ToString();
				}
				else if( char.IsLetter( ch ) )
				{
					if( !charExists( _consonants, ch ) )
						_consonants += ch.ToString();
				}
			}
			return _consonants + _vowels;

		}

		private static bool isVowel( char ch )
		{
			return "AEIOUÄÖÜ".IndexOf( ch ) >= 0;
		}

		private static bool charExists( string s , char c )
		{
			return s.IndexOf( c ) >= 0;
		}

		/// <summary>
		/// These are kept in fields so that OmissionKeyPatternEncoder can reorder them after
		/// calling this method.
		/// </summary>
		protected string _vowels = "";
		protected string _consonants = "";

	}
}
