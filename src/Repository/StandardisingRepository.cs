/*
 * Reads standardization data from the table named "std" plus the given suffix. Three lists load
 * lazily, each with one query on first access, and stay cached for the life of the instance. They
 * hold the distinct standard values, the Value patterns whose Mode is '.Regex' compiled to Regex
 * objects, and the distinct modes that do not start with a dot. GetStandardValue runs a new query
 * on each call and returns the standard values mapped to a value, optionally within one mode.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using SolreNia.Data;

namespace SolreNia.Repository
{
    public class StandardisingRepository
    {
        private string[] _standardValues = null;
        private Regex[] _regularExpressions = null;
        private string[] _encoder = null;
        private string _table;

        public StandardisingRepository(string table)
        {
            _table = table;
        }

        public string[] StandardValues
        {
            get
            {
                // Filled once, so later changes to the table are not seen by this instance.
                if (_standardValues == null)
                {
                    ArrayList _temp = new ArrayList();
                    using (IReader reader = Repositories.Query("std" + _table, null, "DISTINCT StandardValue"))
                    {
                        Row row = null;
                        while ((row = reader.Read()) != null)
                        {
                            _temp.Add(row[0].ToString());
                        }
                    }
                    _standardValues = (string[])_temp.ToArray(typeof(string));
                }
                return _standardValues;
            }
        }

        public Regex[] RegularExpressions
        {
            get
            {
                if (_regularExpressions == null)
                {
                    ArrayList _temp = new ArrayList();
                    // A pattern that is not a valid regex makes the Regex constructor throw before
                    // the cache is assigned. The field stays null, so the next access runs the
                    // query again.
                    using (IReader reader = Repositories.Query("std" + _table, "Mode = '.Regex'", "DISTINCT Value"))
                    {
                        Row row = null;
                        while ((row = reader.Read()) != null)
                        {
                            _temp.Add(new Regex(row[0].ToString()));
                        }
                    }
                    _regularExpressions = (Regex[])_temp.ToArray(typeof(Regex));
                }
                return _regularExpressions;
            }
        }

        public string[] Encoder
        {
            get
            {
                if (_encoder == null)
                {
                    ArrayList _temp = new ArrayList();
                    // Modes starting with a dot, such as '.Regex', are excluded. In LIKE, '.' is
                    // literal and '%' matches the rest of the text.
                    using (IReader reader = Repositories.Query("std" + _table, "Mode NOT LIKE '.%'", "DISTINCT Mode"))
                    {
                        Row row = null;
                        while ((row = reader.Read()) != null)
                        {
                            _temp.Add(row[0].ToString());
                        }
                    }
                    _encoder = (string[])_temp.ToArray(typeof(string));
                }
                return _encoder;
            }
        }

        public string[] GetStandardValue(string value)
        {
            return GetStandardValue(value, null);
        }

        /// <summary>
        /// A null mode searches across all modes.
        /// </summary>
        public string[] GetStandardValue(string value, string mode)
        {
            ArrayList _temp = new ArrayList();
            // Single quotes are doubled to keep the literal intact, for example it's becomes
            // 'it''s'. A null value throws here.
            string where = "Value='" + value.Replace("'", "''") + "'";
            if (mode != null)
                where += " AND Mode = '" + mode.Replace("'", "''") + "'";
            using (IReader reader = Repositories.Query("std" + _table, where, "StandardValue"))
            {
                Row row = null;
                while ((row = reader.Read()) != null)
                {
                    _temp.Add(row[0].ToString());
                }
            }
            // Empty when nothing matches. The query has no DISTINCT, so a standard value repeats
            // once for each row that maps to it.
            return (string[])_temp.ToArray(typeof(string));
        }
    }
}
