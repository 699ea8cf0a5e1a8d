namespace SolreNia.Text.Readability
{
	/// <summary>
	///		Interface for analysing text to estimate reading and understanding time
	/// </summary>
	public interface ITextReadability
	{
		/// <summary>
		/// Returns a double score for the given text.
		/// </summary>
		double	Readability( string text );
	}
}
