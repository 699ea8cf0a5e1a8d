/*
 * Base for number encoders. Encode returns null or empty input unchanged. Otherwise it runs
 * DoEncode on the whole text, or on each token when a Tokenizer is set, optionally sorting the
 * encoded tokens before joining them. Subclasses supply DoEncode, which throws
 * NotSupportedException here.
 */
using System;
using System.Text;
using SolreNia.Text.Tokenizer;

namespace SolreNia.Number.Encoder
{
	public	abstract	class	BaseNumberEncoder
	:	INumberEncoder
	{
		private	ITokenizer	_tokenizer;

		/// <summary>
		/// Gets or sets the tokenizer.
		/// </summary>
		/// <value>The tokenizer.</value>
		public	ITokenizer	Tokenizer
		{
			get
			{
				return _tokenizer;
			}

			set
			{
				_tokenizer	=	value;
			}
		}

		private bool			_sort					=	false;

		public	bool			Sort
		{
			get
			{
				return _sort;
			}

			set
			{
				_sort	=	value;
			}
		}

		public virtual string Encode( string number )
		{
			if( number == null )
				return	null;

			if( number.Length <= 0 )
                return	number;

			if( _tokenizer != null )
			{
				string[]	tokens	=	_tokenizer.Tokenize( number );

				for( int loop = 0; loop < tokens.Length; loop++ )
				{
					tokens[loop]	=	DoEncode( tokens[loop] );

					// The space is appended before sorting, so each non-empty token, the last
					// included, ends with a space in the joined result.
					if( tokens[loop].Length > 0 )
						tokens[loop]	+=	" ";
				}

				// Sorting reorders the encoded tokens, which discards their order in the input.
				if( _sort )
					Array.Sort( tokens );

				number	=	String.Concat( tokens );
			}
			else
            {
				number	=	DoEncode( number );
			}

			return number;
		}

		protected virtual string DoEncode( string number )
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Starts from object's type name and appends the Sort flag, plus the Tokenizer when one is
		/// set.
		/// </summary>
		public	override	string	ToString()
		{
			string	result	=	base.ToString();

			result				+=  "\nSort = " + _sort.ToString();

			if( this._tokenizer != null )
				result			+=	"\nTokenizer =  " + _tokenizer.ToString();

			return result;
		}
	}
}
