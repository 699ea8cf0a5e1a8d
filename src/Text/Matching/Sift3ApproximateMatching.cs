/*
 * Scores two texts by Sift3: it counts characters that match in step and, on a mismatch, shifts
 * one text by the first match within _maxOffset characters.
 */
using System;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Sift3 distance: walks both texts and looks ahead up to MaxOffset characters to find them in step again.
	/// </summary>
	[Serializable()]
	public class Sift3ApproximateMatching : BaseTextMatching
	{
		#region properties
		int _maxOffset = 5;
		#endregion
		#region implementation
		protected override double DoMatch( string text1, string text2 ) 
		{
			int c = 0;
			int offset1 = 0;
			int offset2 = 0;
			int lcs = 0;
			while( c + offset1 < text1.Length && c + offset2 < text2.Length ) 
			{
				if( text1[c + offset1] == text2[c + offset2] ) 
				{
					lcs += 1;
				} 
				else 
				{
					// Offsets restart at 0 on every mismatch. The first i at which either text,
					// text1 checked first, has the other's current character i places ahead
					// becomes that text's offset.
					offset1 = 0;
					offset2 = 0;
					for( int i = 0; i < _maxOffset; i++ ) 
					{
						if( c + i < text1.Length && text1[c + i] == text2[c] ) 
						{
							offset1 = i;
							break;
						}
						if( c + i < text2.Length && text1[c] == text2[c + i] ) 
						{
							offset2 = i;
							break;
						}
					}
				}
				c += 1;
			}
			// For "abc" and "abd": lcs 2, distance 3 - 2 = 1, score 1 - 1/3 ≈ 0.67.
			double distance = ( text1.Length + text2.Length ) / 2.0 - lcs;
			return Math.Max( 0, 1 - distance / Math.Max( text1.Length, text2.Length ) );
		}
		#endregion
	}
}
