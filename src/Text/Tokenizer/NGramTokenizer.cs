using System;

namespace SolreNia.Text.Tokenizer
{
	/// <summary>
	///		Splits a text into its character n-grams
	/// </summary>
	[Serializable]
	public class NGramTokenizer : ITokenizer
	{
		private int _n = 3;

		/// <summary>
		/// Length of an n-gram
		/// </summary>
		public int N
		{
			get{ return _n; }
			set{ _n = value; }
		}

		public string[] Tokenize( string text )
		{
			// A text shorter than n is one token of its own
			if( text.Length <= _n )
				return new string[] { text };

			string[] tokens = new string[ text.Length - _n + 1 ];
			for( int i = 0; i < tokens.Length; i++ )
				tokens[ i ] = text.Substring( i, _n );
			return tokens;
		}

		public override string ToString()
		{
			return base.ToString() + " (" + _n + ")";
		}
	}
}
