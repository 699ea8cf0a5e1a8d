/*
 * Script-based encoder whose default source returns the text upper-cased; other logic can be
 * supplied through SourceCode.
 */
using System;
using System.Text;

namespace SolreNia.Text.Encoder
{
    public class ScriptPreparerEncoder : BaseScriptEncoder
    {
        private const string _sample =
@"			// Inputvariable: text
			//////////////////////

			return text.ToUpper();
";

        public ScriptPreparerEncoder() : base(_sample) { }

    }
}
