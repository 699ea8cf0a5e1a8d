/*
 * Static helpers for reading and shaping text for SQL. They test for characters or substrings at a
 * position, skip over or find spaces and tabs, and read quoted strings in which a doubled quote
 * stands for one quote. GetDataType and TranslateDataType work as a pair: GetDataType is fed one
 * value after another and widens a type only as far as the values need, and TranslateDataType
 * turns the final type into a SQL column type name. SqlBuildValue and SqlBuildName escape values
 * and names before they are placed into statement text. The methods share no state.
 */
using System;
using System.Data.SqlTypes;

namespace SolreNia
{
    /// <summary>
    /// Various string manipulation routines
    /// </summary>
    public static class TextTools
    {
        /// <summary>
        /// Does a character matche at a given position?
        /// </summary>
        /// <param name="text">The text we are checking</param>
        /// <param name="pos">The position to check</param>
        /// <param name="chars">The characters that we must check</param>
        public static bool IsCharAt(string text, int pos, params char[] chars)
        {
            // A null text or a position outside the text gives false instead of throwing, so
            // callers may probe past either end.
            if (text == null)
                return false;
            if (pos < 0 || pos >= text.Length)
                return false;
            if (Array.IndexOf(chars, text[pos]) >= 0)
                return true;
            return false;
        }

        public static bool IsCharAt(string text, int pos, string chars)
        {
            if (text == null)
                return false;
            if (pos < 0 || pos >= text.Length)
                return false;
            // This overload needs a non-null chars string, because IndexOf is called on it
            // directly.
            if (chars.IndexOf(text[pos]) >= 0)
                return true;
            return false;
        }

        public static bool IsStringAt(string text, int pos, params string[] strings)
        {
            if (text == null)
                return false;
            if (pos < 0 || pos >= text.Length)
                return false;
            foreach (string s in strings)
            {
                // Compares at most s.Length characters from pos, case-sensitively and by current
                // culture. A string running past the end of text does not match. For example, text
                // "SELECT *" at pos 0 matches "SEL" but not "SELECTS".
                if (String.Compare(text, pos, s, 0, s.Length) == 0)
                    return true;
            }
            return false;
        }

        public static int FindNonSpace(string text, int start)
        {
            if (text == null)
                return -1;
            // Only space and tab count as blank here. The scan returns -1 when it reaches the end
            // without a match.
            while (true)
            {
                if (start >= text.Length)
                    return -1;
                char c = text[start];
                if (c != ' ' && c != '\t')
                    return start;
                start++;
            }
        }

        public static int FindSpace(string text, int start)
        {
            if (text == null)
                return -1;
            while (true)
            {
                if (start >= text.Length)
                    return -1;
                char c = text[start];
                if (c == ' ' || c == '\t')
                    return start;
                start++;
            }
        }

        public static string ParseQuotedText(string text, ref int pos)
        {
            if (text == null)
                return null;
            if (pos < 0 || pos >= text.Length)
                return null;

            // Whatever character stands at pos is taken as the quote, so the caller must place pos
            // on the opening quote. On return, pos is just past the closing quote.
            char quote = text[pos++];
            int from = pos;
            while (true)
            {
                // Text ending before a closing quote gives null.
                if (pos >= text.Length)
                    return null;
                if (text[pos] == quote)
                {
                    string res = text.Substring(from, pos - from);
                    pos++;
                    // A doubled quote is an escaped quote, handled by recursing from the second
                    // quote. For example, 'it''s' starting at pos 0 reads "it", recurses at the
                    // second quote to read "s", and returns "it's" with pos past the last quote.
                    if (pos < text.Length && text[pos] == quote)
                    {
                        res += quote + ParseQuotedText(text, ref pos);
                    }
                    return res;
                }
                pos++;
            }
        }

