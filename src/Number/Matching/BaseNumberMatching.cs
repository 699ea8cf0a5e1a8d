/*
 * Scores how closely two strings match, returning a double, and leaves the score for one pair of
 * strings to subclasses through DoMatch. Match with no tokenizer set passes the whole strings to
 * DoMatch. With a tokenizer, both strings are split into tokens, and each token of the first is
 * paired with its best-scoring token of the second. Those best scores are summed and averaged.
 */
using System;
using SolreNia.Text.Tokenizer;

namespace SolreNia.Number.Matching
{
    [Serializable]
    public abstract class BaseNumberMatching : INumberMatching
    {
        private ITokenizer _tokenizer = null;

        public ITokenizer Tokenizer
        {
            get { return _tokenizer; }
            set { _tokenizer = value; }
        }

        public virtual double Match(string text1, string text2)
        {
            // A null on either side scores 0 without reaching DoMatch.
            if (text1 == null) return 0;
            if (text2 == null) return 0;

            if (_tokenizer != null)
            {
                TokenList tokenList1 = new TokenList(_tokenizer.Tokenize(text1));
                TokenList tokenList2 = new TokenList(_tokenizer.Tokenize(text2));

                double result = 0;
                foreach (string token1 in tokenList1.Keys)
                {
                    double current = 0;
                    foreach (string token2 in tokenList2.Keys)
                    {
                        current = Math.Max(current, DoMatch(token1, token2));
                        // Stops scanning at an exact score of 1, because Math.Max cannot raise the
                        // score above it.
                        if (current == 1) break;
                    }
                    result += current;
                }
                // Divides by the larger token count, so extra tokens lower the score. For example,
                // two tokens each scoring 1 against a four-token text give 2 / 4 = 0.5.
                return result / Math.Max(tokenList1.Count, tokenList2.Count);
            }
            else
                return DoMatch(text1, text2);
        }

        protected abstract double DoMatch(string text1, string text2);

        public override string ToString()
        {
            string rtn = base.ToString();
            if (_tokenizer != null) rtn += "\nTokenizer =  " + _tokenizer.ToString();
            return rtn;
        }
    }
}
