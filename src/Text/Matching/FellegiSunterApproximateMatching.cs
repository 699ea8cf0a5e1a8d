using System;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Fellegi-Sunter record linkage over tokens: a common token weighs log2( m / u ), a token of one
	/// text only weighs log2( (1 - m) / (1 - u) ); the similarity is the share of the agreement weight.
	/// </summary>
	[Serializable()]
	public class FellegiSunterApproximateMatching : BaseTokenMatching
	{
		#region properties
		double _matchProbability = 0.95;
		double _unmatchProbability = 0.01;
		#endregion
		#region implementation
		public override double Match( int count1, int count2, int countIntersection ) 
		{
			double agree = countIntersection * Math.Abs( Math.Log( _matchProbability / _unmatchProbability, 2 ) );
			double disagree = ( count1 + count2 - 2 * countIntersection ) * Math.Abs( Math.Log( ( 1 - _matchProbability ) / ( 1 - _unmatchProbability ), 2 ) );
			if( agree == 0 ) 
			{
				return 0;
			}
			return agree / ( agree + disagree );
		}
		#endregion
	}
}
