using System;
using System.Linq;

namespace SolreNia.Text.Readability
{
	/// <summary>
	/// Rudolph Flesch test for Reading Ease (1948)
	/// </summary>
	public class FleschTextReadability : BaseTextReadability
	{
		protected override double DoReadability(string text)
		{
			// The score is capped at 100, but there is no lower bound, so it can be negative.
			return Math.Min(206.835 - 84.6 * AverageNumberOfSyllablesPerWord - 1.015 * AverageSentenceLength, 100);
		}
	}
}
