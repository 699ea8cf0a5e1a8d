using System;
using System.Linq;

namespace SolreNia.Text.Readability
{
	/// <summary>
	/// New reading ease of Farr, Jenkins and Paterson (1951), a Flesch test on one-syllable words.
	/// </summary>
	public class FleschNewTextReadability : BaseTextReadability
	{
		protected override double DoReadability(string text)
		{
			// Percentage of one-syllable words, from 0 to 100. Zero words yields NaN.
			double singleSyllablePercentage = ((double)CountOfSingleSyllableWords) / ((double)CountOfWords) * 100;
			// The result is capped at 100.
			return Math.Min(1.599 * singleSyllablePercentage - 1.015 * AverageSentenceLength - 31.517, 100);
		}
	}
}
