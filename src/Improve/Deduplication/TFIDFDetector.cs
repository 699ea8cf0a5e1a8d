using System;
using SolreNia.Data;
using SolreNia.Text.Tokenizer;
using SolreNia.Repository;
using SolreNia.Text.Matching;
using System.Globalization;
using Microsoft.SqlServer.Server;

namespace SolreNia.Improve.Deduplication
{
	#region class TFIDFDetector

	/// <summary>
	/// Applies similarity measures based on the cosine similarity of the tf-idf measure.
	/// 
	/// <para/>
	/// See: <a href="http://en.wikipedia.org/wiki/Tf-idf">http://en.wikipedia.org/wiki/Tf-idf</a>
	/// </summary>
	[Serializable]
	public class TFIDFDetector : BaseDetector
	{
		#region private members

		/// <summary>
		/// This is the minimum per-word comparator score for a word to count as matched.
		/// </summary>
		private double _scoreMatch = 0.8;
		private string _frequencyTable;
		private string _dividendFormula, _dividendFormulaAggregate;
		private string _divisorFormula, _divisorFormulaAggregate1, _divisorFormulaAggregate2, _divisorFormulaFunction;
		private string _weightFormula;
		private FrequencyDistributionRepository _repository = null;

		#endregion

		public TFIDFDetector()
		{
		}

		/// <summary>
		/// Minimum score for an aproximated match with exact comparator
		/// </summary>
		public double ScoreMatch
		{
			get { return _scoreMatch; }
			set { _scoreMatch = value; }
		}

		/// <summary>
		/// Departure table to calculate ft-idf
		/// </summary>
		public string FrequencyTable
		{
			get { return _frequencyTable; }
			set
			{
				_frequencyTable = value;
				if (!String.IsNullOrEmpty(_frequencyTable))
				{
					// An empty name creates no repository and leaves any repository created
					// earlier in place.
					_repository = new FrequencyDistributionRepository(_frequencyTable);
				}
			}
		}

		/// <summary>
		/// Weight formula to calculate the weight of each word.
		/// 
		/// <para/>
		/// Formulas compatible with Formula class are accept. Example: log( tf + 1 ) * log( idf )
		/// 
		/// <para/>
		/// Two ways of calculating tf are available: Relatively to the maximum tf in the record, by
		/// using the "max(tf)" keyword or, absolutely, by using the "tf" keyword and dividing by the number of records.
		/// 
		/// <para/>
		/// Three ways of calculating idf is available: The "idf" keyword which is the native definition of
		/// doc count (number of records) divided by frequency, the "freq" which is the frequency and the "docs"
		/// which is the own document count (own number of records).
		/// 
		/// </summary>
		public string WeightFormula
		{
			get { return _weightFormula; }
			set
			{
				if ( !String.IsNullOrEmpty ( value ) )
				{
					// Lowercasing lets the case-sensitive keyword replacement in calcWeight find
					// "tf", "idf" and "max(tf)". A null or empty value keeps the previous formula.
					_weightFormula = value.ToLower();
				}
			}
		}


		/// <summary>
		/// Composition of the similarity dividend. A Formula defining how to compose a dividend. 
		/// To repeat it, the divident is defined by the words in common between the two records. According
		/// to what formula composes the dividend the comparison metric will change a lot.
		/// 
		/// <para>
		/// The default formula is SUM|w1 * w2
		/// </para>
		/// </summary>
		public string DividendFormula
		{
			get
			{
				// An unset formula is returned as null or empty so DoDuplicateCheck can detect it
				// and load the default.
				if ( String.IsNullOrEmpty(_dividendFormula) )
					return _dividendFormula;
				else
					return _dividendFormulaAggregate + "|" + _dividendFormula;
			}
			set
			{
				if (!String.IsNullOrEmpty(value))
				{
					// Empty segments are dropped, so exactly two non-empty parts are required: the
					// aggregate and the per-pair formula.
					string[] toks = value.Split( new char[] {'|'}, StringSplitOptions.RemoveEmptyEntries );
					if ( toks.Length != 2 )
					{
						throw new ArgumentException("No aggregator function defined for formula. Example: SUM|w1 * w2");
					}
					toks[0] = toks[0].ToUpper();
					if ( toks[0] != "PRODUCT" && toks[0] != "SUM" )
					{
						throw new ArgumentException("Aggregate function can only be one of the following values: PRODUCT, SUM");
					}
					_dividendFormulaAggregate = toks[0];
					_dividendFormula = toks[1];
				}
			}
		}

