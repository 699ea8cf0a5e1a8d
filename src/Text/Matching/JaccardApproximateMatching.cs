using System;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Jaccard coefficient: common tokens through all tokens.
	/// </summary>
	[Serializable()]
	public class JaccardApproximateMatching : BaseTokenMatching
	{
		#region implementation
		public override double Match( int count1, int count2, int countIntersection ) 
		{
			return (double)countIntersection / ( count1 + count2 - countIntersection );
		}
		#endregion
	}
}
