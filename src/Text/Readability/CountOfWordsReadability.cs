namespace SolreNia.Text.Readability
{
	/// <summary>
	/// Get the count of words in the specified text.
	/// </summary>
	public class CountOfWordsReadability : BaseTextReadability
	{

		/// <summary>
		/// Returns the word count of the sampled text as the score.
		/// </summary>
		protected override double DoReadability(string text)
		{
			return CountOfWords;
		}
	}
}
