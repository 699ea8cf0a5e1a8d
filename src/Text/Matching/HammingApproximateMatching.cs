using System;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Hamming distance: the positions that differ, the surplus of the longer text counted as differing.
	/// </summary>
	[Serializable()]
	public class HammingApproximateMatching : BaseTextMatching
	{
		#region implementation
		protected override double DoMatch( string text1, string text2 ) 
		{
			int max = Math.Max( text1.Length, text2.Length );
			int min = Math.Min( text1.Length, text2.Length );
			int distance = max - min;
			for( int i = 0; i < min; i++ ) 
			{
				if( text1[i] != text2[i] ) 
				{
					distance += 1;
				}
			}
			return 1 - (double)distance / max;
		}
		#endregion
	}
}
