using System;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Cosine of the token vectors: common tokens through (count1 * count2)^(1/2).
	/// </summary>
	[Serializable()]
	public class CosineApproximateMatching : BaseTokenMatching
	{
		#region implementation
		public override double Match( int count1, int count2, int countIntersection ) 
		{
			return countIntersection / Math.Sqrt( (double)count1 * count2 );
		}
		#endregion
	}
}
