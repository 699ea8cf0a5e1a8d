/*
 * Turns the Levenshtein edit distance into a similarity: one minus the distance over the longer
 * length. The distance is computed with two rows of the table, swapped after each character of
 * text2.
 */
using System;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Summary description for LevenshteinHjelmqvistApproximateMatching.
	/// </summary>
	[Serializable()]
	public class LevenshteinHjelmqvistApproximateMatching : BaseTextMatching
	{
		#region implementation
		protected override double DoMatch( string text1, string text2 ) 
		{
			int k;
			int i;
			char cx;
			int ld;         // value to compare
			int n = text1.Length;         // length of text1
			// An empty text on either side scores 0, even when both are empty.
			if( n == 0 ) 
			{
				return 0;
			}
			int m = text2.Length;         // length of text2
			if( m == 0 ) 
			{
				return 0;
			}
			if( Math.Max( text1.Length, text2.Length ) > Math.Pow( 2.0, 31.0 ) )
			{
				throw new Exception( "Maximum string length in LevenshteinHjelmquest is " + Math.Pow( 2.0, 31.0 )
					+ ".\nYours is " + Math.Max( text1.Length, text2.Length ) + "." );
			}
			int[] p = new int[n + 1];      // previous value of columns
			int[] d = new int[n + 1];      // current value of columns

			for( k = 1; k <= n; k++ ) 
			{
				p[k] = k;
			}
			for( i = 1; i <= m; i++ ) 
			{
				d[0] = i;
				cx = text2[i - 1];
				for( k = 1; k <= n; k++ ) 
				{
					if( text1[k - 1] == cx ) 
					{
						ld = 0;
					} 
					else 
					{
						ld = 1;
					}
					// These are the deletion, insertion and substitution costs; a matching
					// character substitutes for free.
					int del = p[k] + 1;
					int ins = d[k - 1] + 1;
					int rep = p[k - 1] + ld;

					d[k] = min( del, ins, rep );
				}
				int[] temp = p;  // swap p and d
				p = d;
				d = temp;
			}
			// After the last swap p holds the final row. For example, "kitten" and "sitting" have
			// distance 3, so the score is 1 - 3/7 ≈ 0.571.
			return 1 - (double)p[n] / Math.Max( n, m );
		}
		int min( int a, int b, int c ) 
		{
			if( a > b ) 
			{
				a = b;
			}
			if( a > c ) 
			{
				a = c;
			}
			return a;
		}
		#endregion
	}
}
