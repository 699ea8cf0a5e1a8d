using System;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Overlap coefficient: common tokens through the tokens of the smaller set.
	/// </summary>
	[Serializable()]
	public class OverlapApproximateMatching : BaseTokenMatching
	{
		#region implementation
		public override double Match( int count1, int count2, int countIntersection ) 
		{
			return (double)countIntersection / Math.Min( count1, count2 );
		}
		#endregion
	}
}
