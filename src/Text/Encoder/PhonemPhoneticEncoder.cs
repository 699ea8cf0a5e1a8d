/*
 * Reduces text to a key by applying a fixed chain of string replacements, dropping letters outside
 * the code alphabet, and passing the rest to a PhoneticCodeBuilder that is limited to MaxLength
 * and whose ToString gives the result.
 */
using System;
using System.Text;


namespace SolreNia.Text.Encoder
{
    public class PhonemPhoneticEncoder : BasePhoneticEncoder
    {

        protected override string DoEncode(string text)
        {
            PhoneticCodeBuilder b = new PhoneticCodeBuilder(MaxLength);
            b.Distinct = false;
            text = text.Replace(" ", "");
            text = text.Replace("UE", "Y");
            text = text.Replace("AE", "E");
            text = text.Replace("PF", "V");
            text = text.Replace("SC", "C");
            text = text.Replace("SZ", "C");
            text = text.Replace("CZ", "C");
            text = text.Replace("TZ", "C");
            text = text.Replace("TS", "C");
            text = text.Replace("KS", "X");
            text = text.Replace("QU", "KW");
            text = text.Replace("OE", "Ö");
            text = text.Replace("EI", "AY");
            text = text.Replace("EY", "AY");
            text = text.Replace("EU", "OY");
            text = text.Replace("OU", "U");
            text = text.Replace("Z", "C");
            text = text.Replace("K", "C");
            text = text.Replace("G", "C");
            text = text.Replace("Q", "C");
            // Each replacement sees the output of the earlier ones. For example, EI first becomes
            // AY, and then A becomes E, which leaves EY.
            text = text.Replace("A", "E");
            text = text.Replace("U", "Y");
            text = text.Replace("I", "Y");
            text = text.Replace("J", "Y");
            text = text.Replace("F", "V");
            text = text.Replace("W", "V");
            text = text.Replace("P", "B");
            text = text.Replace("T", "D");
            text = text.Replace("J", "Y");

            string newText = "";
            foreach (char c in text)
            {
                if ("ABCDLMNORSUVWXYÖ".IndexOf(c) >= 0)
                {
                    newText += c;
                }
            }

            text = newText;
            // The filtered text is added only when something remains, and only then is Distinct
            // switched on.
            if (text != "")
            {
                b.Distinct = true;
                b.Add(text);
            }

            return b.ToString();
        }

    }
}