        /// <summary>
        /// Widens actualDataType until the text parses. Each test runs only while the type still
        /// equals its own type, so a failure falls through to the next, wider candidate, and a type
        /// never goes back to a narrower one. For example, starting from null, "12" fails bool and
        /// stops at ushort. Then "-5" fails ushort, uint and ulong and stops at short. Unsigned
        /// types are tried before signed ones, and parsing uses the current culture.
        /// </summary>
        public static Type GetDataType(string text, Type actualDataType)
        {
            if (actualDataType == typeof(string))
                return actualDataType;

            if (actualDataType == null)
                actualDataType = typeof(bool);
            bool b;
            if (actualDataType == typeof(bool) && !bool.TryParse(text, out b))
                actualDataType = typeof(ushort);
            ushort ui16;
            if (actualDataType == typeof(ushort) && !ushort.TryParse(text, out ui16))
                actualDataType = typeof(uint);
            uint ui32;
            if (actualDataType == typeof(uint) && !uint.TryParse(text, out ui32))
                actualDataType = typeof(ulong);
            ulong ui64;
            if (actualDataType == typeof(ulong) && !ulong.TryParse(text, out ui64))
                actualDataType = typeof(short);
            short i16;
            if (actualDataType == typeof(short) && !short.TryParse(text, out i16))
                actualDataType = typeof(int);
            int i32;
            if (actualDataType == typeof(int) && !int.TryParse(text, out i32))
                actualDataType = typeof(long);
            long i64;
            if (actualDataType == typeof(long) && !long.TryParse(text, out i64))
                actualDataType = typeof(float);
            float s;
            if (actualDataType == typeof(float) && !float.TryParse(text, out s))
                actualDataType = typeof(double);
            double f;
            if (actualDataType == typeof(double) && !double.TryParse(text, out f))
                actualDataType = typeof(decimal);
            decimal d;
            if (actualDataType == typeof(decimal) && !decimal.TryParse(text, out d))
                actualDataType = typeof(DateTime);
            DateTime dt;
            if (actualDataType == typeof(DateTime) && !DateTime.TryParse(text, out dt))
                actualDataType = typeof(SqlDateTime);
            // SqlDateTime and SqlMoney are tested with Parse, so a failure shows up as a caught
            // exception rather than a false result.
            if (actualDataType == typeof(SqlDateTime))
            {
                try
                {
                    SqlDateTime.Parse(text);
                }
                catch (Exception)
                {
                    actualDataType = typeof(SqlMoney);
                }
            }
            if (actualDataType == typeof(SqlMoney))
            {
                try
                {
                    SqlMoney.Parse(text);
                }
                catch (Exception)
                {
                    actualDataType = typeof(string);
                }
            }

            return actualDataType;
        }

        public static string TranslateDataType(Type type)
        {
            if (type == typeof(bool))
                return "BIT";

            // Every integer width maps to INTEGER, whatever its range.
            if (type == typeof(ushort) ||
                type == typeof(uint) ||
                type == typeof(ulong) ||
                type == typeof(short) ||
                type == typeof(int) ||
                type == typeof(long))
                return "INTEGER";

            if (type == typeof(float))
                return "REAL";
            if (type == typeof(double))
                return "FLOAT";
            if (type == typeof(decimal))
                return "DECIMAL";
            if (type == typeof(DateTime) || type == typeof(SqlDateTime))
                return "DATETIME";
            if (type == typeof(SqlMoney))
                return "MONEY";
            if (type == typeof(string))
                return "NVARCHAR";

            // A type not listed above comes back as its full CLR name.
            return type.ToString();
        }

        public static string SqlBuildValue(string text)
        {
            // Only doubles single quotes, for example O'Brien becomes O''Brien. The caller still
            // has to add the enclosing quotes. Null and empty text are returned unchanged.
            if (String.IsNullOrEmpty(text))
                return text;
            return text.Replace("'", "''");
        }

        /// <summary>
        /// Each part of a name (database.schema.table) in brackets, so that no name can end the statement; * stays
        /// </summary>
        public static string SqlBuildName(string name)
        {
            string[] parts = name.Split('.');
            // Each part is trimmed and loses any leading [ and trailing ]. Inner ] characters are
            // then doubled, and the part is wrapped in brackets. For example, "dbo.[my]table"
            // becomes "[dbo].[my]]table]". The name is split at every dot.
            for (int i = 0; i < parts.Length; i++)
                parts[i] = parts[i].Trim() == "*" ? "*" : "[" + parts[i].Trim().TrimStart('[').TrimEnd(']').Replace("]", "]]") + "]";
            return String.Join(".", parts);
        }
    }
}
