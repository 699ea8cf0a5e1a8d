using System;
using System.Collections;

namespace SolreNia.Text.Encoder
{
	/// <summary>
	/// Zerlegt den Text in seine einzelnen Charaktere, sortiert diese und fügt sie anschließend wieder zusammen.
	/// </summary>
	public class CharSortPatternEncoder : BasePatternEncoder
	{
		/// <summary>
		/// Bestimmt das die selben Charaktere nicht mehrfach in das Muster übernommen werden
		/// </summary>
		public bool IgnoreMultipleChar
		{
			get{ return _ignoreMultipleChar; }
			set{ _ignoreMultipleChar = value; }
		}

		/// <summary>
		/// Ueber diese Eigenschaft laesst sich einstellen, ob der eingegebene Text vorher in
		/// Grossbuchstaben umgewandelt werden soll.
		/// </summary>
		public bool UpperCase
		{
			get{ return _upperCase; }
			set{ _upperCase = value; }
		}


		/// <summary>
		/// kodiert den übergebenen Text mit der Methode CharSortPattern
		/// </summary>
		protected override string DoEncode(string text)
		{
			// With both options at their default of true, "Hello" gives "EHLO": uppercased,
			// repeated letters dropped, then sorted by character code.
			ArrayList charList = new ArrayList();
			string code = "";

			// Uppercasing before the duplicate check makes "a" and "A" count as the same
			// character.
			if( UpperCase )
				text = text.ToUpper();

			// Trennt den Text in die einzelnen Buchstaben auf
			foreach( char ch in text )
			{
				// Wenn Multiple Character nicht erlaubt sind, wird gegen die bereits vorhandenen Charaktere abgeglichen
				if( !_ignoreMultipleChar || !charList.Contains( ch ) )
					charList.Add( ch );
			}

			// Sortiert die Buchstaben nach ihrem Zeichencode
			charList.Sort();

			// verbindet die Zeichen zu einem String
			foreach( char c in charList )
				code += c.ToString();

			return code;
		}

		private bool _ignoreMultipleChar = true;
		private bool _upperCase = true;

	}
}
