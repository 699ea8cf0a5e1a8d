using System;
using System.Linq;

namespace SolreNia.Text.Readability
{
	/// <summary>
	/// Toni Amstad implementation of Flesch test for text readability in german.
	/// </summary>
	public class FleschNewTextReadability : BaseTextReadability
	{
		protected override double DoReadability(string text)
		{
			// Percentage of one-syllable words, from 0 to 100. Zero words yields NaN.
			double singleSyllablePercentage = ((double)CountOfSingleSyllableWords) / ((double)CountOfWords) * 100;
			// Uses the average word length in characters, not syllables. The result is capped at
			// 100.
			return Math.Min(1.599 * singleSyllablePercentage - 1.015 * AverageWordLength - 35.517, 100);
		}
	}
}
