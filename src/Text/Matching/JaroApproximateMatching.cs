/*
 * Computes the Jaro similarity. Characters of each text are matched within a window around their
 * position. The score averages three shares: matched characters in each of the two texts, and
 * matched characters not transposed. The last match count is kept for subclasses through common.
 */
using System;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Summary description for JaroApproximateMatching.
	/// </summary>
	[Serializable()]
	public class JaroApproximateMatching : BaseTextMatching 
	{
		#region properties
		int _common = 0;
		#endregion

		#region implementation
		protected override double DoMatch( string text1, string text2 ) 
		{
			_common = 0;
			int midlength = halfLengthOfShorter( text1, text2 );
			string common1 = commonChars( text1, text2, midlength );
			string common2 = commonChars( text2, text1, midlength );
			if( common1.Length == 0 ) 
			{
				return 0;
			}
			// If the two directions find different numbers of common characters, the score is 0.
			if( common1.Length != common2.Length ) 
			{
				return 0;
			}
			_common = common1.Length;
			int transpimp = calcTranspositions( common1, common2 );
			// For example, "MARTHA" and "MARHTA" have a window of 3, six common characters and one
			// transposition, so (1 + 1 + 5/6) / 3 ≈ 0.944.
			return ( ( (double)_common / text1.Length + (double)_common / text2.Length + ( _common - transpimp ) / (double)_common ) / 3 );
		}
		#endregion
		#region protected properties
		protected int common { get { return _common; } }
		#endregion
		#region private helper functions
		int halfLengthOfShorter( string text1, string text2 ) 
		{
			return ( Math.Min( text1.Length, text2.Length ) + 1 ) / 2;
		}

		string commonChars( string text1, string text2, int halflen ) 
		{
			string common = "";
			char[] temp = text2.ToCharArray();
			for( int i = 0; i < text1.Length; i++ ) 
			{
				// Searches from i-halflen up to, but not including, i+halflen. A matched character
				// is blanked so it cannot match twice.
				for( int j = Math.Max( 0, i - halflen ); j < Math.Min( i + halflen, text2.Length ); j++ ) 
				{
					if( temp[j] == text1[i] ) 
					{
						common += text1[i].ToString();
						temp[j] = '\0';
						break;
					}
				}
			}
			return common;
		}

		int calcTranspositions( string common1, string common2 ) 
		{
			int transp = 0;
			for( int i = 0; i < common1.Length; i++ ) 
			{
				if( common1[i] != common2[i] ) 
				{
					transp += 1;
				}
			}
			return transp / 2;
		}

		#endregion
	}
}
