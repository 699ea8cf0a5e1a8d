using System;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Dice coefficient: twice the common tokens through the tokens of both texts.
	/// </summary>
	[Serializable()]
	public class DiceApproximateMatching : BaseTokenMatching
	{
		#region implementation
		public override double Match( int count1, int count2, int countIntersection ) 
		{
			return 2.0 * countIntersection / ( count1 + count2 );
		}
		#endregion
	}
}
