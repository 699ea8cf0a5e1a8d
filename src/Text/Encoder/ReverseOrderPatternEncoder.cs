using System;
using System.Collections;

namespace SolreNia.Text.Encoder
{
	/// <summary>
	/// Klasse zur Ermittlung des Reverse-Order-Key.
	/// </summary>
	public class ReverseOrderPatternEncoder : BasePatternEncoder
	{
		/// <summary>
		/// Ermittlung des Reverse-Order-Key eines übergebenen Strings
		/// </summary>
		/// <param name="text">Der zu kodierende String</param>
		/// <returns>der Reverse-Order-Key</returns>
		protected override string DoEncode( string text )
		{
			// Uppercases and reverses the character order, so "abc" gives "CBA".
			ArrayList gl = new ArrayList( text.ToUpper().ToCharArray() );
			gl.Reverse();
			return string.Concat( gl.ToArray() );
		}

	}
}
