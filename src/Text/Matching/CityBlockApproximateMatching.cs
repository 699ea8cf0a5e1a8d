using System;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Block (Manhattan) distance of the token vectors, as a similarity.
	/// </summary>
	[Serializable()]
	public class CityBlockApproximateMatching : BaseTokenMatching
	{
		#region implementation
		public override double Match( int count1, int count2, int countIntersection ) 
		{
			return 1 - (double)( count1 + count2 - 2 * countIntersection ) / ( count1 + count2 );
		}
		#endregion
	}
}
