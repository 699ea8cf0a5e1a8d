using System;

namespace SolreNia.Text.Tokenizer
{
	/// <summary>
	///		Splits a text into tokens at every separator character; empty tokens are dropped
	/// </summary>
	[Serializable]
	public class GenericTokenizer : ITokenizer
	{
		private string _separators = " \t\r\n.,;:!?'\"()[]{}<>/\\";

		/// <summary>
		/// Characters that separate two tokens
		/// </summary>
		public string Separators
		{
			get{ return _separators; }
			set{ _separators = value; }
		}

		public string[] Tokenize( string text )
		{
			return text.Split( _separators.ToCharArray(), StringSplitOptions.RemoveEmptyEntries );
		}
	}
}
