/*
 * Sorts values or types into broad kinds: string, integer, floating point, date/time or unknown.
 * It also unwraps SqlTypes values into plain CLR values, checks by hand whether text has the shape
 * of an integer or a number, and converts between text and values, including type names to Type
 * objects. Each classifier takes either a Type or an instance: an argument that is itself a Type
 * is judged as that type, anything else by its runtime type. The class keeps no state.
 */
using System;
using System.Data.SqlTypes;

namespace SolreNia
{
    public static class TypeTools
    {
        public static TypeCategory GetCategory(object obj)
        {
            if (obj == null)
                return TypeCategory.Null;

            // Passing typeof(int) is classified as int, not as System.Type, so callers may pass
            // either column types or values.
            Type t = obj as Type;
            if (t == null)
                t = obj.GetType();
            if (t == typeof(string) || t == typeof(SqlString))
                return TypeCategory.String;
            if (t == typeof(short) ||
                t == typeof(int) ||
                t == typeof(long) ||
                t == typeof(ushort) ||
                t == typeof(uint) ||
                t == typeof(ulong) ||
                t == typeof(SqlInt16) ||
                t == typeof(SqlInt32) ||
                t == typeof(SqlInt64))
                return TypeCategory.Integer;
            // decimal, SqlDecimal and SqlMoney count as floating point here. byte, char, bool and
            // SqlBoolean match no list and fall through to Unknown.
            if (t == typeof(float) ||
                t == typeof(double) ||
                t == typeof(SqlDecimal) ||
                t == typeof(SqlDouble) ||
                t == typeof(SqlMoney) ||
                t == typeof(SqlSingle) ||
                t == typeof(decimal))
                return TypeCategory.FloatingPoint;
            if (t == typeof(DateTime) || t == typeof(SqlDateTime))
                return TypeCategory.DateTime;

            return TypeCategory.Unknown;
        }

        public static bool IsStringType(object obj)
        {
            if (obj == null)
                return false;
            Type t = obj as Type;
            if (t == null)
                t = obj.GetType();

            if (t == typeof(string) ||
                t == typeof(SqlString))
                return true;

            return false;
        }

        public static bool IsNumberType(object obj)
        {
            if (obj == null)
                return false;
            Type t = obj as Type;
            if (t == null)
                t = obj.GetType();

            // The list is exactly the union of the integer and floating-point lists in
            // IsIntegerType and IsFloatingPointType. A type added to one of those must be added
            // here too.
            if (t == typeof(short) ||
                t == typeof(int) ||
                t == typeof(long) ||
                t == typeof(ushort) ||
                t == typeof(uint) ||
                t == typeof(ulong) ||
                t == typeof(float) ||
                t == typeof(double) ||
                t == typeof(decimal) ||
                t == typeof(SqlDecimal) ||
                t == typeof(SqlDouble) ||
                t == typeof(SqlInt16) ||
                t == typeof(SqlInt32) ||
                t == typeof(SqlInt64) ||
                t == typeof(SqlMoney) ||
                t == typeof(SqlSingle))
                return true;

            return false;
        }

        public static bool IsIntegerType(object obj)
        {
            if (obj == null)
                return false;
            Type t = obj as Type;
            if (t == null)
                t = obj.GetType();

            if (t == typeof(short) ||
                t == typeof(int) ||
                t == typeof(long) ||
                t == typeof(ushort) ||
                t == typeof(uint) ||
                t == typeof(ulong) ||
                t == typeof(SqlInt16) ||
                t == typeof(SqlInt32) ||
                t == typeof(SqlInt64))
                return true;

            return false;
        }

        public static bool IsFloatingPointType(object obj)
        {
            if (obj == null)
                return false;
            Type t = obj as Type;
            if (t == null)
                t = obj.GetType();

            if (t == typeof(float) ||
                t == typeof(double) ||
                t == typeof(decimal) ||
                t == typeof(SqlDecimal) ||
                t == typeof(SqlDouble) ||
                t == typeof(SqlSingle) ||
                t == typeof(SqlMoney))
                return true;

            return false;
        }

        public static bool IsDateTimeType(object obj)
        {
            if (obj == null)
                return false;
            Type t = obj as Type;
            if (t == null)
                t = obj.GetType();

            if (t == typeof(DateTime) ||
                t == typeof(SqlDateTime))
                return true;

            return false;
        }

