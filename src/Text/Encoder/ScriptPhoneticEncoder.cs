/*
 * Ready-made script encoder whose default source is compiled through BaseScriptEncoder. That
 * source upper-cases the text, removes the vowels A, E, I, O and U, and then collapses runs of the
 * same character, so HAMMER becomes HMMR and then HMR.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SolreNia.Text.Encoder
{
    public class ScriptPhoneticEncoder : BaseScriptEncoder
    {
        private const string _sample =
@"			// Name compress algorithm (Gill, L.; Methods for Automatic Record Matching...)
			// 
			// Inputvariable: text
			//////////////////////

			text = text.ToUpper();
			text = text.Replace( ""A"", """" );
			text = text.Replace( ""E"", """" );
			text = text.Replace( ""I"", """" );
			text = text.Replace( ""O"", """" );
			text = text.Replace( ""U"", """" );

			// doppelte Konsonanten entfernen
			for( int i=0; i<text.Length-1; i++)
			{
				if( text[ i+1 ] == text[ i ] )
					text = text.Remove( i--, 1 );
			}

			return text;
";

        /// <summary>
        /// The sample becomes the initial SourceCode; it can be replaced afterwards through that
        /// property.
        /// </summary>
        public ScriptPhoneticEncoder() : base(_sample) { }
    }
}