		/// <summary>
		/// Composition of the similarity divisor. A Formula defining how to compose a divisor. 
		/// All words in this comparator are taken into account due to the way how divisors are
		/// conceptually defined; the idea is to use the maximum quantity of words possible by dividing
		/// the dividend with the divisor.
		/// 
		/// For example, the formula 
		/// 
		/// <para>PRODUCT|SQRT|SUM|w^2</para>
		/// 
		/// means that the words inside the square root symbol sign will be aggregated 
		/// by the SUM function and then the square root will be calculated. Finally, the words
		/// outside the square root symbol will be aggregated by product to represent divident.
		/// 
		/// <para>The default formula is PRODUCT|SQRT|SUM|w^2</para>
		/// </summary>
		public string DivisorFormula
		{
			get
			{
				if ( String.IsNullOrEmpty(_divisorFormula) )
					return _divisorFormula;
				else
					return _divisorFormulaAggregate1 + "|" + _divisorFormulaFunction + "|" + 
						_divisorFormulaAggregate2 + "|" + _divisorFormula;
			}
			set
			{
				if (!String.IsNullOrEmpty(value))
				{
					string[] toks = value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
					// All four parts are required, including the function, so a three-part value
					// throws. For "PRODUCT|SQRT|SUM|w^2", each record gives sqrt(sum of w^2), and
					// the two results are multiplied.
					if ( toks.Length != 4 )
					{
							throw new ArgumentException("The divisor formula must have the following form: <AggregateFunction>|[<Function>]|<AggregateFunction>|<Formula>. Example: PRODUCT|SQRT(SUM|w)");
					}
					toks[0] = toks[0].ToUpper();
					toks[2] = toks[2].ToUpper();
					if ((toks[0] != "PRODUCT" && toks[0] != "SUM") || (toks[2] != "PRODUCT" && toks[2] != "SUM"))
					{
						throw new ArgumentException("Aggregate function can only be one of the following values: PRODUCT, SUM");
					}
					_divisorFormulaAggregate1 = toks[0];
					_divisorFormulaAggregate2 = toks[2];
					_divisorFormulaFunction = toks[1];
					_divisorFormula = toks[3];
				}
			}
		}

