/*
 * Lets an encoder's logic be supplied as C# source at runtime. The given statements become the
 * body of a static Encode(string text) method of class Encoder in namespace Quality.Text.Encoder.
 * The wrapped source is handed to a Compiler, and DoEncode invokes that method by its full name
 * for each text.
 */
using System.Text;

namespace SolreNia.Text.Encoder
{
    public abstract class BaseScriptEncoder : BaseTextEncoder
    {
        private Compiler _compiler;
        private string _sourceCode;
        /// <summary>
        /// The namespace, class and method named here must match the names used in DoEncode; the
        /// supplied source gets its input in a parameter called text and must return a string.
        /// </summary>
        private string _prefix = "namespace Quality.Text.Encoder\n{\tclass Encoder\t{\t\tpublic static string Encode( string text )\t\t{";
        private readonly string _postfix = "\t\t}\t}}";

        public BaseScriptEncoder( string sourceCode )
        {
            _compiler = new Compiler();
            _sourceCode = sourceCode;
            _compiler.SourceCode = _prefix + _sourceCode + _postfix;
        }

        public string SourceCode
        {
            get { return _sourceCode; }
            set 
            {
                _sourceCode = value; 
                // Every change to SourceCode wraps it again and hands the whole source to the
                // compiler anew.
                _compiler.SourceCode = _prefix+_sourceCode+_postfix; 
            }
        }

        public string SourceCodeComplete
        {
            get { return _compiler.SourceCode; }
        }

        protected override string DoEncode( string text )
        {
            return (string) _compiler.InvokeMethod( "Quality.Text.Encoder.Encoder", "Encode", text );
        }
    }
}
