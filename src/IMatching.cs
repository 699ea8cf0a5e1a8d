namespace SolreNia
{
	/// <summary>
	///		Interface to match relation between two texts
	/// </summary>
		public interface IMatching
		{
			/// <summary>
			/// Returns a double score for how closely the two texts relate.
			/// </summary>
			double Match( string text1, string text2 );
		}
}
