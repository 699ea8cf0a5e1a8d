namespace SolreNia.Text.Readability
{
	/// <summary>
	/// Get the count of syllables in the specified text.
	/// </summary>
	public class CountOfSyllablesReadability : BaseTextReadability
	{

		/// <summary>
		/// Returns the total estimated syllables of the sampled text as the score.
		/// </summary>
		protected override double DoReadability(string text)
		{
			return CountOfSyllables;
		}
	}
}
