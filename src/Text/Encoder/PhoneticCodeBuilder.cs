/*
 * Accumulates a phonetic code one character at a time for the encoders. It has an optional length
 * limit and an optional rule that drops a character equal to the last one remembered. Encoders add
 * codes and may strip characters with Remove, then set MaxLength to truncate and call Fill to pad,
 * before reading the result with ToString.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SolreNia.Text.Encoder
{
    public class PhoneticCodeBuilder
    {
        private string _code = "";

        /// <summary>
        /// 0 or less means no limit.
        /// </summary>
        private int _maxLength;
        private bool _distinct = true;

        /// <summary>
        /// The remembered character used for duplicate suppression; it starts as NUL and can be
        /// seeded through LastChar.
        /// </summary>
        private char _last;

        public PhoneticCodeBuilder()
        {
            _maxLength = 0;
        }

        public PhoneticCodeBuilder( int maxLength )
        {
            _maxLength = maxLength;
        }

        public bool Add( char chr )
        {
            // Once the code is full, further characters are ignored and true is returned.
            if ( IsFull )
                return true;

            if ( _distinct && chr == _last )
                return false;

            // '0' is added but not remembered, so it neither blocks a following '0' nor separates
            // repeats: adding 1, 0, 1 yields "10".
            if ( _distinct && chr != '0' )
                _last = chr;

            _code += chr;

            // Returns true when this character filled the code, so callers can stop early.
            return IsFull;
        }

        public bool Add( string chars )
        {
            // Stops at the first character that fills the code; characters dropped as duplicates
            // do not stop the loop.
            foreach ( char chr in chars )
                if ( Add( chr ) )
                    return true;

            return IsFull;
        }

        /// <summary>
        /// Leaves the remembered last character unchanged.
        /// </summary>
        public void Remove( string chars )
        {
            string code = "";
            foreach ( char chr in _code )
                if ( chars.IndexOf( chr ) < 0 )
                    code += chr;

            _code = code;
        }

        public void Fill( char chr )
        {
            // Pads only when a limit is set: "B6" with MaxLength 4 and fill character '0' becomes
            // "B600".
            if ( _maxLength > 0 && _code.Length < _maxLength )
                _code = _code.PadRight( _maxLength, chr );
        }

        public int MaxLength
        {
            set
            {
                // Setting a smaller limit truncates the code already built.
                _maxLength = value;

                // Auf neue Laenge beschraenken
                if ( _maxLength > 0 && _code.Length > _maxLength )
                    _code = _code.Remove( _maxLength );
            }
            get
            {
                return _maxLength;
            }
        }

        public bool Distinct
        {
            set { _distinct = value; }
            get { return _distinct; }
        }

        public bool IsFull
        {
            get { return _maxLength > 0 && _code.Length >= _maxLength; }
        }

        public char LastChar
        {
            set { _last = value; }
            get { return _last; }
        }

        public string Code
        {
            set { _code = value; }
            get { return _code; }
        }

        public override string ToString()
        {
            return _code;
        }
    }
}
