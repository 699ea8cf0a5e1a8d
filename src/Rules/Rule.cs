using System;
using System.Data;
using System.Data.SqlClient;
using SolreNia.Data;
using SolreNia.Data.Providers;

namespace SolreNia.Rules
{
    /// <summary>
    /// Class representing a rule
    /// </summary>
    public class Rule
    {
        private string              _ruleEvent;
        private string              _ruleCondition;
        private string              _ruleAction;
        private string              _code;
        private string              _category;
        private string              _status;
        private int                 _importance;
        private DateTime            _created;
        private DateTime            _updated;
        private string              _table;
        private int?                _invalid;
        private int?                _valid;
        private double?             _indicator;
        /// <summary>
        /// Marker prefix of a table expression. Its length of 5 is also the offset where the
        /// expression text starts.
        /// </summary>
        private const string        _BOOL = "BOOL{";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ruleEvent">Rule event, can be "OnInsert", "OnUpdate", "OnChange", "OnDelete", "OnTimer(x)", "OnApplication", or empty</param>
        /// <param name="ruleCondition">Rule condition/boolean expression, can be an empty string ("")</param>
        /// <param name="ruleAction">Rule action, can be an empty string ("")</param>
        /// <param name="code">Rule code</param>
        /// <param name="category">Category</param>
        /// <param name="status">Status, "active" or "inactive"</param>
        /// <param name="importance">Importance</param>
        /// <param name="table">Rule table name</param>
        public Rule(string ruleEvent, string ruleCondition, string ruleAction, string code, string category, string status, int importance, string table)
            : this(ruleEvent, ruleCondition, ruleAction, code, category, status, importance, DateTime.Now, DateTime.Now, table)
        {
            // do nothing
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ruleEvent">Rule event, can be "OnInsert", "OnUpdate", "OnChange", "OnDelete", "OnTimer(x)", "OnApplication", or empty</param>
        /// <param name="ruleCondition">Rule condition/boolean expression, can be an empty string ("")</param>
        /// <param name="ruleAction">Rule action, can be an empty string ("")</param>
        /// <param name="code">Rule code</param>
        /// <param name="category">Category</param>
        /// <param name="status">Status, "active" or "inactive"</param>
        /// <param name="importance">Importance</param>
        /// <param name="created">Created</param>
        /// <param name="updated">Updated</param>
        /// <param name="table">Rule table name</param>
        public Rule(string ruleEvent, string ruleCondition, string ruleAction, string code, string category, string status, int importance, DateTime created, DateTime updated, string table)
            : this(ruleEvent, ruleCondition, ruleAction, code, category, status, importance, created, updated, table, null, null, null)
        {
            // do nothing
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ruleEvent">Rule event, can be "OnInsert", "OnUpdate", "OnChange", "OnDelete", "OnTimer(x)", "OnApplication", or empty</param>
        /// <param name="ruleCondition">Rule condition/boolean expression, can be an empty string ("")</param>
        /// <param name="ruleAction">Rule action, can be an empty string ("")</param>
        /// <param name="code">Rule code</param>
        /// <param name="category">Category</param>
        /// <param name="status">Status, "active" or "inactive"</param>
        /// <param name="importance">Importance</param>
        /// <param name="created">Created</param>
        /// <param name="updated">Updated</param>
        /// <param name="table">Rule table name</param>
        /// <param name="invalid">Invalid count</param>
        /// <param name="valid">Valid count</param>
        /// <param name="indicator">Indicator</param>
        public Rule(string ruleEvent, string ruleCondition, string ruleAction, string code, string category, string status, int importance, DateTime created, DateTime updated, string table, int? invalid, int? valid, float? indicator)
        {
            // perform basic testing for null or empty strings
            if (string.IsNullOrEmpty(status))
            {
                throw new ArgumentException("Status must be one of the three following items: active, inactive");
            }
            
            // convert everything to lower key and test
            status = status.ToLower().Trim();
            // Status is trimmed and lower-cased first, so " Active " is accepted and stored as
            // "active".
            if (status != "active" && status != "inactive")
            {
                throw new ArgumentException("Status must be one of the three following items: active, inactive");
            }
            
            // A null or empty event skips validation and is stored as given.
            if (!string.IsNullOrEmpty(ruleEvent))
            {
                ruleEvent = ruleEvent.ToLower().Trim();
                // Any event starting with "ontimer" is accepted, so "OnTimer(5)" passes and is
                // stored as "ontimer(5)".
                if (ruleEvent != "oninsert" && ruleEvent != "onupdate" && ruleEvent != "onchange" && ruleEvent != "ondelete" && !ruleEvent.StartsWith("ontimer") && ruleEvent != "onapplication")
                {
                    throw new ArgumentException("RuleEvent must be one of the following items: OnInsert, OnUpdate, OnChange, OnDelete, OnTimer, OnApplication or empty");
                }
            }
            
            // The stored event is the lower-cased, trimmed form, not the caller's casing.
            _ruleEvent = ruleEvent;
            _ruleCondition = ruleCondition;
            _ruleAction = ruleAction;
            _code = code;
            _category = category;
            _status = status;
            _importance = importance;
            _created = created;
            _updated = updated;
            _table = table;
            _invalid = invalid;
            _valid = valid;
            // The float is widened to double, so values show float precision. For example, 0.1f
            // becomes 0.100000001490116.
            _indicator = indicator == null ? (double?)null : (double)indicator.Value;
        }

        /// <summary>
        /// Rule event, can be "OnInsert", "OnUpdate", "OnChange", "OnDelete", "OnTimer(x)", "OnApplication", or empty
        /// </summary>
        public string RuleEvent { get { return _ruleEvent; } }

        /// <summary>
        /// Rule condition/boolean expression, can be an empty string ("")
        /// </summary>
        public string RuleCondition { get { return _ruleCondition; } }

        /// <summary>
        /// Rule condition/boolean expression converted to SQL, with IF and THEN statements removed
        /// </summary>
        public string RuleConditionSQL { get { return convert(_ruleCondition, false); } }

        /// <summary>
        /// Rule condition/boolean expression converted to SQL, negatived, with IF and THEN statements removed
        /// </summary>
        public string RuleConditionNegativedSQL { get { return convert(_ruleCondition, true); } }

        /// <summary>
        /// Rule action, can be an empty string ("")
        /// </summary>
        public string RuleAction { get { return _ruleAction; } }

        /// <summary>
        /// Rule code
        /// </summary>
        public string Code { get { return _code; } }

        /// <summary>
        /// Category
        /// </summary>
        public string Category { get { return _category; } }

        /// <summary>
        /// Status, "active" or "inactive"
        /// </summary>
        public string Status { get { return _status; } }

        /// <summary>
        /// Importance
        /// </summary>
        public int Importance { get { return _importance; } }

        /// <summary>
        /// Created
        /// </summary>
        public DateTime Created { get { return _created; } }

        /// <summary>
        /// Updated
        /// </summary>
        public DateTime Updated { get { return _updated; } }

        /// <summary>
        /// Rule table name
        /// </summary>
        public string Table { get { return _table; } }
        
        /// <summary>
        /// Invalid count
        /// </summary>
        public int? Invalid { get { return _invalid; } }
        
        /// <summary>
        /// Valid count
        /// </summary>
        public int? Valid { get { return _valid; } }
        
        /// <summary>
        /// Indicator
        /// </summary>
        public double? Indicator { get { return _indicator; } }

        /// <summary>
        /// Invalid count from SELECT query
        /// </summary>
        public int InvalidActual
        {
            get
            {
                using (SqlServerProvider provider = new SqlServerProvider())
                {
                    if (!IsTableExpression)
                    {
                        // COUNT(*) returns an int, so the first value of the result is cast
                        // straight to int.
                        return (int)provider.GetTableReader("SELECT COUNT(*) AS [Count] FROM " + Table + " WHERE " + RuleConditionNegativedSQL).Read(0)[0];
                    }
                    // A table expression gives one result for the whole rule, so the count is only
                    // ever 0 or 1.
                    return EvaluateExpression() ? 0 : 1;
                }
            }
        }

        /// <summary>
        /// Valid count from SELECT query
        /// </summary>
        public int ValidActual
        {
            get
            {
                using (SqlServerProvider provider = new SqlServerProvider())
                {
                    if (!IsTableExpression)
                    {
                        return (int)provider.GetTableReader("SELECT COUNT(*) AS [Count] FROM " + Table + " WHERE " + RuleConditionSQL).Read(0)[0];
                    }
                    // Same single result as InvalidActual, with 1 meaning the expression held.
                    return EvaluateExpression() ? 1 : 0;
                }
            }
        }

        /// <summary>
        /// Returns True if the rule condition is a table expression, which is of the format BOOL{...}
        /// </summary>
        public bool IsTableExpression
        {
            get
            {
                // A missing condition is never a table expression, so the counts go through the
                // plain SQL path, which matches every row.
                if (string.IsNullOrEmpty(RuleCondition))
                {
                    return false;
                }
                // Both the "BOOL{" marker and some '}' must be present. The marker match is
                // case-sensitive.
                return RuleCondition.IndexOf(_BOOL) != -1 && RuleCondition.IndexOf('}') != -1;
            }
        }

        /// <summary>
        /// Reads invalid table
        /// </summary>
        /// <returns>Invalid table</returns>
        public IReader ReadInvalid()
        {
            // There is no using block because the reader built from this provider is returned to
            // the caller.
            SqlServerProvider provider = new SqlServerProvider();
            return provider.GetTableReader("SELECT * FROM " + Table + " WHERE " + RuleConditionNegativedSQL);
        }

        /// <summary>
        /// Reads valid table
        /// </summary>
        /// <returns>Valid table</returns>
        public IReader ReadValid()
        {
            SqlServerProvider provider = new SqlServerProvider();
            return provider.GetTableReader("SELECT * FROM " + Table + " WHERE " + RuleConditionSQL);
        }

        /// <summary>
        /// Evaluates the table expression
        /// </summary>
        /// <returns>Value of first boolean parameter</returns>
        public bool EvaluateExpression()
        {
            if (!IsTableExpression)
            {
                throw new ArgumentException("Table expression must be embedded in curly braces");
            }

            // @bool is omitted here because it comes in as the output parameter. A second DECLARE
            // of @bool would clash with it.
            string query = TableExpressionSQL(false);

            SqlParameter boolParam = new SqlParameter("@bool", SqlDbType.Bit);
            boolParam.Direction = ParameterDirection.Output;
            using (SqlServerProvider provider = new SqlServerProvider())
            {
                provider.ExecuteNonQuery(query, new IDbDataParameter[]{ boolParam });
            }
            // Both branches of the generated IF set @bool, so after the batch runs the parameter
            // holds 1 or 0.
            return (bool)boolParam.Value;
        }

        /// <summary>
        /// Returns a table-expression SQL statement
        /// </summary>
        /// <param name="withBool">Whether or not to include the BOOL declaration, sometimes omitted for debugging</param>
        /// <returns>Query as a string</returns>
        public string TableExpressionSQL(bool withBool)
        {
            // The last '}' closes the expression, so braces inside it are kept. For "BOOL{(SELECT
            // MAX(x) FROM t)} > 5", lastBracket is 27, firstPortion is "(SELECT MAX(x) FROM t)"
            // and the comparison is " > 5".
            int lastBracket = RuleCondition.LastIndexOf('}');
            string ruleCondition = RuleCondition.Substring(lastBracket + 1);
            // The condition must start with "BOOL{", because the expression is taken from offset 5
            // (the marker length) onward.
            string firstPortion = RuleCondition.Substring(_BOOL.Length, lastBracket - _BOOL.Length);

            string query = "";
            if (withBool)
            {
                query += "DECLARE @bool BIT\n";
            }

            // The value is held as sql_variant, so the expression can return any scalar type
            // before the comparison is applied.
            query += "DECLARE @value sql_variant\n" +
                     "SET @value = " + firstPortion + "\n" +
                     "IF @value " + ruleCondition + "\n" +
                     "  SET @bool = 1\n" +
                     "ELSE\n" +
                     "  SET @bool = 0\n";

            return query;
        }

        /// <summary>
        /// Rewrites the stored IF/THEN text as a WHERE predicate. With "IF a = 1 THEN b = 2" the
        /// plain form is "a = 1 AND ( b = 2 )" and the negated form is "a = 1 AND NOT ( b = 2 )".
        /// Rows where the IF part is false match neither form, so the valid and invalid counts can
        /// add up to less than the row count.
        /// </summary>
        private string convert(string ruleCondition, bool negatived)
        {
            // without a condition every record is valid
            if (string.IsNullOrEmpty(ruleCondition))
                return negatived ? "1 = 0" : "1 = 1";
            if (negatived)
            {
                // Only the THEN text is negated, so the IF part still limits which rows are
                // checked.
                if (ruleCondition.IndexOf(" THEN ") >= 0)
                {
                    ruleCondition = ruleCondition.Replace(" THEN ", " AND NOT ( ") + " )";
                }
                else
                {
                    // Without THEN the whole condition is negated. The leading space is harmless
                    // in the WHERE clause.
                    ruleCondition = " NOT ( " + ruleCondition + " )";
                }
            }
            else
            {
                if (ruleCondition.IndexOf(" THEN ") >= 0)
                {
                    ruleCondition = ruleCondition.Replace(" THEN ", " AND ( ") + " )";
                }
            }
            // Every "IF " is removed, wherever it appears, not only the leading one.
            return ruleCondition.Replace("IF ", "");
        }
    }
}
