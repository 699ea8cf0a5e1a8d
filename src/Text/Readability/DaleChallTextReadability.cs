/*
 * Computes a Dale-Chall style readability score: counts tokens that are neither numbers nor in the
 * shared word list, turns that count into a percentage of all words, and combines it with the
 * average sentence length.
 */
using System.Collections.Generic;

namespace SolreNia.Text.Readability
{
    public partial class DaleChallTextReadability : BaseTextReadability
    {
        private int _countOfDifficultWords;
        /// <summary>
        /// Lookups use the trimmed, lowercased token, so only lowercase entries can match.
        /// </summary>
        private static List<string> _wordList;

        public int CountOfDifficultWords
        {
            get { return _countOfDifficultWords; }
        }

        protected override double DoReadability(string text)
        {

            var percentDifficultWords = 100 * this.getRatioDifficultWords(text);
            // With 10 % unfamiliar words and 15 words per sentence, the score is 0.1579*10 + 0.0496*15
            // + 3.6365 = 5.9594. The adjustment 3.6365 applies above 5 % unfamiliar words only.
            return 0.1579 * percentDifficultWords + 0.0496 * this.AverageSentenceLength + (percentDifficultWords > 5 ? 3.6365 : 0);
        }

        private double getRatioDifficultWords(string text)
        {
            // Reset so repeated calls do not add to an earlier count.
            this._countOfDifficultWords = 0;
           foreach (var word in TokenizerWords.Tokenize(text))
            {
                double d;
                // Numeric tokens such as "42" are never counted as difficult.
                if (!double.TryParse(word, out d) && !_wordList.Contains(word.Trim().ToLower()))
                {
                    this._countOfDifficultWords++;
                }
            }
            
            // For example, 3 difficult words out of 30 give 0.1; with zero words the double
            // division yields NaN instead of throwing.
            return  (double) this._countOfDifficultWords/(double) this.CountOfWords;


        }



    }
}
