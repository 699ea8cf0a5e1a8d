/*
 * Produces a code made of a normalized first letter followed by digits for the consonant groups of
 * the rest, up to MaxLength characters in total. Leading letter combinations are rewritten first.
 * A loop then gives each later character a digit, with some letters counting only before a vowel
 * or at the end, and appends that digit unless it is '0' or equals the last code character. For
 * example, PETER becomes BETER and then B36.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SolreNia.Text.Encoder
{
    public class PhonexPhoneticEncoder : BasePhoneticEncoder
    {
        protected override string DoEncode(string text)
        {
            // whitespaces entfernen
            text = text.Replace(" ", "");

            // KN and WR lose their first letter, PH becomes F, and a leading H is dropped.
            if (text.StartsWith("KN"))
                text = text.Remove(0, 1);

            if (text.StartsWith("WR"))
                text = text.Remove(0, 1);

            if (text.StartsWith("PH"))
                text = "F" + text.Remove(0, 2);

            if (text[0] == 'H')
                text = text.Remove(0, 1);

            if (text == "")
                return text;

            // A leading E, I, O, U or Y becomes A; the chain below then maps a leading K or Q to
            // C, P to B, J to G, V to F and Z to S.
            if ("EIOUY".IndexOf(text[0]) >= 0)
                text = "A" + text.Remove(0, 1);

            if (text[0] == 'K')
                text = "C" + text.Remove(0, 1);

            else if (text[0] == 'Q')
                text = "C" + text.Remove(0, 1);

            else if (text[0] == 'P')
                text = "B" + text.Remove(0, 1);

            else if (text[0] == 'J')
                text = "G" + text.Remove(0, 1);

            else if (text[0] == 'V')
                text = "F" + text.Remove(0, 1);

            else if (text[0] == 'Z')
                text = "S" + text.Remove(0, 1);

            // c carries over between iterations: a letter whose condition fails keeps the previous
            // character's digit, which then goes through the duplicate check again.
            char c = '0';
            int skip = 0;
            string code = "";

            for (int i = 0; i < text.Length && code.Length < MaxLength; i++)
            {
                // A skip set by M or N adds one to the loop's own increment, so the following
                // character is jumped over.
                i += skip;
                skip = 0;

                // After a skip, i may lie past the end, so the bounds are checked again.
                if (i < text.Length)
                {
                    if ("BPFV".IndexOf(text[i]) >= 0)
                        c = '1';
                    else if ("CSKGJQXZ".IndexOf(text[i]) >= 0)
                    {
                        // A final S gets no digit of its own.
                        if (text[i] != 'S' || i != text.Length - 1)
                            c = '2';
                    }
                    else if ("DT".IndexOf(text[i]) >= 0)
                    {
                        // A D or T followed by C gets no digit of its own.
                        if ((i == text.Length - 1 || text[i + 1] != 'C'))
                            c = '3';
                    }
                    else if (text[i] == 'L')
                    {
                        // L counts only at the end or before a vowel; R below follows the same
                        // rule.
                        if (i == text.Length - 1 || "AEIOUY".IndexOf(text[i + 1]) >= 0)
                            c = '4';
                    }
                    else if ("MN".IndexOf(text[i]) >= 0)
                    {
                        c = '5';
                        // An M or N before D or G also swallows that next letter.
                        if (i == text.Length - 1 || "DG".IndexOf(text[i + 1]) >= 0)
                            skip = 1;
                    }
                    else if (text[i] == 'R')
                    {
                        if ((i == text.Length - 1 || "AEIOUY".IndexOf(text[i + 1]) >= 0))
                            c = '6';
                    }
                    else
                        c = '0';

                    // The first character goes in as a letter; a later character adds its digit
                    // only when that digit is not '0' and differs from the last code character.
                    if (i != 0)
                        if (code.Length == 0 || c != code[code.Length - 1])
                            if (c != '0')
                                code += c;

                    if (i == 0)
                        code += text[i];
                }
            }

            // The loop stops once code reaches MaxLength, and this cut keeps that bound; the first
            // letter counts toward it.
            return code.Substring(0, Math.Min(code.Length, MaxLength));

        }
    }
}
