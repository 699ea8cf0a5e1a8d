/*
 * Shared Encode pipeline for phonetic encoders: it normalizes the input, then hands the text to
 * the subclass's DoEncode, either whole or token by token. MaxLength, with a default of 4, is the
 * code length that subclasses read when they build their codes.
 */
using System;
using System.Linq;
using System.Text;

namespace SolreNia.Text.Encoder
{
    public abstract class BasePhoneticEncoder : BaseTextEncoder, IPhoneticEncoder
    {
        private int _maxLength = 4;

        public int MaxLength
        {
            get { return _maxLength; }
            set { _maxLength = value; }
        }

        public override string Encode( string text )
        {
            if ( text == null )
                return null;

            text = text.Trim();

            if ( text == "" )
                return text;

            // Erst alles Grossschreiben
            text = text.ToUpper();

            // With a Tokenizer each token is encoded on its own, and each non-empty code gets a
            // trailing space, so two tokens give "C1 C2 " while a token with an empty code adds
            // nothing.
            if ( Tokenizer != null )
            {
                // Aufteilen in End-Tokens
                string[] tokens = Tokenizer.Tokenize( text );

                for ( int i = 0; i < tokens.Length; i++ )
                {
                    tokens[ i ] = DoEncode( tokens[ i ] );

                    if ( tokens[ i ].Length > 0 )
                        tokens[ i ] += " ";
                }

                // Sortieren
                if ( Sort )
                    Array.Sort( tokens );

                // Re-Aggregieren
                text = string.Concat( tokens );
            }
            else
                text = DoEncode( text );

            return text;
        }

        public override string ToString()
        {
            string value = base.ToString();

            // The default length is left out of the display name; MaxLength 6, for example,
            // appends " (6)".
            if ( _maxLength != 4 )
                value += " (" + _maxLength + ")";

            return value;
        }
    }
}
