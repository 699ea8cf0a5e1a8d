/*
 * Base for text similarity measures whose subclasses supply DoMatch for one pair of strings. Match
 * returns 0 when either text is null or empty. When a Tokenizer is set, Match combines scores from
 * token pairs; otherwise it hands the whole texts to DoMatch.
 */
using System;
using SolreNia.Text.Tokenizer;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Summary description for BaseTextMatching.
	/// </summary>
	[Serializable()]
	public abstract class BaseTextMatching : ITextMatching, IMatching
	{
		#region properties
		ITokenizer _tokenizer;
		#endregion
		#region implementation
		public ITokenizer Tokenizer { get { return _tokenizer; } set { _tokenizer = value; } }
		public virtual double Match( string text1, string text2 )
		{
			if( string.IsNullOrEmpty( text1 ) ) 
			{
				return 0;
			}
			if( string.IsNullOrEmpty( text2 ) ) 
			{
				return 0;
			}
			// Each key of the first text's token list is scored against its best key in the
			// second, stopping early at 1. The sum is divided by the larger token count. For
			// example, with an exact matcher, two tokens each and one identical pair give 1/2.
			if( _tokenizer != null ) 
			{
				TokenList tokenList1 = new TokenList( new string[][] { _tokenizer.Tokenize( text1 ) } );
				TokenList tokenList2 = new TokenList( new string[][] { _tokenizer.Tokenize( text2 ) } );
				double sum = 0;
				foreach( string t1 in tokenList1.Keys )
				{
					double max = 0;
					foreach( string t2 in tokenList2.Keys )
					{
						max = Math.Max( max, DoMatch( t1, t2 ) );
						if( max == 1 )
						{
							break;
						}
					}
					sum += max;
				}
				return sum / Math.Max( tokenList1.Count, tokenList2.Count );
			}
			return DoMatch( text1, text2 );
		}
		#endregion

		#region abstract
		protected abstract double DoMatch( string text1, string text2 );
		#endregion
		#region overrides
		public override string ToString()
		{
			string ret = base.ToString();
			if( _tokenizer != null )
			{
				ret += "\nTokenizer = " + _tokenizer.ToString();
			}
			return ret;
		}
		#endregion
	}
}
