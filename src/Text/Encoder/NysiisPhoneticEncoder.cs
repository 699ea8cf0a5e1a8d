/*
 * Builds a name code from upper-case text through a fixed series of prefix, suffix and infix
 * rewrites, each of which sees the output of the one before. The original first letter opens the
 * code. The rewritten rest is appended in the builder's distinct mode, so adjacent repeats
 * collapse, and the builder stops at MaxLength. For example, SMITH is rewritten to SNATH and, with
 * MaxLength 4, coded as SNAT.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SolreNia.Text.Encoder
{
    public class NysiisPhoneticEncoder : BasePhoneticEncoder
    {
        protected override string DoEncode( string text )
        {
            PhoneticCodeBuilder code = new PhoneticCodeBuilder( MaxLength );
            // Distinct is off while the first letter goes in, so that letter is added as it
            // stands.
            code.Distinct = false;

            text = text.Replace( " ", "" );
            // Trailing S and Z are removed first; a text made only of these letters ends up empty
            // and returns "".
            text = text.TrimEnd( 'S', 'Z' );
            if ( text == "" )
                return text;

            if ( text.StartsWith( "MAC" ) )
                text = "MC" + text.Substring( 3 );
            if ( text.StartsWith( "PF" ) )
                text = "F" + text.Substring( 2 );

            if ( text.EndsWith( "IX" ) )
                text = text.Remove( text.Length - 2 ) + "IC";
            if ( text.EndsWith( "EX" ) )
                text = text.Remove( text.Length - 2 ) + "EC";
            if ( text.EndsWith( "YE" ) || text.EndsWith( "EE" ) || text.EndsWith( "IE" ) )
                text = text.Remove( text.Length - 2 ) + "Y";
            if ( text.EndsWith( "DT" ) || text.EndsWith( "RT" ) || text.EndsWith( "RD" ) || text.EndsWith( "NT" ) || text.EndsWith( "ND" ) )
                text = text.Remove( text.Length - 2 ) + "D";

            if ( text.Length >= 2 )
                text = text.Substring( 0, 2 ) + text.Substring( 2 ).Replace( "EV", "EF" );

            // The first code letter is taken here: after the prefix and suffix rules, but before
            // the vowels are merged into A.
            code.Add( text[ 0 ] );

            // From here on every vowel is A, so the later AW, AH, HA and AY rules cover all
            // vowels.
            text = text.Replace( 'E', 'A' );
            text = text.Replace( 'I', 'A' );
            text = text.Replace( 'O', 'A' );
            text = text.Replace( 'U', 'A' );

            text = text.Replace( "AW", "A" );
            text = text.Replace( "GHT", "GT" );
            text = text.Replace( "DG", "G" );
            text = text.Replace( "PH", "F" );

            text = text.Replace( "AH", "A" );

            if ( text.Length >= 2 )
                text = text.Substring( 0, 2 ) + text.Substring( 2 ).Replace( "HA", "A" );

            text = text.Replace( "AH", "A" );

            text = text.Replace( "KN", "N" );
            text = text.Replace( "K", "C" );

            text = text[ 0 ] + text.Substring( 1 ).Replace( "M", "N" );
            text = text[ 0 ] + text.Substring( 1 ).Replace( "Q", "G" );

            text = text.Replace( "SH", "S" );
            text = text.Replace( "SCH", "S" );

            text = text.Replace( "YW", "Y" );

            // Y becomes A except as the first or last character.
            if ( text.Length >= 2 )
                text = text[ 0 ] + text.Substring( 1, text.Length - 2 ).Replace( "Y", "A" ) + text[ text.Length - 1 ];

            text = text.Replace( "WR", "R" );

            text = text[ 0 ] + text.Substring( 1 ).Replace( "Z", "S" );

            // A final AY loses its A, leaving Y.
            if ( text.EndsWith( "AY" ) )
                text = text.Remove( text.Length - 2, 1 );

            // Trailing vowels are trimmed, but the first character is kept even when it is a
            // vowel.
            text = text.Substring( 0, 1 ) + text.Substring( 1 ).TrimEnd( 'A', 'E', 'I', 'O', 'U' );

            if ( text != "" )
            {
                code.Distinct = true;
                // Seeding LastChar with the rewritten first letter keeps the rest from repeating
                // it: if the rest begins with that letter, the letter is dropped.
                code.LastChar = text[ 0 ];
                code.Add( text.Substring( 1 ) );
            }

            return code.ToString();
        }
    }
}