		/// <summary>
		/// Performs the actual duplicate check calculation
		/// </summary>
		/// <param name="values1">First record step values</param>
		/// <param name="values2">Second record step values</param>
		/// <param name="comparators">The step comparator</param>
		/// <returns>Description of a duplicate, if it's a duplicate, otherwise null</returns>
		protected override string DoDuplicateCheck( object[] values1, object[] values2, IMatching[] comparators )
		{
			// Just check if there is any formula. By default one is loaded
			if ( String.IsNullOrEmpty ( DividendFormula ) )
			{
				// The defaults are stored on the object, so they stay for every later check.
				DividendFormula = "SUM|w1 * w2";
			}
			if ( String.IsNullOrEmpty ( DivisorFormula ) )
			{
				DivisorFormula = "PRODUCT|SQRT|SUM|w^2";
			}
			// Sometimes there will be only one value process
			// Do a similarity comparison
			TokenList words1 = new TokenList(new object[][] { values1 });
			TokenList words2 = new TokenList(new object[][] { values2 });
			calcWeights(words1);
			calcWeights(words2);
			double scoreMax = 0, divisor1, divisor2, divisor;
			// Calculate similarity score
			int c=0;
			// Comparators are taken by the position of each word in words1. The array needs at
			// least as many entries as words1 has words, and a null entry means exact matching.
			foreach (string string1 in words1.Keys)
			{
				IMatching comparator = comparators[c++];
				if (comparator == null)
					comparator = new ExactTextMatching();
				string word2 = null;
				// Starting at ScoreMatch means a word below that score is never chosen. With >=, a
				// later equal score replaces an earlier one, unless a score of 1.0 ends the
				// search.
				double bestscore = _scoreMatch;
				double score = 0;
				// 0.8 is the min score for a string match
				foreach (string string2 in words2.Keys)
				{
					score = comparator.Match(string1, string2);
					if (score >= bestscore)
					{
						bestscore = score;
						word2 = string2;
						if (score == 1.0)
							break;
					}
				}
				// A word without a match adds nothing to the dividend but still counts in the
				// divisor.
				if (word2 != null)
				{
					calcDividend(ref scoreMax, words1.GetWeight(string1), words2.GetWeight(word2), bestscore );
				}
			}
			// Calculate the divisor
			divisor1 = 0;
			divisor2 = 0;
			// Second a word1
			foreach (string word in words1.Keys)
			{
				calcDivisor(ref divisor1, words1.GetWeight(word));
			}
			calcFunction( ref divisor1, _divisorFormulaFunction );
			// Then a word2
			foreach (string word in words2.Keys)
			{
				calcDivisor(ref divisor2, words2.GetWeight(word));
			}
			calcFunction(ref divisor2, _divisorFormulaFunction);

			divisor = calcAggregate(divisor1, divisor2, _divisorFormulaAggregate1);

			// Without a frequency table, every weight is 1. With the default formulas, 3 and 4
			// words with 2 exact matches give 2 / (sqrt(3) * sqrt(4)), about 0.577. A zero divisor
			// gives Infinity or NaN rather than an exception.
			scoreMax /= divisor;
			if (scoreMax >= Threshold)
			{
				return String.Format("Similarity = {0}", scoreMax);
			}
			return null;
		}

		/// <summary>
		/// Return a description of the the detector
		/// </summary>
		/// <returns>Detailed description</returns>
		public override string ToString()
		{
			string desc = base.ToString();
			if ( !String.IsNullOrEmpty ( _frequencyTable ) )
			{
				desc += "\nFrequencyTable = " + _frequencyTable;
			}
			if ( !String.IsNullOrEmpty ( _weightFormula ) )
			{
				desc +=  "\nw = " + _weightFormula;
			}
			if ( !String.IsNullOrEmpty ( DividendFormula ) )
			{
				desc += "\nDividend = " + DividendFormula;
			}
			if ( !String.IsNullOrEmpty ( DivisorFormula ) )
			{
				desc += "\nDivisor = " + DivisorFormula;
			}
			desc += "\nScoreMatch = " + _scoreMatch.ToString();
			return desc;
		}

		/// <summary>
		/// Calculate the weight of each token by using the weight formula
		/// </summary>
		/// <param name="tokens">TokenList with tokens</param>
		private void calcWeights(TokenList tokens)
		{
			// Max frequency in this record, before any weight is overwritten
			string max_tf = getMaxWeight(tokens).ToString(CultureInfo.InvariantCulture);
			foreach (string token in tokens.Keys)
			{
				if ( _repository != null )
				{
					double freq = _repository[token];
					// A word missing from the repository gets the repository's Min, so the 1 /
					// freq below never divides by zero.
					if ( freq == 0 )
					{
						freq = _repository.Min;
					}

					string tf = tokens.GetWeight(token).ToString(CultureInfo.InvariantCulture);
					// For example, freq 0.01 gives idf "100".
					string idf = ( (double) ( 1 / freq ) ).ToString(CultureInfo.InvariantCulture);
					
					// Calculate the weight
					double weight = calcWeight(tf, idf, max_tf);
					tokens.SetWeight(token, weight);
				}
				else
				{
					tokens.SetWeight(token, 1);
				}
			}
		}

		/// <summary>
		/// Evaluates the weighting formula and returns a double value
		/// </summary>
		/// <param name="tf">Term frequency</param>
		/// <param name="idf">with form 1 / freq</param>
		/// <param name="max_tf">Maximum term frequency</param>
		/// <returns></returns>
		private double calcWeight(string tf, string idf, string max_tf)
		{
			// Default weight is logarithmic
			string formula = _weightFormula;
			if ( String.IsNullOrEmpty ( formula ) )
			{
				formula = "log( tf + 1 ) * log( idf )";
			}
			// "max(tf)" must be replaced before "tf", which would otherwise break it into
			// "max(<number>)".
			formula = formula.Replace("max(tf)",max_tf);
			formula = formula.Replace("idf",idf);
			formula = formula.Replace("tf",tf);
			return Formula.Evaluate(formula);
		}

