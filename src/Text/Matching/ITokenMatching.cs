namespace SolreNia.Text.Matching
{
	/// <summary>
	/// Interface for text matching
	/// </summary>
	public	interface	ITokenMatching
	{
		/// <summary>
		/// Scores from each side's token count and the overlap, not from the texts themselves.
		/// </summary>
		double		Match(	int	count1,
							int count2,
							int	countIntersection );
	}
}
