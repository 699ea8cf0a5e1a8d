using System;
using System.Linq;

namespace SolreNia.Text.Readability
{
	/// <summary>
	/// Flesch - Kincaid test for Reading Ease (1975)
	/// </summary>
	/// <see cref="http://en.wikipedia.org/wiki/Flesch-Kincaid_Readability_Test"/>
	public class FleschKincaidTextReadability : FleschTextReadability
	{
		protected override double DoReadability(string text)
		{
			// 0.39 ( total words / total sentences ) + 11.8 ( total syllables / total words ) − 15.59.
			return Math.Min(0.39 * AverageSentenceLength +
							11.8 * AverageNumberOfSyllablesPerWord - 15.59, 100);
		}
	}
}
