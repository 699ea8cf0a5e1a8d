/*
 * Returns the count of non-blank sentences as the score.
 */
namespace SolreNia.Text.Readability
{
	public class CountOfSentencesReadability : BaseTextReadability
	{
		protected override double DoReadability(string text)
		{
			return CountOfSentences;
		}
	}
}
