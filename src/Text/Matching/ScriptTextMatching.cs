/*
 * Matches with a scoring body given as C# source. The body is wrapped in a fixed class frame and
 * handed to a Compiler, and DoMatch calls the resulting static Match method by name.
 */
using System;

namespace SolreNia.Text.Matching 
{
	/// <summary>
	/// Summary description for ScriptTextMatching.
	/// </summary>
	[Serializable()]
	public class ScriptTextMatching : BaseTextMatching
	{
		#region properties
		Compiler _compiler;
		/// <summary>
		/// The default body scores 1.0 when text2 occurs inside text1 and 0.0 otherwise.
		/// </summary>
		string _sourceCode = 
			"\t\t\t// Inputvariable: text1 und text2\n" + 
			"\t\t\t/////////////////////////////////\n\n" + 
			"\t\t\tif( text1.IndexOf( text2 ) >= 0 )\n" + 
			"\t\t\t\treturn 1.0;\n\n" + 
			"\t\t\treturn 0.0;\n";
		/// <summary>
		/// The namespace and class here must stay in step with the type name passed to InvokeMethod
		/// in DoMatch.
		/// </summary>
		readonly string _prefix = 
			"namespace Quality.Text.Matching\n" + 
			"{\tclass Matching\t{" +
			"\t\tpublic static double Match( string text1, string text2 )" +
			"\t\t{";
		readonly string _postfix = 
			"\t\t}" +
			"\t}}";
		#endregion
		#region constructors
		public ScriptTextMatching()
		{
			_compiler = new Compiler();
			_compiler.SourceCode = _prefix + _sourceCode + _postfix;
		}
		#endregion
		#region properties
		public string SourceCode 
		{ 
			get { return _sourceCode; } 
			set 
			{ 
				_sourceCode = value;
				// Every change to the body rebuilds the complete source.
				_compiler.SourceCode = _prefix + _sourceCode + _postfix;
			} 
		}
		public string SourceCodeComplete { get { return _compiler.SourceCode; } }
		#endregion
		#region implementation
		protected override double DoMatch( string text1, string text2 )
		{
			// The script must return a double, since the result is unboxed to one.
			return (double)_compiler.InvokeMethod( "Quality.Text.Matching.Matching", "Match", new object[] { text1, text2 } );
		}
		#endregion
	}
}
