/*
 * Encodes text through a 26-character table that gives each letter A to Z a code character; other
 * characters, including letters outside A to Z, are ignored. SoundexPhoneticExtendedEncoder adds
 * the code of every letter, while SoundexPhoneticEncoder keeps the first letter itself. In both, a
 * PhoneticCodeBuilder drops codes equal to the last one kept; then zeros are removed, the code is
 * cut to MaxLength and, if FillCode is set, padded with '0'.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SolreNia.Text.Encoder
{
    // http://de.wikipedia.org/wiki/Soundex
    public class SoundexPhoneticExtendedEncoder : BasePhoneticEncoder
    {
        // http://www.archives.gov/research_room/genealogy/census/soundex.html
        public const string US_English_Mapping = "0123012-02245501262301-2-2";

        private char[] _mapping;

        /// <summary>
        /// The no-argument constructor uses US_English_Mapping.
        /// </summary>
        public SoundexPhoneticExtendedEncoder()
            : this( US_English_Mapping )
        {
        }

        public SoundexPhoneticExtendedEncoder( string mapping )
            : this( mapping.ToCharArray() )
        {
        }

        public SoundexPhoneticExtendedEncoder( params char[] mapping )
        {
            // The table is indexed by letter position, so it must have exactly one entry per
            // letter.
            if ( mapping.Length != 26 )
                throw new ArgumentException( "Mapping list must contain exact 26 chars." );

            _mapping = mapping;
        }

        /// <summary>
        /// When set, codes shorter than MaxLength are padded with '0' after truncation; Fill does
        /// nothing when MaxLength is 0 or less.
        /// </summary>
        private bool _fillCode = true;
        public bool FillCode
        {
            get { return _fillCode; }
            set { _fillCode = value; }
        }

        public string Mapping
        {
            set
            {
                if ( value.Length != 26 )
                    throw new ArgumentException( "Mapping list must contain exact 26 chars." );

                _mapping = value.ToCharArray();
            }
            get
            {
                // Returns a new string, so callers cannot change the table through it.
                return new string( _mapping );
            }
        }

        protected override string DoEncode( string text )
        {
            PhoneticCodeBuilder code = new PhoneticCodeBuilder();

            foreach ( char chr in text )
            {
                // Index 0 is A and 25 is Z; anything outside that range, such as a lower-case
                // letter, is skipped.
                int index = (int) chr - (int) 'A';
                if ( index >= 0 && index < 26 )
                    OnAdd( ref code, chr, _mapping[ index ] );
            }

            // Nullen entfernen
            code.Remove( "0" );

            // max. Groesse einstellen
            code.MaxLength = MaxLength;

            if( _fillCode )
                code.Fill( '0' );

            return code.ToString();
        }

        /// <summary>
        /// A letter mapped to '-' adds nothing and leaves the builder's last code as it was, so
        /// equal codes on either side of it merge into one.
        /// </summary>
        protected virtual void OnAdd( ref PhoneticCodeBuilder code, char chr, char mapping )
        {
            if ( mapping != '-' )
                code.Add( mapping );
        }
    }

    public class SoundexPhoneticEncoder : SoundexPhoneticExtendedEncoder
    {
        public SoundexPhoneticEncoder()
        {
        }

        public SoundexPhoneticEncoder( string mapping )
            : base( mapping )
        {
        }

        public SoundexPhoneticEncoder( params char[] mapping )
            : base( mapping )
        {
        }

        protected override void OnAdd( ref PhoneticCodeBuilder code, char chr, char mapping )
        {
            // The first letter in A to Z goes in as the letter itself, and its code is then set as
            // LastChar, so a following letter with the same code is not added again.
            if ( code.Code == "" )
            {
                code.Add( chr );
                code.LastChar = mapping;
            }
            else
                if ( mapping != '-' )
                    code.Add( mapping );
        }
    }
}
