/*
 * Appends and checks a Verhoeff check digit. DoEncode folds the digits from right to left through
 * the D5 multiplication and position permutation tables, then appends the inverse of the result.
 * DoDecode re-encodes all but the last character and compares the two strings. Bad input comes
 * back as message text, not as an exception.
 */
using System;
using System.Text;

namespace SolreNia.Number.Encoder
{
	/// <summary>
	///		Verhoeff check digit footer encoder (dihedral group D5)
	/// </summary>
	public	class	VerhoeffCheckDigitsEncoder
	:	BaseCheckDigitsEncoder
	{
		private	static	readonly	int[,]	_multiplication	=	{
			{ 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, { 1, 2, 3, 4, 0, 6, 7, 8, 9, 5 },
			{ 2, 3, 4, 0, 1, 7, 8, 9, 5, 6 }, { 3, 4, 0, 1, 2, 8, 9, 5, 6, 7 },
			{ 4, 0, 1, 2, 3, 9, 5, 6, 7, 8 }, { 5, 9, 8, 7, 6, 0, 4, 3, 2, 1 },
			{ 6, 5, 9, 8, 7, 1, 0, 4, 3, 2 }, { 7, 6, 5, 9, 8, 2, 1, 0, 4, 3 },
			{ 8, 7, 6, 5, 9, 3, 2, 1, 0, 4 }, { 9, 8, 7, 6, 5, 4, 3, 2, 1, 0 } };

		private	static	readonly	int[,]	_permutation	=	{
			{ 0, 1, 2, 3, 4, 5, 6, 7, 8, 9 }, { 1, 5, 7, 6, 2, 8, 3, 0, 9, 4 },
			{ 5, 8, 0, 3, 7, 9, 6, 1, 4, 2 }, { 8, 9, 1, 6, 0, 4, 3, 5, 2, 7 },
			{ 9, 4, 5, 3, 1, 2, 7, 6, 8, 0 }, { 4, 2, 8, 6, 5, 7, 3, 9, 1, 0 },
			{ 2, 7, 9, 3, 8, 0, 6, 4, 1, 5 }, { 7, 0, 4, 6, 9, 1, 3, 2, 5, 8 } };

		private	static	readonly	int[]	_inverse		=	{ 0, 4, 3, 2, 1, 5, 6, 7, 8, 9 };

		protected override string DoEncode( string number )
		{
			if( String.IsNullOrEmpty( number ) )
				return number;

			foreach( char item in number )
			{
				if( !Char.IsDigit( item ) )
					return "Input for CheckDigits must be numeric";
			}

			int	check	=	0;

			// digits from the right, the check digit has position 0
			for( int loop = 0; loop < number.Length; loop++ )
			{
				// Position i from the right uses permutation row (i + 1) mod 8, because the check
				// digit will take position 0. For "236", the 6 uses row 1, the 3 row 2 and the 2
				// row 3.
				check	=	_multiplication[check, _permutation[( loop + 1 ) % 8, number[number.Length - loop - 1] - '0']];
			}

			// Appending the inverse makes a fold over the full number, check digit included, end
			// at 0.
			return	number + _inverse[check].ToString();
		}

		protected override string DoDecode( string number )
		{
			if( String.IsNullOrEmpty( number ) )
				return	number;

			// A match returns the number without its check digit. A mismatch returns the message
			// with the digit that re-encoding produced.
			string	source	=	DoEncode( number.Substring( 0, number.Length - 1 ) );

			if( source != number )
				return "Number " + number + " is not correct, wrong check digit. Maybe the check digit is " + source.Substring( source.Length - 1 );

			return number.Substring( 0, number.Length - 1 );
		}
	}
}
