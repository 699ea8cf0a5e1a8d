using System;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Euclidian distance of the token vectors, as a similarity.
	/// </summary>
	[Serializable()]
	public class EuclidianDistanceApproximateMatching : BaseTokenMatching
	{
		#region implementation
		public override double Match( int count1, int count2, int countIntersection ) 
		{
			return 1 - Math.Sqrt( count1 + count2 - 2 * countIntersection ) / Math.Sqrt( count1 + count2 );
		}
		#endregion
	}
}
