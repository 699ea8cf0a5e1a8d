using System;
using SolreNia.Text.Tokenizer;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Soft TF-IDF of two texts, as SoftTFIDFDetector computes it per record: every token weighs
	/// 1 / |tokens| ^ (1/2); a token of the first text adds its weight times the weight of the most similar
	/// token of the second text times their similarity, if that reaches 0.8.
	/// </summary>
	[Serializable()]
	public class SoftTFIDFApproximateMatching : BaseTextMatching
	{
		#region properties
		ITokenizer _tokens = new GenericTokenizer();
		ITextMatching _comparator = new JaroWinklerApproximateMatching();
		double _scoreMatch = 0.8;
		#endregion
		#region implementation
		protected override double DoMatch( string text1, string text2 ) 
		{
			TokenList tokenList1 = new TokenList( _tokens.Tokenize( text1 ) );
			TokenList tokenList2 = new TokenList( _tokens.Tokenize( text2 ) );
			if( tokenList1.Count == 0 || tokenList2.Count == 0 ) 
			{
				return 0;
			}
			double weight = 1 / Math.Sqrt( tokenList1.Count ) / Math.Sqrt( tokenList2.Count );
			double similarity = 0;
			foreach( string t1 in tokenList1.Keys )
			{
				double score = 0;
				foreach( string t2 in tokenList2.Keys )
				{
					score = Math.Max( score, _comparator.Match( t1, t2 ) );
				}
				if( score >= _scoreMatch ) 
				{
					similarity += weight * score;
				}
			}
			return Math.Min( 1, similarity );
		}
		#endregion
	}
}