		/// <summary>
		/// Returns the maximum weight of all the tokens in the list
		/// </summary>
		/// <param name="tokens">TokeList object</param>
		/// <returns></returns>
		private double getMaxWeight( TokenList tokens)
		{
			// For an empty list, the result is Double.MinValue.
			double value = Double.MinValue;
			foreach (double weight in tokens.Values)
			{
				double tmp = weight;
				if (value < tmp)
				{
					value = tmp;
				}
			}
			return value;
		}

		/// <summary>
		/// Calculate the value of the divident formula
		/// </summary>
		/// <param name="scoreMax">Current dividend value</param>
		/// <param name="w1">w1</param>
		/// <param name="w2">w2</param>
		/// <param name="matchScore">score value match, the higher the less penalty</param>
		private double calcDividend( ref double scoreMax, double w1, double w2, double matchScore )
		{
			string formula = _dividendFormula;
			string aggregate = _dividendFormulaAggregate;
			// The formula may use matchScore to weigh approximate word matches below exact ones.
			double toGain = Formula.Evaluate(formula.Replace("w1", w1.ToString(CultureInfo.InvariantCulture)).Replace("w2", w2.ToString(CultureInfo.InvariantCulture)).Replace("matchScore", matchScore.ToString(CultureInfo.InvariantCulture)));
			if (aggregate == "SUM")
			{
				scoreMax += toGain;
			}
			else if (aggregate == "PRODUCT")
			{
				scoreMax *= toGain;
			}
			else
			{
				throw new ArgumentException("Aggregate function must be SUM or PRODUCT");
			}
			return toGain;
		}

		/// <summary>
		/// Calculate the value of the divisor formula
		/// </summary>
		/// <param name="divisor">Current divisor value</param>
		/// <param name="w">w</param>
		/// <returns></returns>
		private double calcDivisor(ref double divisor, double w)
		{
			string formula = _divisorFormula;
			string aggregate = _divisorFormulaAggregate2;
			// Every letter w in the formula is replaced, so the per-word formula must not contain
			// w except as the variable.
			double factor = Formula.Evaluate(formula.Replace("w", w.ToString(CultureInfo.InvariantCulture)));
			if (aggregate == "SUM")
			{
				divisor += factor;
			}
			else if (aggregate == "PRODUCT")
			{
				divisor *= factor;
			}
			else
			{
				throw new ArgumentException("Aggregate function must be SUM or PRODUCT");
			}
			return factor;
		}

		/// <summary>
		/// Applies a mathematical function e.g. sqrt on the value
		/// </summary>
		/// <param name="divisor">Double to apply function on</param>
		/// <param name="function">A formula compatible math function</param>
		/// <returns></returns>
		private double calcFunction(ref double divisor, string function )
		{
			// The function is applied as text, for example "SQRT(12.5)", so it must be a name
			// Formula accepts.
			divisor = Formula.Evaluate( function + "(" + divisor.ToString(CultureInfo.InvariantCulture) + ")");
			return divisor;
		}

		/// <summary>
		/// Performs an aggregation (SUM or PRODUCT) on two word values
		/// </summary>
		/// <param name="w1">Word 1 score</param>
		/// <param name="w2">Word 2 score</param>
		/// <param name="formulaAggregate">Action (+) for SUM and (*) for PRODUCT</param>
		/// <returns></returns>
		private double calcAggregate(double w1, double w2, string formulaAggregate)
		{
			// This combines the two per-record divisors using the first aggregate of
			// DivisorFormula.
			if (formulaAggregate == "SUM")
			{
				return w1 + w2;
			}
			else if (formulaAggregate == "PRODUCT")
			{
				return w1 * w2;
			}
			else
			{
				throw new ArgumentException("Aggregate function must be SUM or PRODUCT");
			}
		}

	}
	#endregion
}
