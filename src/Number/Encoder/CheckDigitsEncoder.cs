/*
 * Computes and verifies a weighted modulo check digit appended to a digit string. DoEncode
 * multiplies each digit by its weight, optionally passes each product through
 * NumberTools.SumOfDigits, and sums the results. It then appends Modulo minus the remainder,
 * replaced by a Mappings entry when one matches. DoDecode recomputes the check over all but the
 * last character and strips that character when it matches. If no weights are set, the first call
 * fixes the code length from its input with all weights 1. Failures come back as message strings
 * instead of exceptions.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SolreNia.Number.Encoder
{
	/// <summary>
	///		CheckDigits footer encoder
	/// </summary>
	public	class	CheckDigitsEncoder
	:	BaseCheckDigitsEncoder
	{
		private	int			_modulo				=	0;
		private	string		_weights;
		private	string		_mappings			=	null;
		private	bool		_sumOfDigits		=	false;

		/// <summary>
		/// Required number of digits in a code: taken from the weight count, or from the first
		/// input when no weights are set, and kept afterwards.
		/// </summary>
		private	int		_codeLength				=	0;
		private	int[]	_weightList;
		private	string[]	_mappingList		=	null;

		/// <summary>
		/// Gets or sets the modulo.
		/// </summary>
		/// <value>The modulo.</value>
		public	int				Modulo
		{
			get
			{
				return _modulo;
			}

			set
			{
				_modulo		=	value;
			}
		}

		/// <summary>
		/// Gets or sets the weights.
		/// </summary>
		/// <value>The weights.</value>
		public	string				Weights
		{
			get
			{
				return _weights;
			}
			
			set
			{ 
				_weights	=	value;

				// Weights are pipe-separated integers such as "1|3|1", parsed with Int32.Parse;
				// the number of weights becomes the required code length.
				string[]	_list	=	_weights.Split( new Char[] { '|' } );

				_weightList			=	new Int32[_list.GetUpperBound( 0 ) + 1];
				for( Int32 loop = 0; loop <= _list.GetUpperBound( 0 ); loop++ )
				{
					_weightList[loop]	=	Int32.Parse( _list[loop] );
				}
				_codeLength			=	_list.GetUpperBound(0) + 1;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [sum of digits].
		/// </summary>
		/// <value><c>true</c> if [sum of digits]; otherwise, <c>false</c>.</value>
		public			bool	SumOfDigits
		{
			get
			{
				return _sumOfDigits;
			}

			set
			{
				_sumOfDigits	=	value;
			}
		}

		/// <summary>
		/// Gets or sets the mappings for check digits.
		/// Normally two chars are meaningfull
		/// </summary>
		/// <value>The mappings.</value>
				public			string	Mappings
		{
			get
			{
				return _mappings;
			}

			set
			{
				_mappings		=	value;

				if( _mappings == null )
				{
					_mappingList	=	null;
					return;
				}

				// Mappings are pipe-separated from:to pairs such as "10:X", compared as text
				// against the computed check digit.
				_mappingList	=	_mappings.Split( new Char[] { '|' } );
			}
		}

		protected override string DoEncode( string number )
		{
			if( String.IsNullOrEmpty( number ) )
				return number;

			// With no weights yet, the first input fixes the length: a five-digit number gets
			// weights "1|1|1|1|1", and later inputs must have five digits too.
			if( _codeLength == 0 )
			{
				string	weights	=	String.Empty;

				for( int loop = 0; loop < number.Length; loop++ )
				{
					weights	+=	"1|";
				}
				weights	=	weights.Remove( weights.Length - 1 );
				Weights	=	weights;
				_codeLength	=	number.Length;
			}

			/// Check for default paramters
			if( Modulo == 0 )
			{
				Modulo		=	10;
				Mappings	=	"10:X";
			}

			// Both shorter and longer input return this message string instead of a code.
			if( number.Length != _codeLength )
				return	"Text for CheckDigits too long, max. " + _codeLength.ToString();

			Int32	sum				=	0;

			foreach( char item in number )
			{
				if( !Char.IsNumber( item ) )
					return "Input for CheckDigits must be numeric";
			}

			for( Int32 loop = 0; loop < _codeLength; loop++ )
			{
				// Subtracting 48 turns an ASCII digit into its value, so '7' becomes 7.
				Int32 num	=	number[loop] - 48;

				num			*=	_weightList[loop];

				if( _sumOfDigits )
				{
					// The weighted product goes through NumberTools.SumOfDigits before it is added
					// to the sum.
					num		=	NumberTools.SumOfDigits( num );
				}

				sum			+=	num;
			}

			string	checkDigit;

			// Example: digits 1,2,3 with weights 1|3|1 sum to 1+6+3=10, and 10%10 is 0, so the
			// check digit is "0". A sum of 13 would give 10-3=7.
			if( ( Modulo - ( sum % Modulo ) ) == Modulo )
			{
				checkDigit	=	"0";
			}
			else
			{
				Int32	diff	=	Modulo - (Int32)( sum % Modulo );
				checkDigit		=	diff.ToString();
			}

			// Only the first pair whose left side equals the check digit text applies; with Modulo
			// 11, for example, a difference of 10 becomes X under "10:X".
			if( _mappingList != null )
			{
				foreach( string map in _mappingList )
				{
					string[]	mappingSingle	=	map.Split( new Char[] { ':' } );

					if( mappingSingle[0] == checkDigit )
					{
						checkDigit				=	mappingSingle[1];
						break;
					}
				}
			}

			return	number + checkDigit;
		}

		protected override string DoDecode( string number )
		{
			if( number == null )
				return	null;

			// With no weights yet, the input minus its last character sets the code length, and
			// all weights are 1.
			if( _codeLength == 0 )
			{
				_codeLength = number.Length - 1;
				String	_codeList	=	String.Empty;
				for( Int32 loop = 0; loop < _codeLength; loop++ )
				{
					_codeList	+=	"1|";
				}
				_codeList	=	_codeList.Remove( _codeList.Length - 1 );
				Weights		=	_codeList;
			}

			// Decoding expects exactly the code length plus one check character.
			if( number.Length != _codeLength + 1 )
				return	"Number " + number + " for CheckDigits too long, max. " + _codeLength.ToString();

			// The payload is re-encoded and compared as a whole string, so the check character
			// must match exactly, including any mapped text.
			string	source	=	DoEncode( number.Substring( 0, _codeLength ) );

			if( source != number )
				return "Number " + number + " is not correct, wrong check digit. Maybe the check digit is " + getDiff( source, number );

			// On success only the check character is removed, so with weights 1|3|1 the input
			// "1230" decodes to "123".
			number		=	number.Substring( 0, _codeLength );

			return number;
		}

		public			override	string	ToString()
		{
			string	result	=	base.ToString();

			result			+=	"\nModulo = " + _modulo + "\nWeights = " + _weights;

			return result;
		}

		/// <summary>
		/// Walks both strings from the end, collecting calculated characters until the first
		/// position where they agree. For example, calculated "1230" against original "1237" gives
		/// "0".
		/// </summary>
		private string getDiff( string calculated, string original )
		{
			string result = "";

			for( int loop = original.Length - 1; loop >= 0; loop-- )
			{
				if( calculated[loop] == original[loop] )
					break;

				result	+=	calculated[loop];
			}

			return result;
		}
	}
}
