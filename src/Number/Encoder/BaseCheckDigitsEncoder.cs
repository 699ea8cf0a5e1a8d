/*
 * Adds decoding to BaseNumberEncoder for check-digit encoders. Encode defers to the base loop,
 * which tokenizes the text and calls DoEncode on each token. Decode runs the same loop with
 * DoDecode instead. Subclasses must override DoEncode and DoDecode, because both throw
 * NotSupportedException here.
 */
using System;
using System.Text;

namespace SolreNia.Number.Encoder
{
	/// <summary>
	///		CheckDigits footer encoder abstract class
	/// </summary>
	public	abstract	class	BaseCheckDigitsEncoder
	:	BaseNumberEncoder
	,	ICheckDigitsEncoder
	{
		public override string Encode( string number )
		{
			number				=	base.Encode( number );

			return number;
		}

		public virtual string Decode( string number )
		{
			if( Tokenizer != null )
			{
				string[]	tokens	=	Tokenizer.Tokenize( number );

				for( int loop = 0; loop < tokens.Length; loop++ )
				{
					tokens[loop]	=	DoDecode( tokens[loop] ) ;

					// Each non-empty decoded token gets a trailing space before sorting and
					// joining, so tokenized output ends with a space and empty tokens disappear.
					if( tokens[loop].Length > 0 )
						tokens[loop]	+=	" ";
				}

				if( Sort )
					Array.Sort( tokens );

				number	=	String.Concat( tokens );
			}
			else
            {
				number	=	DoDecode( number );
			}

			return number;
		}

		/// <summary>
		/// Does the encode.
		/// </summary>
		/// <param name="number">The number.</param>
		/// <returns></returns>
		protected override string DoEncode( string number )
		{
			throw new NotSupportedException();
		}

		protected virtual string DoDecode( string number )
		{
			throw new NotSupportedException();
		}
	}
}
