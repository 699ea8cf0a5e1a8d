using System;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Matching coefficient: common tokens through the tokens of the larger set.
	/// </summary>
	[Serializable()]
	public class MatchingCoefficientApproximateMatching : BaseTokenMatching
	{
		#region implementation
		public override double Match( int count1, int count2, int countIntersection ) 
		{
			return (double)countIntersection / Math.Max( count1, count2 );
		}
		#endregion
	}
}
