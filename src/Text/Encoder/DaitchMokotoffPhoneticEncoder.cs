/*
 * Turns a name into a digit code and an alternate code. The upper-cased text is matched once
 * against firstSequences at its start, then consumed left to right by taking the first row of
 * sequences that begins the remaining text. Which digits a row adds depends on whether a vowel
 * follows the matched letters. Both codes are built side by side, then zero-padded and cut to
 * MaxLength. UseAlternateCode picks which code DoEncode returns, and AlternateCode exposes the
 * alternate from the last call.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace SolreNia.Text.Encoder
{
    public class DaitchMokotoffPhoneticEncoder : BasePhoneticEncoder
    {

        /// <summary>
        /// When true, DoEncode returns the alternate code instead of the primary code; it has no
        /// effect on how either code is built.
        /// </summary>
        private bool _useAlternateCode;
        /// <summary>
        /// Alternate code built during the last DoEncode call; it is cleared at the start of each
        /// call, so it only ever describes the most recent input.
        /// </summary>
        private string _alternateCode = "";

        /// <summary>
        /// A MaxLength of 6 sets both the zero padding and the cut applied to each code.
        /// </summary>
        public DaitchMokotoffPhoneticEncoder()
        {
            base.MaxLength = 6;
        }

        /// <summary>
        /// Holds the alternate from the last encode, padded to at least MaxLength but never cut, so
        /// it can be longer than the value DoEncode returned.
        /// </summary>
        public string AlternateCode
        {
            get { return _alternateCode;}
        }

        /// <summary>
        /// Read at the end of DoEncode, so changing it affects only later calls, not the value of
        /// AlternateCode.
        /// </summary>
        public bool UseAlternateCode
        {
            get { return _useAlternateCode;}
            set{_useAlternateCode = value;}
        }


        /// <summary>
        /// Both tables are rebuilt on every call. Each matched row appends its digits whole, so
        /// neighbouring letters that share a digit each add their own copy.
        /// </summary>
        protected override string DoEncode(string text)
        {
            string code = "";
            // Rows are [letters, code] and apply only at the start of the name. The scan takes the
            // first row whose letters begin the text, so rows sharing a prefix are listed longer
            // first, e.g. AI before A and ZHDZH before ZD.
            string[][] firstSequences = new string[][] {
                new string[] { "AI", "0"}, 
                new string[] { "AJ", "0"}, 
                new string[] { "AY", "0"}, 
                new string[] { "AU", "0"}, 
                new string[] { "A", "0"}, 
                new string[] { "CHS", "5"}, 
                new string[] { "EI", "0"}, 
                new string[] { "EJ", "0"}, 
                new string[] { "EY", "0"}, 
                new string[] { "EU", "1"}, 
                new string[] { "E", "0"}, 
                new string[] { "H", "5"}, 
                new string[] { "IA", "1"}, 
                new string[] { "IE", "1"}, 
                new string[] { "IO", "1"}, 
                new string[] { "IU", "1"}, 
                new string[] { "I", "0"}, 
                new string[] { "KS", "5"}, 
                new string[] { "OI", "0"}, 
                new string[] { "OJ", "0"}, 
                new string[] { "OY", "0"}, 
                new string[] { "O", "0"}, 
                new string[] { "SCHTSCH", "2" }, 
                new string[] { "SCHTSH", "2" }, 
                new string[] { "SCHTCH", "2"}, 
                new string[] { "SHTCH", "2"}, 
                new string[] { "SHTSH", "2"}, 
                new string[] { "STSCH", "2"}, 
                new string[] { "SHCH", "2"}, 
                new string[] { "SZCZ", "2"}, 
                new string[] { "SZCS", "2"}, 
                new string[] { "SCHT", "2"}, 
                new string[] { "SCHD", "2"}, 
                new string[] { "STCH", "2"}, 
                new string[] { "STRZ", "2"}, 
                new string[] { "STRS", "2"}, 
                new string[] { "STSH", "2"}, 
                new string[] { "SZT", "2"}, 
                new string[] { "SHD", "2"}, 
                new string[] { "SZD", "2"}, 
                new string[] { "SC", "2"}, 
                new string[] { "ST", "2"}, 
                new string[] { "SD", "2"}, 
                new string[] { "UI", "0"}, 
                new string[] { "UJ", "0"}, 
                new string[] { "UY", "0"}, 
                new string[] { "UE", "0"}, 
                new string[] { "U", "0"}, 
                new string[] { "X", "5"}, 
                new string[] { "Y", "1"}, 
                new string[] { "ZHDZH", "2"}, 
                new string[] { "ZDZH", "2"}, 
                new string[] { "ZDZ", "2"}, 
                new string[] { "ZHD", "2"}, 
                new string[] { "ZD", "2"}};

            // Rows are [letters, code before a vowel, code otherwise, alternate code]. A null code
            // adds nothing in that position, and a null alternate makes the alternate copy
            // whichever code was chosen. Rows sharing a prefix are listed longer first, e.g. CHS,
            // then CH, then C.
            string[][] sequences = new string[][] { 
                new string[] { "AI", "1", null, null}, 
                new string[] { "AJ", "1", null, null}, 
                new string[] { "AY", "1", null, null}, 
                new string[] { "AU", "7", null, null}, 
                new string[] { "B", null, "7", null}, 
                new string[] { "CSZ", null, "4", null}, 
                new string[] { "CZS", null, "4", null}, 
                new string[] { "CHS", null, "54", null}, 
                new string[] { "CH", null, "4", "5"}, 
                new string[] { "CK", null, "45", "5"}, 
                new string[] { "CZ", null, "4", null}, 
                new string[] { "CS", null, "4", null}, 
                new string[] { "C", null, "4", "5"}, 
                new string[] { "DRZ", null, "4", null}, 
                new string[] { "DRS", null, "4", null}, 
                new string[] { "DSH", null, "4", null}, 
                new string[] { "DSZ", null, "4", null}, 
                new string[] { "DZH", null, "4", null}, 
                new string[] { "DZS", null, "4", null}, 
                new string[] { "DS", null, "4", null}, 
                new string[] { "DZ", null, "4", null}, 
                new string[] { "DT", null, "3", null}, 
                new string[] { "D", null, "3", null}, 
                new string[] { "EI", "1", null, null}, 
                new string[] { "EJ", "1", null, null}, 
                new string[] { "EY", "1", null, null}, 
                new string[] { "EU", "1", null, null}, 
                new string[] { "FB", null, "7", null}, 
                new string[] { "F", null, "7", null}, 
                new string[] { "G", null, "5", null}, 
                new string[] { "H", "5", null, null}, 
                new string[] { "J", null, "4", "1"}, 
                new string[] { "KS", null, "54", null}, 
                new string[] { "KH", null, "5", null}, 
                new string[] { "K", null, "5", null}, 
                new string[] { "L", null, "8", null}, 
                new string[] { "MN", null, "66", null}, 
                new string[] { "M", null, "6", null}, 
                new string[] { "NM", null, "66", null}, 
                new string[] { "N", null, "6", null}, 
                new string[] { "OI", "1", null, null}, 
                new string[] { "OJ", "1", null, null}, 
                new string[] { "OY", "1", null, null}, 
                new string[] { "PF", null, "7", null}, 
                new string[] { "PH", null, "7", null}, 
                new string[] { "P", null, "7", null}, 
                new string[] { "Q", null, "5", null}, 
                new string[] { "RZ", null, "4", "94"}, 
                new string[] { "RS", null, "4", "94"}, 
                new string[] { "R", null, "9", null},
                new string[] { "SCHTSCH", null, "4", null}, 
                new string[] { "SCHTSH", null, "4", null}, 
                new string[] { "SCHTCH", null, "4", null}, 
                new string[] { "SHTSH", null, "4", null}, 
                new string[] { "STSCH", null, "4", null}, 
                new string[] { "SHTCH", null, "4", null}, 
                new string[] { "SHCH", null, "4", null}, 
                new string[] { "SCHD", null, "43", null}, 
                new string[] { "SCHT", null, "43", null}, 
                new string[] { "STCH", null, "4", null}, 
                new string[] { "STRZ", null, "4", null}, 
                new string[] { "STRS", null, "4", null}, 
                new string[] { "STSH", null, "4", null}, 
                new string[] { "SZCZ", null, "4", null}, 
                new string[] { "SZCS", null, "4", null}, 
                new string[] { "SHT", null, "43", null}, 
                new string[] { "SCH", null, "4", null}, 
                new string[] { "SZT", null, "43", null}, 
                new string[] { "SHD", null, "43", null}, 
                new string[] { "SZD", null, "43", null}, 
                new string[] { "SH", null, "4", null}, 
                new string[] { "SC", null, "4", null}, 
                new string[] { "ST", null, "43", null}, 
                new string[] { "SD", null, "43", null}, 
                new string[] { "SZ", null, "4", null}, 
                new string[] { "S", null, "4", null}, 
                new string[] { "TTSCH", null, "4", null}, 
                new string[] { "TTCH", null, "4", null}, 
                new string[] { "TTSZ", null, "4", null}, 
                new string[] { "TTS", null, "4", null}, 
                new string[] { "TCH", null, "4", null}, 
                new string[] { "TRZ", null, "4", null}, 
                new string[] { "TRS", null, "4", null}, 
                new string[] { "TSH", null, "4", null}, 
                new string[] { "TTS", null, "4", null}, 
                new string[] { "TTZ", null, "4", null}, 
                new string[] { "TZS", null, "4", null}, 
                new string[] { "TSZ", null, "4", null}, 
                new string[] { "TS", null, "4", null}, 
                new string[] { "TH", null, "3", null}, 
                new string[] { "TC", null, "4", null}, 
                new string[] { "TZ", null, "4", null}, 
                new string[] { "T", null, "3", null}, 
                new string[] { "UI", "1", null, null}, 
                new string[] { "UJ", "1", null, null}, 
                new string[] { "UY", "1", null, null}, 
                new string[] { "V", null, "7", null}, 
                new string[] { "W", null, "7", null}, 
                new string[] { "X", null, "54", null}, 
                new string[] { "ZHDZH", null, "4", null}, 
                new string[] { "ZDZH", null, "4", null}, 
                new string[] { "ZDZ", null, "4", null}, 
                new string[] { "ZHD", null, "43", null}, 
                new string[] { "ZD", null, "43", null}, 
                new string[] { "ZSCH", null, "4", null}, 
                new string[] { "ZSH", null, "4", null}, 
                new string[] { "ZS", null, "4", null}, 
                new string[] { "ZH", null, "4", null}, 
                new string[] { "Z", null, "4", null}};

            // The alternate is cleared before the empty check, so an empty input leaves
            // AlternateCode empty rather than holding the previous result.
            _alternateCode = "";
            text = text.ToUpper();
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            // length stays 0 when no start row matches, so the Remove below changes nothing and
            // the first letter is coded by the main table instead.
            int length = 0;
            foreach (string[] item in firstSequences)
            {
                if (text.StartsWith(item[0]))
                {
                    code += item[1];
                    _alternateCode += item[1];
                    length = item[0].Length;
                    break;
                }
            }

            text = text.Remove(0, length);
            while (text.Length > 0)
            {
                // Defaults to one letter, so a letter with no row is skipped without adding a
                // digit; this covers a lone A, E, I, O, U or Y, and a vowel pair that is not
                // listed, such as EA.
                length = 1;
                foreach (string[] item in sequences)
                {
                    if (text.StartsWith(item[0]))
                    {
                        // The before-vowel code is used only when a letter from AEIOU (Y does not
                        // count) follows the matched letters and the row has such a code.
                        // Otherwise the row's other code is used, if there is one. A row like AI,
                        // whose other code is null, adds nothing when no vowel follows.
                        if ((text.Length > item[0].Length) && ("AEIOU".IndexOf(text.Substring(item[0].Length, 1)) != -1) && (item[1] != null))
                        {
                            code += item[1];
                            _alternateCode += (item[3] != null ? item[3] : item[1]);
                        }
                        else if (item[2] != null)
                        {
                            // Example: C has no before-vowel code, so it lands here and adds 4 to
                            // the code and 5 to the alternate. RZ adds 4 to the code and 94 to the
                            // alternate.
                            code += item[2];
                            _alternateCode += (item[3] != null ? item[3] : item[2]);
                        }
                        // The whole matched sequence is consumed even when it added no digits.
                        length = item[0].Length;
                        break;
                    }
                }
                text = text.Remove(0, length);
            }

            // Padding with '0' gives short names a full-length code. For BAKER: no start row
            // matches, B gives 7, A is skipped, K before E gives 5, E is skipped, and the final R
            // gives 9. That makes 759, which becomes 759000 when MaxLength is 6.
            code = code.PadRight(MaxLength, '0');
            _alternateCode = _alternateCode.PadRight(MaxLength, '0');
            // After padding, both codes are at least MaxLength long, so either branch returns
            // exactly the first MaxLength characters.
            if (_useAlternateCode && !string.IsNullOrEmpty(_alternateCode))
            {
                return _alternateCode.Substring(0, Math.Min(MaxLength, code.Length)); 
            }
            else
            {
                return code.Substring(0, Math.Min(MaxLength, code.Length)); 
            }
        }

    }
}
