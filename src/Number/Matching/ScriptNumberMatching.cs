using System;
using System.Data.SqlTypes;

namespace SolreNia.Number.Matching
{
	/// <summary>
	///		Number matching with script code for relative equality
	/// </summary>
	[Serializable]
	public class ScriptNumberMatching: BaseNumberMatching
	{
		private Compiler	_compiler;
		/// <summary>
		/// The default scores 1 minus the difference over the larger number: 80 and 100 give 0.8,
		/// and two zeros give 0.
		/// </summary>
		private	string		_sourceCode					=	@"			// Inputvariable: string number1, string number2
			//////////////////////

			double num1 = Convert.ToDouble( number1 );
			double num2 = Convert.ToDouble( number2 );

			if( Math.Max( num1, num2 ) == 0.0 )	return 0.0;

			return 1.0 - ( System.Math.Abs( num1 - num2 ) / Math.Max( num1, num2 ) );";
		/// <summary>
		/// The wrapper defines Quality.Number.Matching.Matching.Match, the name DoMatch invokes.
		/// </summary>
		private	readonly	string		_prefix	=	@"using System; namespace Quality.Number.Matching
{	class Matching	{		public static double Match( string number1, string number2 )		{
";

		private	readonly	string		_postfix	=	@"		}
	}
}
";

		/// <summary>
		/// Initializes a new instance of the <see cref="ScriptNumberMatching"/> class.
		/// </summary>
		public				ScriptNumberMatching()
		{
			_compiler				=	new Compiler();
			_compiler.SourceCode	=	_prefix + _sourceCode + _postfix;
		}

		/// <summary>
		/// Gets or sets the source code given by parameter of class.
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

		protected override double DoMatch( string text1, string text2 )
		{
			// The script must return a double, because the result is unboxed with a cast.
			return (double)_compiler.InvokeMethod( "Quality.Number.Matching.Matching", "Match", new object[] { text1, text2 } );
		}
	}
}
