/*
 * Counts decimal places in a number text after trimming trailing zeros, using '.' or else ',' as
 * separator; for example, "3.1400" becomes "3.14" and gives "2".
 */
using System;
using System.Text;

namespace SolreNia.Number.Encoder
{
	/// <summary>
	///		Count decimal places
	/// </summary>
	public class DecimalPlacesEncoder
	:	BaseNumberEncoder
	{
		protected override string DoEncode( string number )
		{
			int	decimalPlaces	=	0;

			number					=	number.TrimEnd( new Char[]{ '0' } );
			int	pos					=	number.IndexOf( '.' );

			if( pos < 0 )
				pos					=	number.IndexOf( ',' );

			if( pos >= 0 )
				decimalPlaces		=	number.Length - 1 - pos;

			return decimalPlaces.ToString();
		}
	}
}
