/*
 * Encodes text by replacing each character on its own and joining the pieces. BasePatternEncoder
 * splits the string into characters and calls the per-character DoEncode, which by default returns
 * the character unchanged. SimplePatternEncoder overrides it to replace lower-case letters,
 * upper-case letters, digits and other characters with configurable strings, so "Ab-12" becomes
 * "Aa*99" with the defaults.
 */
using System;
using System.Linq;
using System.Text;

namespace SolreNia.Text.Encoder
{
    public abstract class BasePatternEncoder : BaseTextEncoder, IPatternEncoder
    {
        protected override string DoEncode( string text )
        {
            StringBuilder sb = new StringBuilder();

            foreach ( char chr in text )
            {
                sb.Append(DoEncode(chr));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Subclasses override this; the result may have any length, so one character can grow or
        /// vanish.
        /// </summary>
        protected virtual string DoEncode( char chr )
        {
            return chr.ToString();
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }

    public class SimplePatternEncoder : BasePatternEncoder
    {
        private string _lowerLetter = "a";
        private string _upperLetter = "A";
        private string _digit = "9";
        private string _other = "*";

        public string LowerLetter
        {
            // A null or empty replacement drops characters of that class from the result.
            set { _lowerLetter = value; }
            get { return _lowerLetter; }
        }

        public string UpperLetter
        {
            set { _upperLetter = value; }
            get { return _upperLetter; }
        }

        public string Digit
        {
            set { _digit = value; }
            get { return _digit; }
        }

        public string Other
        {
            set { _other = value; }
            get { return _other; }
        }

        protected override string DoEncode( char chr )
        {
            // Classification uses Char.IsLower, IsUpper and IsDigit, so letters such as 'ä' count
            // as lower case. An empty or null Other keeps other characters as they are, so "Ab-12"
            // then becomes "Aa-99".
            if ( Char.IsLower( chr ) )
                return _lowerLetter;
            else if ( Char.IsUpper( chr ) )
                return _upperLetter;
            else if ( Char.IsDigit( chr ) )
                return _digit;
            else if ( String.IsNullOrEmpty( _other ) )
                return chr.ToString();
            else
                return _other;
        }
    }
}
