/*
 * Supplies the script encoder base with a sample C# script body that writes X for each letter and
 * 9 for each digit and keeps all other characters, so "ab-12" gives "XX-99".
 */
using System;

namespace SolreNia.Text.Encoder
{
	/// <summary>
	/// Summary description for ScriptPatternEncoder.
	/// </summary>
	public class ScriptPatternEncoder : BaseScriptEncoder
	{
		private const string _sample =
@"			// Inputvariable: string text
			// Rückgabe:	  string 
			//////////////////////

			string code = """";

			text = text.ToUpper();

			foreach( char c in text )
			{
				if( char.IsLetter( c ) )
					code += 'X';
				else if( char.IsDigit( c ) )
					code += '9';
				else code += c
;			}

			return code;
";


		public ScriptPatternEncoder() : base( _sample )
		{}
	}
}
