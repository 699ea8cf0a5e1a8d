/*
 * Reduces upper-case text to a phonetic key by an ordered chain of string replacements. Spellings
 * that sound alike are mapped to one form, doubled and similar-sounding letter pairs collapse to a
 * single letter, and diphthongs are brought to AI or OI. Order matters, because each Replace works
 * on the output of the one before. The result is cut to MaxLength; for example, MEIER becomes MEIR
 * and then MAIR.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SolreNia.Text.Encoder
{
    public class RethSchekPhoneticEncoder : BasePhoneticEncoder
    {
        protected override string DoEncode(string text)
        {
            // whitespaces entfernen
            text = text.Replace(" ", "");

            // schreibung nach sehen und hoeren
            text = text.Replace("OEH", "OE");
            text = text.Replace("UEH", "UE");
            // SCH is reduced to CH here, so a later CHS, as from SCHS, turns into X.
            text = text.Replace("SCH", "CH");

            text = text.Replace("TIO", "TIO");
            // ZIO, TIU and ZIU all become TIO.
            text = text.Replace("ZIO", "TIO");
            text = text.Replace("TIU", "TIO");
            text = text.Replace("ZIU", "TIO");

            // String.Replace works left to right without overlap, so LLL becomes LL rather than L;
            // the same holds for every pair rule below.
            text = text.Replace("LL", "L");

            // A final ER or EL loses its E: MEIER becomes MEIR.
            if (text.EndsWith("ER"))
                text = text.Remove(text.Length - 2, 1);

            if (text.EndsWith("EL"))
                text = text.Remove(text.Length - 2, 1);

            // auf 16 zurückführen
            text = text.Replace("AA", "A");
            text = text.Replace("AH", "A");

            text = text.Replace("BB", "B");
            // B and P count as one sound, in any doubled or mixed pair.
            text = text.Replace("PP", "B");
            text = text.Replace("BP", "B");
            text = text.Replace("PB", "B");

            text = text.Replace("DD", "D");
            text = text.Replace("DT", "D");
            // D and T are merged the same way, and TH counts as D.
            text = text.Replace("TT", "D");
            text = text.Replace("TH", "D");

            text = text.Replace("EE", "E");
            text = text.Replace("EH", "E");
            text = text.Replace("AE", "E");
            text = text.Replace("ÄH", "E");

            text = text.Replace("FF", "F");
            text = text.Replace("PH", "F");

            text = text.Replace("KK", "K");

            text = text.Replace("GG", "G");
            text = text.Replace("GK", "G");
            text = text.Replace("KG", "G");
            text = text.Replace("CK", "G");

            text = text.Replace("IE", "I");
            text = text.Replace("IH", "I");

            text = text.Replace("MM", "M");

            text = text.Replace("NN", "N");

            text = text.Replace("OO", "O");
            text = text.Replace("OH", "O");

            // SZ becomes SS, which is not collapsed afterwards.
            text = text.Replace("SZ", "SS");

            text = text.Replace("UH", "U");

            // GS, KS and CHS all count as X.
            text = text.Replace("GS", "X");
            text = text.Replace("KS", "X");
            text = text.Replace("CHS", "X");

            text = text.Replace("TZ", "Z");

            // A final H is dropped after the vowel-plus-H rules above have run.
            if (text.EndsWith("H"))
                text = text.Remove(text.Length - 1, 1);

            // Doppellauter wieder herstellen
            text = text.Replace("OE", "OE");
            text = text.Replace("OEH", "OE");

            text = text.Replace("UE", "UE");
            text = text.Replace("UEH", "UE");

            text = text.Replace("AI", "AI");
            text = text.Replace("AY", "AI");
            // EI and EY are written AI, so MEIR becomes MAIR; EU likewise becomes OI below.
            text = text.Replace("EI", "AI");
            text = text.Replace("EY", "AI");

            text = text.Replace("OI", "OI");
            text = text.Replace("EU", "OI");

            // MaxLength bounds the key; with the default 4, SCHMIDT becomes CHMID and then CHMI.
            return text.Substring(0, Math.Min(MaxLength, text.Length));
        }

    }
}
