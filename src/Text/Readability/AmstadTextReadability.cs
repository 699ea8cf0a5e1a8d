using System;

namespace SolreNia.Text.Readability
{
	/// <summary>
	/// Amstad test for text readability in german.
	/// </summary>
	/// <see cref="http://de.wikipedia.org/wiki/Amstad-Index"/>
	public class AmstadTextReadability : BaseTextReadability
	{
		protected override double DoReadability(string text)
		{
			// Unclamped: long sentences or many syllables per word push the score below zero.
			return 180 - (AverageSentenceLength + AverageNumberOfSyllablesPerWord * 58.5);
		}
	}
}
