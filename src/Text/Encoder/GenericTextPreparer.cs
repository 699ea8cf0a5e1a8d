/*
 * Filters or maps text character by character according to four options: drop blanks, drop control
 * characters, upper-case, and drop a given set of characters. Every setter recomputes _process,
 * and DoEncode returns the text untouched when no option is active.
 */
using System;
using System.Linq;
using System.Text;

namespace SolreNia.Text.Encoder
{
    public class GenericTextPreparer : BaseTextPreparer
    {
        bool _ignoreCase = false;
        bool _ignoreBlank = false;
        /// <summary>
        /// Control characters are dropped by default, so a new instance already processes text.
        /// </summary>
        bool _ignoreNotPrintable = true;
        string _ignoreChars = "";

        bool _process = true;

        public bool IgnoreCase 
        {
            get { return _ignoreCase; }
            set 
            { 
                _ignoreCase=value; 
                _process=_ignoreCase || _ignoreBlank || _ignoreNotPrintable || _ignoreChars.Length>0; 
            }
        }

        public bool IgnoreBlank
        {
            get { return _ignoreBlank; }
            set 
            { 
                _ignoreBlank=value; 
                _process=_ignoreCase || _ignoreBlank || _ignoreNotPrintable || _ignoreChars.Length>0; 
            }
        }

        public bool IgnoreNotPrintable
        {
            get { return _ignoreNotPrintable; }
            set 
            { 
                _ignoreNotPrintable=value; 
                _process=_ignoreCase || _ignoreBlank || _ignoreNotPrintable || _ignoreChars.Length>0; 
            }
        }

        public string IgnoreChars
        {
            get { return _ignoreChars; }
            set 
            { 
                // Null is stored as "", so the IndexOf call in MapChar needs no null check.
                _ignoreChars=value!=null?value:""; 
                _process=_ignoreCase || _ignoreBlank || _ignoreNotPrintable || _ignoreChars.Length>0; 
            }
        }

        protected override string DoEncode( string text )
        {
            if( !_process )
                return text;

            StringBuilder sb = new StringBuilder();

            foreach( char chr in text )
            {
                char c = MapChar( chr );

                // The NUL character is the drop marker, so a NUL in the input is dropped as well,
                // whatever the options.
                if( c > 0 )
                    sb.Append( c );
            }

            return sb.ToString();
        }

        private char MapChar( char chr )
        {
            // Only space and tab count as blanks; line breaks fall under IgnoreNotPrintable, which
            // covers codes below 32.
            if( _ignoreBlank && ( chr == ' ' || chr == '\t' ) )
                return (char)0;

            if( _ignoreNotPrintable && chr >= 0 && chr < ' ' )
                return (char)0;

            char c = _ignoreCase ? Char.ToUpper( chr ) : chr;

            // This check runs after upper-casing, so with IgnoreCase on, an ignored letter must be
            // given in upper case: with IgnoreChars "a", an input 'a' has become 'A' and is kept.
            if( _ignoreChars.IndexOf( c ) >= 0 )
                return (char)0;

            return c;
        }
    }
}
