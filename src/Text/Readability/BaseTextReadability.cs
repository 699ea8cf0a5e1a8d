/*
 * Computes the text statistics that the readability formulas build on. Readability splits the text
 * into sentences and may thin that array according to the Sampling settings. It then splits each
 * kept sentence into words and adds characters, words, long words, unique words, syllables and
 * syllable classes into fields. Finally it calls the subclass's DoReadability, which reads those
 * figures through the Count and Average properties. The fields are overwritten on each call, so
 * they describe only the latest Readability call and read zero before any call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolreNia.Text.Tokenizer;
using System.Text.RegularExpressions;

namespace SolreNia.Text.Readability
{
	/// <summary>
	/// Base implementation for text readability metrics
	/// </summary>
	public abstract class BaseTextReadability : ITextReadability
	{

		/// <summary>
		/// Both start as GenericTokenizer instances set up in the constructor, and the setters can
		/// replace them with any ITokenizer.
		/// </summary>
		private ITokenizer _tokenizerSentences, _tokenizerWords;

		/// <summary>
		/// Filled by Readability and exposed read-only; each call overwrites every one of them.
		/// </summary>
		private int _countOfCharacters, _countOfWords, _countOfLongWords, _countOfUniqueWords, _countOfSentences, _countOfSyllables,
					_countOfSingleSyllableWords, _countOfMultiSyllableWords;

		private int _minLengthOfLongWord = 6;

		/// <summary>
		/// possible samplings and sample options
		/// </summary>
		public enum SamplingEnums
		{
			/// <summary>
			/// NoSampling matches no branch in sampling, so every sentence is kept, just as when
			/// the text is short enough.
			/// </summary>
			NoSampling, StartPosition, EveryNItem, First, Last, Middle, Random
		}

		/// <summary>
		/// Sampling runs only when the text has more sentences than this. With the default
		/// StartPosition mode, zero-based sentences 100 to 199 are kept.
		/// </summary>
		private int _sampleSize = 100;
		private int _sampleEveryNItem = 10;
		private int _sampleStartPosition = 100;
		private SamplingEnums _sampling = SamplingEnums.StartPosition;

		public BaseTextReadability()
		{
			// default sentence tokenizer
			this._tokenizerSentences = new GenericTokenizer();
			((GenericTokenizer)this._tokenizerSentences).Separators = @".?!" + "\n\r";

			// default words tokenizer
			this._tokenizerWords = new GenericTokenizer();
			// Takes the tokenizer's default separator set and drops the apostrophe from it, so a
			// word like don't stays one token.
			string s = ((GenericTokenizer)this._tokenizerWords).Separators;
			// remove the apostrophe as separator for words
			((GenericTokenizer)this._tokenizerWords).Separators = s.Replace("'", "");
		}

		public ITokenizer TokenizerSentences
		{
			get
			{
				return _tokenizerSentences;
			}
			set
			{
				this._tokenizerSentences = value;
			}
		}

		public ITokenizer TokenizerWords
		{
			get
			{
				return _tokenizerWords;
			}
			set
			{
				this._tokenizerWords = value;
			}
		}

		/// <summary>
		/// minimum length of a word to be considered a long word (default is 6)
		/// </summary>
		public int MinLengthOfLongWord
		{
			get
			{
				return _minLengthOfLongWord;
			}
			set
			{
				_minLengthOfLongWord = value;
			}
		}

		public int CountOfWords
		{
			get
			{
				return _countOfWords;
			}
		}

		public int CountOfLongWords
		{
			get
			{
				return _countOfLongWords;
			}
		}

		public int CountOfCharacters
		{
			get
			{
				return _countOfCharacters;
			}
		}

		public int CountOfUniqueWords
		{
			get
			{
				return _countOfUniqueWords;
			}
		}

		public int CountOfSentences
		{
			get
			{
				return _countOfSentences;
			}
		}

		public int CountOfSyllables
		{
			get
			{
				return _countOfSyllables;
			}
		}

		public int CountOfSingleSyllableWords
		{
			get
			{
				return _countOfSingleSyllableWords;
			}
		}

		public int CountOfMultiSyllableWords
		{
			get
			{
				return _countOfMultiSyllableWords;
			}
		}

		public double AverageWordLength
		{
			get
			{
				// These divisions are floating point, so with zero words or sentences they give
				// NaN or infinity instead of throwing, and the formulas pass that on.
				return ((float)CountOfCharacters) / ((float)CountOfWords);
			}
		}

		public double AverageSentenceLength
		{
			get
			{
				return ((float)CountOfWords) / ((float)CountOfSentences);
			}
		}

		public double AverageNumberOfSyllablesPerWord
		{
			get
			{
				return ((float)CountOfSyllables) / ((float)CountOfWords);
			}
		}

		public SamplingEnums Sampling
		{
			get
			{
				return _sampling;
			}
			set
			{
				_sampling = value;
			}
		}

		/// <summary>
		/// size of sample if a sampling is used
		/// </summary>
		public int SampleSize
		{
			get
			{
				return _sampleSize;
			}
			set
			{
				_sampleSize = value;
			}
		}

		/// <summary>
		/// Start at specified sentence position and take _sampleSize sentences if Sampling=StartPosition
		/// </summary>
		public int SampleStartPosition
		{
			get
			{
				return _sampleStartPosition;
			}
			set
			{
				_sampleStartPosition = value;
			}
		}

		/// <summary>
		/// Take every n-th sentence if Sampling=EveryNItem
		/// </summary>
		public int SampleEveryNItem
		{
			get
			{
				return _sampleEveryNItem;
			}
			set
			{
				_sampleEveryNItem = value;
			}
		}

		/// <summary>
		/// determine the readability
		/// </summary>
		/// <param name="text">the text to determine readability for</param>
		/// <returns>value of -1 if the text is not readable at all</returns>
		public virtual double Readability(string text)
		{
			// Returns -1 before any counting, so the Count properties keep the values from the
			// previous call.
			if (String.IsNullOrEmpty(text))
			{
				return -1;
			}

			// sampling with sentences
			String[] sampledSentences = this._tokenizerSentences.Tokenize(text);
			// Dropped sentences are set to null in the array rather than removed, which is why the
			// loop below checks for null.
			this.sampling(ref sampledSentences);
			// String.Join writes null elements as empty strings, so the text passed to
			// DoReadability holds only the kept sentences.
			text = String.Join(" ", sampledSentences);

			List<string> uniqueWords = new List<string>();

			this._countOfCharacters = this._countOfWords = this._countOfSyllables = this._countOfSentences = this._countOfLongWords = this._countOfSingleSyllableWords =
						this._countOfMultiSyllableWords = 0;

			foreach (String sentence in sampledSentences)
			{
				if (sentence != null)
				{
					// A sentence that is only whitespace is not counted, but its tokens still go
					// through word counting.
					if (!String.IsNullOrEmpty(sentence.Trim()))
					{
						this._countOfSentences++;
					}

					foreach (String word in this._tokenizerWords.Tokenize(sentence))
					{
						// Lowercasing makes case variants count as one unique word and lets the
						// lowercase vowel patterns match.
						String wrd = word.ToLower().Trim();

						if (!String.IsNullOrEmpty(wrd))
						{
							this._countOfWords++;
						}
						else
						{
							continue;
						}

						this._countOfCharacters += wrd.Length;

						// The comparison is strict, so with the default of 6 a word needs at least
						// 7 characters to count as long.
						if (wrd.Length > this._minLengthOfLongWord)
						{
							_countOfLongWords++;
						}

						if (!uniqueWords.Contains(wrd))
						{
							uniqueWords.Add(wrd);
						}

						/* not the best but, nicht schlecht ;) */
						int syllables = Regex.Matches(wrd, "[aeiouy]+").Count;
						// remove trailing "e"
						if (wrd.EndsWith("e") && Regex.IsMatch(wrd, "[aeiouy][^aeiouy]e$"))
						{
							// For example, make has the vowel groups a and e, which gives 2, and
							// its ending ake matches, so it counts as 1. The class holds only
							// aeiouy, so ä, ö and ü are not counted as vowels.
							syllables--;
						}
						// word without any vowels (e.g. "Mr", "Dr")
						if (syllables < 1)
						{
							syllables = 1;
						}

						this._countOfSyllables += syllables;

						if (syllables == 1)
						{
							this._countOfSingleSyllableWords++;
						}

						// A word with two syllables falls in neither the single count nor the
						// multi count.
						if (syllables > 2)
						{
							this._countOfMultiSyllableWords++;
						}
					}
				}
			}

			this._countOfUniqueWords = uniqueWords.Count;

			// calculate, yeah yeah ;)
			return DoReadability(text);
		}

		/// <summary>
		/// Runs after all counts are filled and returns the final score.
		/// </summary>
		protected abstract double DoReadability(string text);

		public override string ToString()
		{
			string s = base.ToString();
			// This check is needed because the tokenizer setters accept null.
			if (this._tokenizerSentences != null)
			{
				s += "\nTokenizerSentences: " + this._tokenizerSentences.ToString();
			}
			if (this._tokenizerWords != null)
			{
				s += "\nTokenizerWords: " + this._tokenizerWords.ToString();
			}
			return s;
		}

		private void sampling(ref string[] sentences)
		{
			if (sentences.Length <= _sampleSize)
			{
				// no sampling needed
				return;
			}

			if (_sampling == SamplingEnums.First)
			{
				for (int i = _sampleSize; i < sentences.Length; i++)
				{
					sentences[i] = null;
				}
				return;
			}

			if (_sampling == SamplingEnums.Last)
			{
				// Nulls every index from Length-1-SampleSize down to 0. For example, 10 sentences
				// with size 3 keep indexes 7 to 9.
				for (int i = sentences.Length - 1 - _sampleSize; i >= 0; i--)
				{
					sentences[i] = null;
				}
				return;
			}

			if (_sampling == SamplingEnums.Middle)
			{
				// For example, 10 sentences with size 4 give start 3, which keeps indexes 3 to 6.
				int start = sentences.Length / 2 - _sampleSize / 2;
				for (int i = 0; i < start; i++)
				{
					sentences[i] = null;
				}
				for (int i = start + _sampleSize; i < sentences.Length; i++)
				{
					sentences[i] = null;
				}
				return;
			}

			if (_sampling == SamplingEnums.Random)
			{
				// The upper bound is exclusive. With 10 sentences and size 4, Next(4, 6) gives a
				// start of 4 or 5.
				int start = new Random().Next(Math.Min(_sampleSize, sentences.Length - _sampleSize), Math.Max(_sampleSize, sentences.Length - _sampleSize));
				for (int i = 0; i < start; i++)
				{
					sentences[i] = null;
				}
				for (int i = start + _sampleSize; i < sentences.Length; i++)
				{
					sentences[i] = null;
				}
				return;
			}

			if (_sampling == SamplingEnums.EveryNItem)
			{
				for (int i = 0; i < sentences.Length; i++)
				{
					// Keeps indexes 0, N, 2N and so on. SampleSize only decides whether sampling
					// runs, so 250 sentences with N of 10 keep 25. A SampleEveryNItem of 0 makes
					// the modulo throw DivideByZeroException.
					if (i % _sampleEveryNItem != 0)
					{
						sentences[i] = null;
					}
				}
				return;
			}

			if (_sampling == SamplingEnums.StartPosition)
			{
				// If SampleStartPosition is at or past the end, every sentence becomes null and
				// all counts end at zero.
				for (int i = 0; i < _sampleStartPosition && i < sentences.Length; i++)
				{
					sentences[i] = null;
				}
				// The kept window runs from SampleStartPosition through
				// SampleStartPosition+SampleSize-1.
				for (int i = _sampleStartPosition + _sampleSize; i < sentences.Length; i++)
				{
					sentences[i] = null;
				}
			}
		}
	}
}
