using System;
using SolreNia.Text.Tokenizer;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Base of the token measures: they compare the token sets of the two texts.
	/// </summary>
	[Serializable()]
	public abstract class BaseTokenMatching : BaseTextMatching, ITokenMatching
	{
		#region properties
		ITokenizer _tokens = new GenericTokenizer();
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
			int intersection = 0;
			foreach( string token in tokenList1.Keys )
			{
				if( tokenList2.ContainsKey( token ) ) 
				{
					intersection += 1;
				}
			}
			return Match( tokenList1.Count, tokenList2.Count, intersection );
		}
		#endregion

		#region abstract
		/// <summary>
		/// Similarity of two token sets from their sizes and the size of their intersection
		/// </summary>
		public abstract double Match( int count1, int count2, int countIntersection );
		#endregion
	}
}
