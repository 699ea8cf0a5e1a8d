using System.Text;

namespace SolreNia.Number.Encoder
{
	public	class	ScriptNumberEncoder
	:	BaseNumberEncoder
	{
		private	Compiler	_compiler;
		/// <summary>
		/// The default script maps each digit to '9' and keeps other chars, so "A12-3" becomes
		/// "A99-9".
		/// </summary>
		private	string		_sourceCode					=	@"			// Inputvariable: number
			//////////////////////

			string code = """";

			foreach( char c in number )
			{
				if( char.IsDigit( c ) )
					code += '9';
				else code += c
;			}

			return code;
";
		/// <summary>
		/// The prefix and postfix wrap the script in the static method
		/// Quality.Number.Encoder.Encoder.Encode, the exact name DoEncode invokes.
		/// </summary>
		private	readonly	string		_prefix	=	@"using System; namespace Quality.Number.Encoder
{	class Encoder	{		public static string Encode( string number )		{";

		private	readonly	string		_postfix	=	@"		}	}}";

		/// <summary>
		/// Initializes a new instance of the <see cref="ScriptNumberEncoder"/> class.
		/// </summary>
		public	ScriptNumberEncoder()
		{
			_compiler				=	new Compiler();
			_compiler.SourceCode	=	_prefix + _sourceCode + _postfix;
		}

		/// <summary>
		/// Gets or sets the source code.
		/// </summary>
		/// <value>The source code.</value>
		public	string		SourceCode
		{
			get
			{
				return _sourceCode;
			}

			set
			{
				_sourceCode				=	value;
				// Every set rewraps the source, so the compiler always holds the full class.
				_compiler.SourceCode	=	_prefix + _sourceCode + _postfix;
			}
		}

		/// <summary>
		/// Gets the source code complete.
		/// </summary>
		/// <value>The source code complete.</value>
		public	string		SourceCodeComplete
		{
			get
			{
				return _compiler.SourceCode;
			}
		}

		/// <summary>
		/// Does the encode.
		/// </summary>
		/// <param name="number">The number.</param>
		/// <returns></returns>
		protected override string DoEncode( string number )
		{
			return (string)_compiler.InvokeMethod( "Quality.Number.Encoder.Encoder", "Encode", new object[] { number } );
		}
	}
}
