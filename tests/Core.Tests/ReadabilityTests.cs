using SolreNia.Text.Readability;
using Xunit;

namespace Core.Tests
{
	public class ReadabilityTests
	{
		const string Text = "Readability formulas estimate difficulty. Longer words raise the syllable count.";

		// J25: counts by hand (2 sentences, 10 words, 24 syllables), Flesch reading ease from its formula
		[Fact]
		public void ReadabilityOfText()
		{
			FleschTextReadability flesch = new FleschTextReadability();
			double score = flesch.Readability( Text );
			Assert.Equal( 2, flesch.CountOfSentences );
			Assert.Equal( 10, flesch.CountOfWords );
			Assert.Equal( 24, flesch.CountOfSyllables );
			Assert.Equal( 206.835 - 84.6 * 2.4 - 1.015 * 5, score, 4 );
			Assert.Equal( 0.39 * 5 + 11.8 * 2.4 - 15.59, new FleschKincaidTextReadability().Readability( Text ), 4 );
			DaleChallTextReadability daleChall = new DaleChallTextReadability();
			double grade = daleChall.Readability( Text );
			double percent = 100.0 * daleChall.CountOfDifficultWords / 10;
			Assert.Equal( 0.1579 * percent + 0.0496 * 5 + ( percent > 5 ? 3.6365 : 0 ), grade, 4 );
			// common words only, "and", "ask", "father" and "home" among them: no unfamiliar word
			Assert.Equal( 0.0496 * 9, daleChall.Readability( "The father and the boy ask to go home." ), 4 );
			Assert.Equal( 180 - ( 5 + 2.4 * 58.5 ), new AmstadTextReadability().Readability( Text ), 4 );
			// 4 of 10 words have one syllable, 5 words a sentence
			Assert.Equal( 1.599 * 40 - 1.015 * 5 - 31.517, new FleschNewTextReadability().Readability( Text ), 4 );
			// a blank between two separators is no word
			flesch.TokenizerWords = new SolreNia.Text.Tokenizer.GenericTokenizer { Separators = "," };
			flesch.Readability( "a, ,b" );
			Assert.Equal( 2, flesch.CountOfSyllables );
			Assert.Equal( 2, flesch.CountOfSingleSyllableWords );
			Assert.Equal( -1, flesch.Readability( "" ) );
		}
	}
}
