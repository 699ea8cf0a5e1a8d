/*
 * Builds two phonetic keys for a name, a primary and an alternate. It walks the trimmed,
 * upper-cased text with an index i and chooses codes for each letter from the letters around it.
 * Each branch appends to both keys through add, which writes the _code and _alternateCode fields,
 * and then moves i past the letters it consumed. The fields are reset inside DoEncode, so
 * AlternateCode reads the alternate of the latest call while DoEncode returns only the primary.
 * isVowel and the TextTools position checks let the rules look before and after i.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace SolreNia.Text.Encoder
{
    public class DoubleMetaphonePhoneticEncoder : BasePhoneticEncoder
    {

        /// <summary>
        /// Primary key under construction. It is reset at the start of each encode and grows only
        /// through add.
        /// </summary>
        private string _code;
        /// <summary>
        /// Alternate key, kept in step with _code by add. add appends the same text to both keys
        /// unless a second code is given.
        /// </summary>
        private string _alternateCode;

        /// <summary>
        /// Alternate key from the last call that got past the empty checks, already truncated to
        /// MaxLength. It is null until such a call has run.
        /// </summary>
        public string AlternateCode
        {
            get { return _alternateCode;}
        }
        

        /// <summary>
        /// Null and empty text come back unchanged, and whitespace-only text comes back as "". All
        /// of these return before the keys are reset, so AlternateCode still holds the previous
        /// result.
        /// </summary>
        protected override string DoEncode(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            // Trimming first means the start-of-name and end-of-name rules below see the first and
            // last real letters, not surrounding spaces.
            text = text.Trim();
            if (text == "")
            {
                return text;
            }

            bool slavoGermanic;
            int i;

            _code = "";
            _alternateCode = "";
            text = text.ToUpper();
            // Names containing W, K or CZ count as slavoGermanic. The flag changes which codes the
            // G, J, R, S and Z rules choose.
            slavoGermanic = ((text.IndexOf('W') >= 0) || (text.IndexOf('K') >= 0) || (text.IndexOf("CZ") >= 0));
            i = 0;
            // A leading GN, KN, PN, WR or PS starts the scan at index 1, so the first letter adds
            // nothing; KNIGHT, for instance, starts coding at N.
            if (TextTools.IsStringAt(text, 0, new string[] { "GN", "KN", "PN", "WR", "PS" }))
            {
                i += 1;
            }

            // A leading X codes S in both keys and is consumed here, so the X rule further down
            // never handles position 0.
            if (text.StartsWith("X"))
            {
                add("S");
                i += 1;
            }

            // The loop runs until the text ends or, when MaxLength is positive, until both keys
            // are longer than MaxLength; one key still within the limit keeps it going. One step
            // can append two letters, so a key may overshoot: with MaxLength 4, a key of length 4
            // can take KS and reach 6. The cut after the loop brings both keys back to 4.
            while ((i < text.Length) && ((MaxLength <= 0) || (_code.Length <= MaxLength) || (_alternateCode.Length <= MaxLength)))
            {
                // Each case below advances i on every path; without that the loop would never end.
                // Letters with no case, such as spaces, digits and punctuation, fall to the
                // default branch and are skipped.
                switch (text[i])
                {
                    case 'A':
                    case 'E':
                    case 'I':
                    case 'O':
                    case 'U':
                    case 'Y':
                        {
                            // A vowel, including Y, codes only at position 0, where any vowel
                            // gives A; vowels later in the word add nothing.
                            if (i == 0)
                            {
                                add("A");
                            }

                            i += 1;
                            break;
                        }
                    case 'B':
                        {
                            // B codes P, and a doubled BB is consumed as a single letter.
                            add("P");
                            if (TextTools.IsCharAt(text, i + 1, new char[] { 'B' }))
                            {
                                i += 2;
                            }
                            else
                            {
                                i += 1;
                            }

                            break;
                        }
                    // Ç codes S in both keys and consumes one letter.
                    case 'Ç':
                        {
                            add("S");
                            i += 1;
                            break;
                        }
                    case 'C':
                        {
                            if (((i > 1) && !isVowel(text, i - 2) && (TextTools.IsStringAt(text, i - 1, new string[] { "ACH" }) && !TextTools.IsCharAt(text, i + 2, new char[] { 'I' })) && ((!TextTools.IsCharAt(text, i + 2, new char[] { 'E' }) || TextTools.IsStringAt(text, i - 2, new string[] { "BACHER", "MACHER" })))))
                            {
                                add("K");
                                i += 2;
                            }
                            else if ((i == 0) && TextTools.IsStringAt(text, i, new string[] { "CAESAR" }))
                            {
                                // A leading CAESAR codes its C as S and consumes the A with it.
                                add("S");
                                i += 2;
                            }
                            else if (TextTools.IsStringAt(text, i, new string[] { "CHIA" }))
                            {
                                add("K");
                                i += 2;
                            }
                            else if (TextTools.IsStringAt(text, i, new string[] { "CH" }))
                            {
                                // CHAE after the first letter gives K in the primary and X in the
                                // alternate.
                                if ((i > 0) && TextTools.IsStringAt(text, i, new string[] { "CHAE" }))
                                {
                                    add("K", "X");
                                    i += 2;
                                }
                                else
                                {
                                    // A name starting CHARAC, CHARIS, CHOR, CHYM, CHIA or CHEM
                                    // codes K for its CH, unless the name starts CHORE.
                                    if (((i == 0) && (TextTools.IsStringAt(text, i + 1, new string[] { "HARAC", "HARIS" }) || TextTools.IsStringAt(text, i + 1, new string[] { "HOR", "HYM", "HIA", "HEM" }))) && !TextTools.IsStringAt(text, 0, new string[] { "CHORE" }))
                                    {
                                        add("K");
                                    }
                                    else if ((TextTools.IsStringAt(text, 0, new string[] { "VAN ", "VON " }) || TextTools.IsStringAt(text, 0, new string[] { "SCH" })) || TextTools.IsStringAt(text, i - 2, new string[] { "ORCHES", "ARCHIT", "ORCHID" }) || TextTools.IsCharAt(text, i + 2, "TS") || ((TextTools.IsCharAt(text, i - 1, "AOUE") || (i == 0)) && TextTools.IsCharAt(text, i + 2, "LRNMBHFVW ")))
                                    {
                                        // CH also codes K in several cases: names starting VAN,
                                        // VON or SCH; ORCHES, ARCHIT or ORCHID starting two places
                                        // back; T or S after the CH; or a CH after A, O, U, E or
                                        // at the start that comes before L, R, N, M, B, H, F, V, W
                                        // or a space.
                                        add("K");
                                    }
                                    else if (i > 0)
                                    {
                                        // Later in the word, CH gives K in names starting MC and
                                        // otherwise X in the primary with K in the alternate. At
                                        // position 0 it gives X in both keys.
                                        if (TextTools.IsStringAt(text, 0, new string[] { "MC" }))
                                        {
                                            add("K");
                                        }
                                        else
                                        {
                                            add("X", "K");
                                        }
                                    }
                                    else
                                    {
                                        add("X");
                                    }

                                    // Every CH outcome in this branch consumes both letters.
                                    i += 2;
                                }
                            }
                            else if (TextTools.IsStringAt(text, i, new string[] { "CZ" }) && !TextTools.IsStringAt(text, i - 2, new string[] { "WICZ" }))
                            {
                                // CZ gives S in the primary and X in the alternate. Where WICZ
                                // starts two places back, the later C rules decide instead.
                                add("S", "X");
                                i += 2;
                            }
                            else if (TextTools.IsStringAt(text, i + 1, new string[] { "CIA" }))
                            {
                                // C followed by CIA codes X and consumes three letters, leaving
                                // the A to the vowel rule.
                                add("X");
                                i += 3;
                            }
                            else
                            {
                                // A doubled CC is judged by the letter after it. The exception is
                                // CC as the second and third letters of a name starting M, which
                                // goes on to the later rules.
                                if ((TextTools.IsStringAt(text, i, new string[] { "CC" }) && ((i != 1) || !text.StartsWith("M"))))
                                {
                                    // Before I, E or H (but not HU), CC takes three letters. In a
                                    // name starting ACC, or inside UCCEE or UCCES, it codes KS;
                                    // otherwise it codes X.
                                    if (TextTools.IsCharAt(text, i + 2, "IEH") && !TextTools.IsStringAt(text, i + 2, new string[] { "HU" }))
                                    {
                                        if (((i == 1) && TextTools.IsCharAt(text, i - 1, new char[] { 'A' })) || TextTools.IsStringAt(text, i - 1, new string[] { "UCCEE", "UCCES" }))
                                        {
                                            add("KS");
                                        }
                                        else
                                        {
                                            add("X");
                                        }

                                        i += 3;
                                    }
                                    else
                                    {
                                        // Any other CC codes K and consumes both Cs.
                                        add("K");
                                        i += 2;
                                    }
                                }
                                else if (TextTools.IsStringAt(text, i, new string[] { "CK", "CG", "CQ" }))
                                {
                                    // CK, CG and CQ code K and consume both letters, so the second
                                    // letter is not coded again.
                                    add("K");
                                    i += 2;
                                }
                                else if (TextTools.IsStringAt(text, i, new string[] { "CI", "CE", "CY" }))
                                {
                                    // A soft C before I, E or Y codes S. CIO, CIE and CIA also
                                    // offer X as the alternate. Only C and the vowel are consumed.
                                    if (TextTools.IsStringAt(text, i, new string[] { "CIO", "CIE", "CIA" }))
                                    {
                                        add("S", "X");
                                    }
                                    else
                                    {
                                        add("S");
                                    }

                                    i += 2;
                                }
                                else
                                {
                                    // Any other C codes K. It then skips a following space plus C,
                                    // Q or G, or a following C, K or Q that does not start CE or
                                    // CI, so that letter is not coded a second time.
                                    add("K");
                                    if (TextTools.IsStringAt(text, i + 1, new string[] { " C", " Q", " G" }))
                                    {
                                        i += 3;
                                    }
                                    else if (TextTools.IsCharAt(text, i + 1, "CKQ") && !TextTools.IsStringAt(text, i + 1, new string[] { "CE", "CI" }))
                                    {
                                        i += 2;
                                    }
                                    else
                                    {
                                        i += 1;
                                    }
                                }
                            }

                            break;
                        }
                    case 'D':
                        {
                            // DG before I, E or Y codes J over three letters. Any other DG gives
                            // TK over two letters.
                            if (TextTools.IsStringAt(text, i, new string[] { "DG" }))
                            {
                                if (TextTools.IsCharAt(text, i + 2, "IEY"))
                                {
                                    add("J");
                                    i += 3;
                                }
                                else
                                {
                                    add("TK");
                                    i += 2;
                                }
                            }
                            else if (TextTools.IsStringAt(text, i, new string[] { "DT", "DD" }))
                            {
                                // DT and DD code a single T.
                                add("T");
                                i += 2;
                            }
                            else
                            {
                                add("T");
                                i += 1;
                            }

                            break;
                        }
                    case 'F':
                        {
                            // F codes F, and FF is consumed as one letter. The K, M, N, Q and V
                            // rules below follow the same skip-then-add pattern.
                            if (TextTools.IsCharAt(text, i + 1, new char[] { 'F' }))
                            {
                                i += 2;
                            }
                            else
                            {
                                i += 1;
                            }

                            add("F");
                            break;
                        }
                    case 'G':
                        {
                            if (TextTools.IsCharAt(text, i + 1, new char[] { 'H' }))
                            {
                                // GH after a consonant codes K and consumes both letters.
                                if ((i > 0) && !isVowel(text, i - 1))
                                {
                                    add("K");
                                    i += 2;
                                }
                                else if ((i < 3) && (i == 0))
                                {
                                    if (TextTools.IsCharAt(text, i + 2, new char[] { 'I' }))
                                    {
                                        add("J");
                                    }
                                    else
                                    {
                                        add("K");
                                    }

                                    i += 2;
                                }
                                else if (((i > 1) && TextTools.IsCharAt(text, i - 2, "BHD")) || ((i > 2) && TextTools.IsCharAt(text, i - 3, "BHD")) || ((i > 3) && TextTools.IsCharAt(text, i - 4, "BH")))
                                {
                                    // GH is silent when B, H or D stands two or three places back,
                                    // or when B or H stands four places back.
                                    i += 2;
                                }
                                else
                                {
                                    if ((i > 2) && TextTools.IsCharAt(text, i - 1, new char[] { 'U' }) && TextTools.IsCharAt(text, i - 3, "CGLRT"))
                                    {
                                        add("F");
                                    }
                                    else if ((i > 0) && !TextTools.IsCharAt(text, i - 1, new char[] { 'I' }))
                                    {
                                        add("K");
                                    }

                                    i += 2;
                                }
                            }
                            else if (TextTools.IsCharAt(text, i + 1, new char[] { 'N' }))
                            {
                                // GN as the second and third letters after a leading vowel gives
                                // KN in the primary and N in the alternate, unless the name is
                                // slavoGermanic.
                                if (((i == 1) && isVowel(text, 0)) && !slavoGermanic)
                                {
                                    add("KN", "N");
                                }
                                else if ((!TextTools.IsStringAt(text, i + 2, new string[] { "EY" }) && !TextTools.IsCharAt(text, i + 1, new char[] { 'Y' })) && !slavoGermanic)
                                {
                                    // Other GN not followed by EY, in names that are not
                                    // slavoGermanic, gives N in the primary and KN in the
                                    // alternate. The remaining GN cases give KN in both keys.
                                    add("N", "KN");
                                }
                                else
                                {
                                    add("KN");
                                }

                                i += 2;
                            }
                            else if (TextTools.IsStringAt(text, i + 1, new string[] { "LI" }) && !slavoGermanic)
                            {
                                // GLI in a name that is not slavoGermanic gives KL in the primary
                                // and L in the alternate, consuming G and L.
                                add("KL", "L");
                                i += 2;
                            }
                            else
                            {
                                if (((i == 0) && (TextTools.IsCharAt(text, i + 1, new char[] { 'Y' }) || TextTools.IsStringAt(text, i + 1, new string[] { "ES", "EP", "EB", "EL", "EY", "IB", "IL", "IN", "IE", "EI", "ER" }))))
                                {
                                    // A leading G before Y, or before ES, EP, EB, EL, EY, IB, IL,
                                    // IN, IE, EI or ER, gives K in the primary and J in the
                                    // alternate.
                                    add("K", "J");
                                    i += 2;
                                }
                                else if ((TextTools.IsStringAt(text, i + 1, new string[] { "ER" }) || TextTools.IsCharAt(text, i + 1, new char[] { 'Y' })) && !TextTools.IsStringAt(text, 0, new string[] { "DANGER", "RANGER", "MANGER" }) && !TextTools.IsCharAt(text, i - 1, "EI") && !TextTools.IsStringAt(text, i - 1, new string[] { "RGY", "OGY" }))
                                {
                                    // G before ER or Y also gives K in the primary and J in the
                                    // alternate. This does not apply in names starting DANGER,
                                    // RANGER or MANGER, after E or I, or inside RGY or OGY.
                                    add("K", "J");
                                    i += 2;
                                }
                                else if (TextTools.IsCharAt(text, i + 1, "EIY") || TextTools.IsStringAt(text, i - 1, new string[] { "AGGI", "OGGI" }))
                                {
                                    if ((TextTools.IsStringAt(text, 0, new string[] { "VAN ", "VON " }) || TextTools.IsStringAt(text, 0, new string[] { "SCH" })) || TextTools.IsStringAt(text, i + 1, new string[] { "ET" }))
                                    {
                                        add("K");
                                    }
                                    else if (TextTools.IsStringAt(text, i + 1, new string[] { "IER " }))
                                    {
                                        add("J");
                                    }
                                    else
                                    {
                                        add("J", "K");
                                    }

                                    i += 2;
                                }
                                else
                                {
                                    // Any other G codes K, and a doubled GG is consumed as one
                                    // letter.
                                    if (TextTools.IsCharAt(text, i + 1, new char[] { 'G' }))
                                    {
                                        i += 2;
                                    }
                                    else
                                    {
                                        i += 1;
                                    }

                                    add("K");
                                }
                            }

                            break;
                        }
                    case 'H':
                        {
                            // H codes only at the start or after a vowel, and only before a vowel;
                            // it then consumes that vowel too, and any other H is silent. isVowel
                            // returns false for out-of-range indexes, so probing i-1 and i+1 needs
                            // no bounds check.
                            if (((i == 0) || isVowel(text, i - 1)) && isVowel(text, i + 1))
                            {
                                add("H");
                                i += 2;
                            }
                            else
                            {
                                i += 1;
                            }

                            break;
                        }
                    case 'J':
                        {
                            // A J in JOSE, or any J in a name starting SAN, is handled here and
                            // consumes only the J.
                            if (TextTools.IsStringAt(text, i, new string[] { "JOSE" }) || TextTools.IsStringAt(text, 0, new string[] { "SAN " }))
                            {
                                // A leading JOSE followed by a space, or any name starting SAN,
                                // gives H. Any other JOSE gives J in the primary and H in the
                                // alternate.
                                if (((i == 0) && TextTools.IsCharAt(text, i + 4, new char[] { ' ' })) || TextTools.IsStringAt(text, 0, new string[] { "SAN " }))
                                {
                                    add("H");
                                }
                                else
                                {
                                    add("J", "H");
                                }

                                i += 1;
                            }
                            else
                            {
                                // Outside JOSE, a leading J gives J in the primary and A in the
                                // alternate.
                                if ((i == 0) && !TextTools.IsStringAt(text, i, new string[] { "JOSE" }))
                                {
                                    add("J", "A");
                                }
                                else if ((isVowel(text, i - 1) && !slavoGermanic) && ((TextTools.IsCharAt(text, i + 1, new char[] { 'A' }) || TextTools.IsCharAt(text, i + 1, new char[] { 'O' }))))
                                {
                                    // After a vowel and before A or O, in a name that is not
                                    // slavoGermanic, J gives J in the primary and H in the
                                    // alternate.
                                    add("J", "H");
                                }
                                else if (i == text.Length - 1)
                                {
                                    // A final J codes J. Elsewhere J codes J only when it is not
                                    // followed by L, T, K, S, N, M, B or Z and does not follow S,
                                    // K or L; otherwise it is silent.
                                    add("J");
                                }
                                else if (!TextTools.IsCharAt(text, i + 1, "LTKSNMBZ") && !TextTools.IsCharAt(text, i - 1, "SKL"))
                                {
                                    add("J");
                                }

                                // A doubled JJ is consumed as one letter.
                                if (TextTools.IsCharAt(text, i + 1, new char[] { 'J' }))
                                {
                                    i += 2;
                                }
                                else
                                {
                                    i += 1;
                                }
                            }

                            break;
                        }
                    case 'K':
                        {
                            if (TextTools.IsCharAt(text, i + 1, new char[] { 'K' }))
                            {
                                i += 2;
                            }
                            else
                            {
                                i += 1;
                            }

                            add("K");
                            break;
                        }
                    case 'L':
                        {
                            if (TextTools.IsCharAt(text, i + 1, new char[] { 'L' }))
                            {
                                // LL codes L in the primary only in two cases: inside ILLO, ILLA
                                // or ALLE three letters from the end, or inside ALLE in a name
                                // ending AS, OS, A or O. The continue skips the shared add below,
                                // so the primary does not get a second L.
                                if (((i == text.Length - 3) && TextTools.IsStringAt(text, i - 1, new string[] { "ILLO", "ILLA", "ALLE" })) || (TextTools.IsStringAt(text, text.Length - 2, new string[] { "AS", "OS" }) || TextTools.IsCharAt(text, text.Length - 1, "AO")) && TextTools.IsStringAt(text, i - 1, new string[] { "ALLE" }))
                                {
                                    add("L", "");
                                    i += 2;
                                    continue;
                                }

                                i += 2;
                            }
                            else
                            {
                                i += 1;
                            }

                            // Any other L or LL codes L in both keys.
                            add("L");
                            break;
                        }
                    case 'M':
                        {
                            // M codes M. The next letter is skipped when it is also M, or when
                            // this M is in an UMB whose B ends the word or is followed by ER, so
                            // that B adds nothing.
                            if ((TextTools.IsStringAt(text, i - 1, new string[] { "UMB" }) && ((i == text.Length - 2) || TextTools.IsStringAt(text, i + 2, new string[] { "ER" }))) || TextTools.IsCharAt(text, i + 1, new char[] { 'M' }))
                            {
                                i += 2;
                            }
                            else
                            {
                                i += 1;
                            }

                            add("M");
                            break;
                        }
                    case 'N':
                        {
                            if (TextTools.IsCharAt(text, i + 1, new char[] { 'N' }))
                            {
                                i += 2;
                            }
                            else
                            {
                                i += 1;
                            }

                            add("N");
                            break;
                        }
                    case 'Ñ':
                        {
                            // Ñ codes N and consumes one letter.
                            i += 1;
                            add("N");

                            break;
                        }
                    case 'P':
                        {
                            // PH codes F over two letters. A P before P or B codes P once and
                            // skips the second letter.
                            if (TextTools.IsCharAt(text, i + 1, new char[] { 'H' }))
                            {
                                add("F");
                                i += 2;
                            }
                            else
                            {
                                if (TextTools.IsCharAt(text, i + 1, "PB"))
                                {
                                    i += 2;
                                }
                                else
                                {
                                    i += 1;
                                }

                                add("P");
                            }

                            break;
                        }
                    case 'Q':
                        {
                            // Q and QQ code K.
                            if (TextTools.IsCharAt(text, i + 1, new char[] { 'Q' }))
                            {
                                i += 2;
                            }
                            else
                            {
                                i += 1;
                            }

                            add("K");
                            break;
                        }
                    case 'R':
                        {
                            // A final R after IE codes only in the alternate, unless the name is
                            // slavoGermanic or ME or MA stands four places back. Any other R codes
                            // R, and RR is consumed as one letter.
                            if (((i == text.Length - 1) && !slavoGermanic && TextTools.IsStringAt(text, i - 2, new string[] { "IE" })) && !TextTools.IsStringAt(text, i - 4, new string[] { "ME", "MA" }))
                            {
                                add("", "R");
                            }
                            else
                            {
                                add("R");
                            }

                            if (TextTools.IsCharAt(text, i + 1, new char[] { 'R' }))
                            {
                                i += 2;
                            }
                            else
                            {
                                i += 1;
                            }

                            break;
                        }
                    case 'S':
                        {
                            // S inside ISL or YSL is silent; the L is left to its own rule.
                            if (TextTools.IsStringAt(text, i - 1, new string[] { "ISL", "YSL" }))
                            {
                                i += 1;
                            }
                            else if ((i == 0) && TextTools.IsStringAt(text, i, new string[] { "SUGAR" }))
                            {
                                // A leading SUGAR gives X in the primary and S in the alternate,
                                // consuming only the S.
                                add("X", "S");
                                i += 1;
                            }
                            else if (TextTools.IsStringAt(text, i, new string[] { "SH" }))
                            {
                                // SH codes X, but codes S before HEIM, HOEK, HOLM or HOLZ. Both
                                // letters are consumed.
                                if (TextTools.IsStringAt(text, i + 1, new string[] { "HEIM", "HOEK", "HOLM", "HOLZ" }))
                                {
                                    add("S");
                                }
                                else
                                {
                                    add("X");
                                }

                                i += 2;
                            }
                            else if (TextTools.IsStringAt(text, i, new string[] { "SIO", "SIA" }) || TextTools.IsStringAt(text, i, new string[] { "SIAN" }))
                            {
                                // SIO, SIA and SIAN give S in the primary and X in the alternate
                                // unless the name is slavoGermanic. Three letters are consumed.
                                if (!slavoGermanic)
                                {
                                    add("S", "X");
                                }
                                else
                                {
                                    add("S");
                                }

                                i += 3;
                            }
                            else if (((i == 0) && TextTools.IsCharAt(text, i + 1, "MNLW")) || TextTools.IsCharAt(text, i + 1, new char[] { 'Z' }))
                            {
                                // S before M, N, L or W at the start, or S before Z anywhere,
                                // gives S in the primary and X in the alternate. A Z after it is
                                // consumed as well.
                                add("S", "X");
                                if (TextTools.IsCharAt(text, i + 1, new char[] { 'Z' }))
                                {
                                    i += 2;
                                }
                                else
                                {
                                    i += 1;
                                }
                            }
                            else if (TextTools.IsStringAt(text, i, new string[] { "SC" }))
                            {
                                // SCH before OO, ER, EN, UY, ED or EM gives SK, with X in the
                                // primary for ER and EN. Three letters are consumed, so the vowels
                                // that follow go to later rules.
                                if (TextTools.IsCharAt(text, i + 2, new char[] { 'H' }))
                                {
                                    if (TextTools.IsStringAt(text, i + 3, new string[] { "OO", "ER", "EN", "UY", "ED", "EM" }))
                                    {
                                        if (TextTools.IsStringAt(text, i + 3, new string[] { "ER", "EN" }))
                                        {
                                            add("X", "SK");
                                        }
                                        else
                                        {
                                            add("SK");
                                        }

                                        i += 3;
                                    }
                                    else
                                    {
                                        // Any other SCH gives X. When it opens the word and its
                                        // fourth letter is neither a vowel nor W, S is added as
                                        // the alternate.
                                        if ((i == 0) && !isVowel(text, 3) && !TextTools.IsCharAt(text, 3, new char[] { 'W' }))
                                        {
                                            add("X", "S");
                                        }
                                        else
                                        {
                                            add("X");
                                        }

                                        i += 3;
                                    }
                                }
                                else if (TextTools.IsCharAt(text, i + 2, "IEY"))
                                {
                                    // SC before I, E or Y codes S, and any other SC codes SK. Both
                                    // consume three letters, so the letter after SC is not coded.
                                    add("S");
                                    i += 3;
                                }
                                else
                                {
                                    add("SK");
                                    i += 3;
                                }
                            }
                            else
                            {
                                // A final S after AI or OI codes only in the alternate. Any other
                                // S codes S, and SS or SZ is consumed as one letter.
                                if ((i == text.Length - 1) && TextTools.IsStringAt(text, i - 2, new string[] { "AI", "OI" }))
                                {
                                    add("", "S");
                                }
                                else
                                {
                                    add("S");
                                }

                                if (TextTools.IsCharAt(text, i + 1, "SZ"))
                                {
                                    i += 2;
                                }
                                else
                                {
                                    i += 1;
                                }
                            }

                            break;
                        }
                    case 'T':
                        {
                            // TION, TIA and TCH code X and consume three letters; in TION the N is
                            // left for its own rule.
                            if (TextTools.IsStringAt(text, i, new string[] { "TION" }))
                            {
                                add("X");
                                i += 3;
                            }
                            else if (TextTools.IsStringAt(text, i, new string[] { "TIA", "TCH" }))
                            {
                                add("X");
                                i += 3;
                            }
                            else if (TextTools.IsStringAt(text, i, new string[] { "TH" }) || TextTools.IsStringAt(text, i, new string[] { "TTH" }))
                            {
                                // TH codes T before OM or AM, or in names starting VAN, VON or
                                // SCH. Otherwise it gives "0" in the primary and T in the
                                // alternate. Two letters are consumed.
                                if (TextTools.IsStringAt(text, i + 2, new string[] { "OM", "AM" }) || TextTools.IsStringAt(text, 0, new string[] { "VAN ", "VON " }) || TextTools.IsStringAt(text, 0, new string[] { "SCH" }))
                                {
                                    add("T");
                                }
                                else
                                {
                                    add("0", "T");
                                }

                                i += 2;
                            }
                            else
                            {
                                // Any other T codes T, and a following T or D is consumed with it.
                                if (TextTools.IsCharAt(text, i + 1, "TD"))
                                {
                                    i += 2;
                                }
                                else
                                {
                                    i += 1;
                                }

                                add("T");
                            }

                            break;
                        }
                    case 'V':
                        {
                            if (TextTools.IsCharAt(text, i + 1, new char[] { 'V' }))
                            {
                                i += 2;
                            }
                            else
                            {
                                i += 1;
                            }

                            add("F");
                            break;
                        }
                    case 'W':
                        {
                            // WR codes R over two letters.
                            if (TextTools.IsStringAt(text, i, new string[] { "WR" }))
                            {
                                add("R");
                                i += 2;
                            }
                            else
                            {
                                // A leading W before a vowel gives A in the primary and F in the
                                // alternate, and a leading WH gives A. Neither moves i, so the
                                // checks below still run for the same W.
                                if ((i == 0) && (isVowel(text, i + 1) || TextTools.IsStringAt(text, i, new string[] { "WH" })))
                                {
                                    if (isVowel(text, i + 1))
                                    {
                                        add("A", "F");
                                    }
                                    else
                                    {
                                        add("A");
                                    }
                                }

                                // A final W after a vowel, a W in EWSKI, EWSKY, OWSKI or OWSKY, or
                                // any W in a name starting SCH adds F to the alternate only.
                                if (((i == text.Length - 1) && isVowel(text, i - 1)) || (TextTools.IsStringAt(text, i - 1, new string[] { "EWSKI", "EWSKY", "OWSKI", "OWSKY" }) || TextTools.IsStringAt(text, 0, new string[] { "SCH" })))
                                {
                                    add("", "F");
                                    i += 1;
                                }
                                else if (TextTools.IsStringAt(text, i, new string[] { "WICZ", "WITZ" }))
                                {
                                    // WICZ and WITZ give TS in the primary and FX in the alternate
                                    // over four letters. Any other W adds nothing more and
                                    // consumes one letter.
                                    add("TS", "FX");
                                    i += 4;
                                }
                                else
                                {
                                    i += 1;
                                }
                            }

                            break;
                        }
                    case 'X':
                        {
                            // X codes KS, except as the final letter after IAU, EAU, AU or OU. A
                            // following C or X is consumed with it.
                            if ((i != text.Length - 1) || (!TextTools.IsStringAt(text, i - 3, new string[] { "IAU", "EAU" }) && !TextTools.IsStringAt(text, i - 2, new string[] { "AU", "OU" })))
                            {
                                add("KS");
                            }

                            if (TextTools.IsCharAt(text, i + 1, "CX"))
                            {
                                i += 2;
                            }
                            else
                            {
                                i += 1;
                            }

                            break;
                        }
                    case 'Z':
                        {
                            if (TextTools.IsCharAt(text, i + 1, new char[] { 'H' }))
                            {
                                // ZH codes J over two letters.
                                add("J");
                                i += 2;
                            }
                            else
                            {
                                // Z followed by ZO, ZI or ZA, or a non-initial Z not after T in a
                                // slavoGermanic name, gives S in the primary and TS in the
                                // alternate. Any other Z gives S, and ZZ is consumed as one
                                // letter.
                                if (TextTools.IsStringAt(text, i + 1, new string[] { "ZO", "ZI", "ZA" }) || (slavoGermanic && (i > 0) && !TextTools.IsCharAt(text, i - 1, new char[] { 'T' })))
                                {
                                    add("S", "TS");
                                }
                                else
                                {
                                    add("S");
                                }

                                if (TextTools.IsCharAt(text, i + 1, new char[] { 'Z' }))
                                {
                                    i += 2;
                                }
                                else
                                {
                                    i += 1;
                                }
                            }

                            break;
                        }
                    default:
                        {
                            // Unhandled characters add nothing; moving past them keeps the loop
                            // going.
                            i += 1;
                            break;
                        }
                }
            }

            // When MaxLength is positive, both keys are cut to it; a MaxLength of zero or less
            // leaves them at full length.
            if (MaxLength > 0)
            {
                if (_code.Length > MaxLength)
                {
                    _code = _code.Remove(MaxLength);
                }
                if (_alternateCode.Length > MaxLength)
                {
                    _alternateCode = _alternateCode.Remove(MaxLength);
                }
            }

            // Only the primary key is returned; callers read the alternate through AlternateCode.
            return _code;

        }

        /// <summary>
        /// Appends the same code to both keys, for letters whose sound does not depend on which
        /// reading is used.
        /// </summary>
        private void add(string primary)
        {
            _code += primary;
            _alternateCode += primary;
        }

        /// <summary>
        /// Appends a different code to each key. Passing "" leaves that key unchanged, which is how
        /// a letter silent in one reading is coded.
        /// </summary>
        private void add(string primary, string secondary)
        {
            _code += primary;
            _alternateCode += secondary;
        }

        /// <summary>
        /// Reports whether index holds A, E, I, O, U or Y. Negative and past-the-end indexes give
        /// false, so rules can probe i-1 or i+1 without their own bounds checks.
        /// </summary>
        private bool isVowel(string text, int index)
        {
            if ((index < 0) || (index >= text.Length)) 
            {
                return false;
            }
            return ("AEIOUY".IndexOf(text[index]) >= 0);
        }
    }
}
