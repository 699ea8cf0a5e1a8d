/*
 * Turns upper-case text into a digit code in which similar-sounding letters share a digit.
 * DoEncode walks the text once, looking one character back and one ahead, and feeds codes into a
 * PhoneticCodeBuilder whose distinct mode drops a code equal to the last one kept. Vowels other
 * than a leading one go in as the letters themselves, so they separate repeated codes; they are
 * then stripped out and the result is cut to MaxLength. For example, MEIER becomes 6EIE7 in the
 * builder and 67 once the vowels are removed.
 */
using System.Collections.Generic;
using System.Text;

namespace SolreNia.Text.Encoder
{
    public class ColognePhoneticEncoder : BasePhoneticEncoder
    {

        protected override string DoEncode( string text )
        {
            PhoneticCodeBuilder code = new PhoneticCodeBuilder();

            // A last of 0 marks the start, so prev is 0 for the first character.
            char last = (char)0;
            int i = 0;
            while ( i < text.Length )
            {
                char prev = last;
                last = text[ i++ ];
                // next is 0 past the end. Characters consumed by i++ in the cases below never
                // become last, so the next character's prev is the one before the consumed
                // character.
                char next = i < text.Length ? text[ i ] : (char)0;

                switch ( last )
                {
                    // AEIOU
                    case 'A':
                    case 'E':
                    case 'I':
                    case 'O':
                    case 'U':
                        // A leading vowel becomes '0', which the builder does not remember as its
                        // last code; later vowels go in as letters and are removed at the end.
                        if ( prev == (char)0 )
                            code.Add( '0' );
                        else
                            code.Add( last );
                        break;

                    // JY
                    case 'J':
                    case 'Y':
                        // J and Y count only at the start; elsewhere they add nothing and leave
                        // the builder's last code unchanged, so equal codes on either side of them
                        // merge.
                        if ( prev == (char)0 )
                            code.Add( '0' );
                        break;

                    // B
                    case 'B':
                        code.Add( '1' );
                        break;

                    // PH
                    case 'P':
                        // PH counts as one sound: '3' is added and the H is consumed.
                        if ( next == 'H' )
                        {
                            code.Add( '3' );
                            i++;
                        }
                        else
                            code.Add( '1' );
                        break;

                    // DTCZS
                    case 'D':
                    case 'T':
                        // D or T before C, S or Z gives '8' and consumes that following letter;
                        // otherwise it gives '2'.
                        switch ( next )
                        {
                            case 'C':
                            case 'S':
                            case 'Z':
                                code.Add( '8' );
                                i++;
                                break;

                            default:
                                code.Add( '2' );
                                break;
                        }
                        break;

                    // FWV
                    case 'F':
                    case 'V':
                    case 'W':
                        code.Add( '3' );
                        break;

                    // QGK
                    case 'G':
                    case 'K':
                    case 'Q':
                        code.Add( '4' );
                        break;

                    // X
                    case 'X':
                        // After C, K or Q an X gives '8'; elsewhere it adds the two codes 4 and 8
                        // through the string overload.
                        switch ( prev )
                        {
                            case 'C':
                            case 'K':
                            case 'Q':
                                code.Add( '8' );
                                break;

                            default:
                                code.Add( "48" );
                                break;
                        }
                        break;

                    // L
                    case 'L':
                        code.Add( '5' );
                        break;

                    // NM
                    case 'M':
                    case 'N':
                        code.Add( '6' );
                        break;

                    // R
                    case 'R':
                        code.Add( '7' );
                        break;

                    // CSZ
                    case 'S':
                    case 'Z':
                        code.Add( '8' );
                        // An S or Z followed by C consumes the C, so SC yields a single '8'.
                        if ( next == 'C' )
                            i++;
                        break;

                    // C
                    case 'C':
                        // C is hard ('4') before H, A, K, O, Q, U or X.
                        switch ( next )
                        {
                            case 'H':
                            case 'A':
                            case 'K':
                            case 'O':
                            case 'Q':
                            case 'U':
                            case 'X':
                                code.Add( '4' );
                                break;

                            // Otherwise C is soft ('8'), except at the very start before L or R,
                            // where it gives '4'. Letters that no case handles, such as H, add
                            // nothing.
                            default:
                                // CLR
                                if ( prev == (char)0 && ( next == 'L' || next == 'R' ) )
                                    code.Add( '4' );
                                else
                                    code.Add( '8' );
                                break;
                        }
                        break;
                }
            }

            // Remove AEIOU
            code.Remove( "AEIOU" );

            // Set code length limit
            code.MaxLength = MaxLength;

            // If MaxLength is 0 or less the builder does not truncate, so the full code is
            // returned.
            return code.ToString();
        }
    }
}
