/*
 * Scores two strings by the length of their longest common subsequence divided by the longer
 * length, keeping only two rows of the table.
 */
using System;

namespace SolreNia.Text.Matching {
	/// <summary>
	/// Summary description for HirschbergApproximateMatching.
	/// </summary>
	[Serializable()]
	public class HirschbergApproximateMatching : BaseTextMatching {
		#region implementation
		protected override double DoMatch( string text1, string text2 ) 
		{
			int x = text1.Length;
			int y = text2.Length;
			int[][] B = new int[][] { new int[y + 1], new int[y + 1] };
			int ii;
			for( int i = 1; i <= x; i++ ) 
			{
				ii = i % 2;
				int k = ( i + 1 ) % 2;
				for( int j = 1; j <= y; j++ ) 
				{
					if( text1[i - 1] == text2[j - 1] ) 
					{
						B[k][j] = B[ii][j - 1] + 1;
					} 
					else 
					{
						B[k][j] = Math.Max( B[ii][j], B[k][j - 1] );
					}
				}
			}
			// Row (x+1)%2 is the one written last. For example, "abc" and "abd" share "ab", which
			// gives 2/3.
			return (double)B[( x + 1 ) % 2][y] / (double)Math.Max( x, y );
		}
		#endregion
	}
}