        /// <summary>
        /// Unwraps a SqlTypes wrapper to its CLR value. Plain CLR values, null and wrapper types
        /// not listed all give null. A wrapper holding SQL NULL throws SqlNullValueException from
        /// its Value or its cast.
        /// </summary>
        public static object GetSQLValue(object obj)
        {
            if (obj is SqlBoolean)
                return (bool)(SqlBoolean)obj;
            if (obj is SqlByte)
                return (byte)(SqlByte)obj;
            if (obj is SqlBytes)
                return ((SqlBytes)obj).Value;
            if (obj is SqlChars)
                return ((SqlChars)obj).Value;
            if (obj is SqlDateTime)
                return ((SqlDateTime)obj).Value;
            if (obj is SqlDecimal)
                return ((SqlDecimal)obj).Value;
            if (obj is SqlDouble)
                return ((SqlDouble)obj).Value;
            if (obj is SqlGuid)
                return ((SqlGuid)obj).Value;
            if (obj is SqlInt16)
                return (short)(SqlInt16)obj;
            if (obj is SqlInt32)
                return (int)(SqlInt32)obj;
            if (obj is SqlInt64)
                return (long)(SqlInt64)obj;
            if (obj is SqlMoney)
                return ((SqlMoney)obj).Value;
            if (obj is SqlSingle)
                return ((SqlSingle)obj).Value;
            if (obj is SqlString)
                return ((SqlString)obj).Value;
            if (obj is SqlXml)
                return ((SqlXml)obj).Value;

            return null;
        }

        public static bool IsInteger(string text)
        {
            if (text == null)
                return false;

            int c = text.Length;
            if (c == 0)
                return false;

            int i = 0;
            // A leading minus is allowed and no range is checked. For example, "-042" and
            // "99999999999999999999" pass, while "+5" and "1 000" fail. Char.IsDigit also accepts
            // non-ASCII decimal digits.
            if (text[i] == '-')
                i++;
            while (i < c)
            {
                if (!Char.IsDigit(text[i]))
                    return false;
                i++;
            }
            return true;
        }

        public static bool IsNumber(string text)
        {
            if (text == null)
                return false;

            int c = text.Length;
            if (c == 0)
                return false;

            int i = 0;
            if (text[i] == '-')
                i++;
            // Either '.' or ',' may appear any number of times, but never two in a row. For
            // example, "1.234,5" passes and "1..2" fails.
            bool separator = false;
            while (i < c)
            {
                char ch = text[i];
                if (Char.IsDigit(ch))
                {
                    separator = false;
                }
                else
                {
                    if (ch != '.' && ch != ',')
                        return false;
                    if (separator)
                        return false;
                    separator = true;
                }
                i++;
            }
            return true;
        }

        public static bool IsDateTime(string text)
        {
            DateTime dt;
            if (String.IsNullOrEmpty(text))
                return false;
            // Parsing uses the current culture, so the same text can pass on one server and fail
            // on another.
            return DateTime.TryParse(text, out dt);
        }

        public static Type GetType(string type)
        {
            if (String.IsNullOrEmpty(type))
                return null;
            // Matching ignores case, and several aliases lead to one type. Note that "money" maps
            // to decimal and "int8" to char. A name not listed throws ArgumentException, while
            // null or empty gives null.
            switch (type.ToLower())
            {
                case "string":
                case "text":
                    return typeof(string);
                case "char":
                case "int8":
                    return typeof(char);
                case "short":
                case "int16":
                    return typeof(short);
                case "int":
                case "int32":
                    return typeof(int);
                case "long":
                case "int64":
                    return typeof(long);
                case "byte":
                case "uint8":
                    return typeof(byte);
                case "ushort":
                case "uint16":
                    return typeof(ushort);
                case "uint":
                case "uint32":
                    return typeof(uint);
                case "ulong":
                case "uint64":
                    return typeof(ulong);
                case "float":
                case "float32":
                case "single":
                    return typeof(float);
                case "double":
                case "float64":
                    return typeof(double);
                case "decimal":
                case "money":
                    return typeof(decimal);
                case "bool":
                case "boolean":
                case "bit":
                    return typeof(bool);
                case "datetime":
                case "date":
                case "time":
                case "timestamp":
                    return typeof(DateTime);
            }
            throw new ArgumentException(String.Format("Type '{0}' is unknwon.", type));
        }

        public static object FromString(string text, Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (text == null)
                return null;
    
            // Enum names are parsed ignoring case. A Type target goes through GetType above, so
            // text such as "int32" or "bool" becomes a Type. Everything else uses
            // Convert.ChangeType with the current culture. Null text gives null even for value
            // types.
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            else if (type == typeof(Type))
            {
                return GetType(text);
            }
            else
                return Convert.ChangeType(text, type);
        }

        public static string ToString(object obj)
        {
            if (obj == null)
                return null;
            // Returns only the short name, for example "Int32" or "Double". After lowering, such
            // names match the cases in GetType, so a Type written here can be read back.
            if (obj is Type)
                return ((Type)obj).Name;
            // The "s" format gives the sortable pattern yyyy-MM-ddTHH:mm:ss, which does not depend
            // on culture.
            if (obj is DateTime)
                return ((DateTime)obj).ToString("s");

            return obj.ToString();
        }
    }
}
