using System;
using System.Collections.Generic;
using SolreNia.Data;
using SolreNia.Repository;

namespace SolreNia.Rules
{
    /// <summary>
    /// Holds all the rules in a static list that will be stored in the database 
    /// </summary>
    public class RuleManager
    {
        /// <summary>
        /// Local cache of the rules
        /// </summary>
        private static System.Collections.Generic.List<Rule> _rules = null;

        /// <summary>
        /// Returns all rules.
        /// </summary>
        public static List<Rule> Rules
        {
            get
            {
                // Rules are loaded once. Later database changes are not seen until RefreshRules
                // runs.
                if (_rules == null)
                {
                    // lade aus der DB
                    RefreshRules();
                }
                return _rules;
            }
        }

        /// <summary>
        /// Gets a list of RuleTrend objects
        /// </summary>
        public static List<RuleTrend> RulesTrend
        {
            get
            {
                List<RuleTrend> trendList = new List<RuleTrend>();
                // Trend rows are read from the database on every access and are not cached.
                using (IReader rows = Repositories.Query("RulesTrend", null, "Code, Date, Invalid, Valid, Indicator"))
                {
                    Row row = null;
                    while ((row = rows.Read()) != null)
                    {
                        string code = (string)row[0];
                        DateTime date = (DateTime)row[1];
                        int invalid = (int)row[2];
                        int valid = (int)row[3];
                        // "as float?" gives null for DBNull and also for any boxed type other than
                        // float.
                        float? indicator = row[4] as float?;

                        trendList.Add(new RuleTrend(code, date, invalid, valid, indicator));
                    }
                }
                return trendList;
            }
        }

        /// <summary>
        /// Gets a rule for the given code.
        /// </summary>
        /// <param name="code">Rule code</param>
        /// <returns>Rule with given code or null</returns>
        public Rule this[string code]
        {
            get
            {
                // The comparison ignores case using the current culture, and a null code throws.
                foreach (Rule rule in Rules)
                {
                    if (rule.Code.ToLower() == code.ToLower())
                        return rule;
                }
                return null;
            }
        }

        /// <summary>
        /// Inserts a rule into the rule repository.
        /// </summary>
        /// <param name="rule">rule to insert</param>
        /// <returns>Non query result</returns>
        public static int InsertRule(Rule rule)
        {
            // The check runs before the write, so a rule that fails it throws and nothing is
            // stored.
            CheckRuleSyntax(rule);
            return Repositories.Insert("Rules",
                "Code, RuleEvent, RuleCondition, RuleAction, Category, Status, Importance, Created, Updated, [Table]",
                String.Format("'{0}', '{1}', '{2}', '{3}', '{4}', '{5}', {6}, DEFAULT, DEFAULT, '{7}'",
                    TextTools.SqlBuildValue(rule.Code),
                    TextTools.SqlBuildValue(rule.RuleEvent),
                    TextTools.SqlBuildValue(rule.RuleCondition),
                    TextTools.SqlBuildValue(rule.RuleAction),
                    TextTools.SqlBuildValue(rule.Category),
                    TextTools.SqlBuildValue(rule.Status),
                    rule.Importance,
                    TextTools.SqlBuildValue(rule.Table)));
        }

        /// <summary>
        /// Updates a rule in the rule repository.
        /// </summary>
        /// <param name="code">rule code</param>
        /// <param name="rule">rule to update</param>
        /// <returns>Non query result</returns>
        public static int UpdateRule(string code, Rule rule)
        {
            CheckRuleSyntax(rule);
            // The row is found by the trimmed old code, while rule.Code becomes the new code, so
            // an update can rename a rule.
            return Repositories.Update("Rules",
                String.Format("Code='{0}', RuleEvent='{1}', RuleCondition='{2}', RuleAction='{3}', Category='{4}', Status='{5}', Importance={6}, Updated=GETDATE(), [Table]='{7}' ",
                    TextTools.SqlBuildValue(rule.Code),
                    TextTools.SqlBuildValue(rule.RuleEvent),
                    TextTools.SqlBuildValue(rule.RuleCondition),
                    TextTools.SqlBuildValue(rule.RuleAction),
                    TextTools.SqlBuildValue(rule.Category),
                    TextTools.SqlBuildValue(rule.Status),
                    rule.Importance,
                    TextTools.SqlBuildValue(rule.Table)),
                "Code = '" + TextTools.SqlBuildValue(code.Trim()) + "'");
        }

        /// <summary>
        /// Deletes a rule from the rule repository.
        /// </summary>
        /// <param name="code">code of the rule to deleter</param>
        /// <returns>Non query result</returns>
        public static int DeleteRule(string code)
        {
            return Repositories.Delete("Rules",
                "Code = '" + TextTools.SqlBuildValue(code) + "'");
        }

        /// <summary>
        /// Logs the result of the given rule.
        /// </summary>
        /// <param name="rule">rule that result should be logged</param>
        /// <param name="invalid">true if the result of the rule is negative, false if the value conforms the rule</param>
        /// <returns>non query result</returns>
        public static int Log(Rule rule, bool invalid)
        {
            // Invalid is stored as 1 or 0.
            return Repositories.Insert("RulesLog", "Code, Invalid",
                String.Format("'{0}', {1}",
                TextTools.SqlBuildValue(rule.Code),
                invalid ? "1" : "0"));
        }

        /// <summary>
        /// Updates the statistics of the given rule.
        /// </summary>
        /// <param name="rule">rule that statistics to update</param>
        /// <returns>non query result</returns>
        public static int UpdateStatistics(Rule rule, string group)
        {
            // Rules without a condition are skipped and report 0 rows.
            if (String.IsNullOrEmpty(rule.RuleCondition))
                return 0;

            int invalidActual = rule.InvalidActual;
            int validActual = rule.ValidActual;
            double full = invalidActual + validActual;
            // The indicator is the percentage of valid results, written in invariant culture so
            // the decimal point stays a dot in SQL. 3 valid and 1 invalid give 75, and no results
            // give the literal NULL.
            string indicator = (full > 0) ? ((double)((double)validActual / full) * 100.0).ToString(System.Globalization.CultureInfo.InvariantCulture) : "NULL";

            // Insert into trend
            string values = String.Format("'{0}', GETDATE(), {1}, {2}, {3}, '{4}'",
                TextTools.SqlBuildValue(rule.Code),
                invalidActual,
                validActual,
                indicator,
                group == null ? null : group.Replace("'", "''"));
            // A null group formats as an empty string, so it is stored as '' rather than NULL. The
            // trend row is written before the Rules row is updated.
            Repositories.Insert("RulesTrend", "Code, Date, Invalid, Valid, Indicator, [Group]", values);

            // Update rules
            values = String.Format("Invalid = {0}, Valid = {1}, Indicator = {2}",
                invalidActual, validActual, indicator);
            string where = "Code = '" + TextTools.SqlBuildValue(rule.Code) + "'";

            return Repositories.Update("Rules", values, where);
        }

        /// <summary>
        /// Retrieves a list of aggregated indicattors for each stored interval.
        /// </summary>
        /// <param name="start">start of the requested interval</param>
        /// <param name="end">end of the requested interval</param>
        /// <returns>list of aggregated indicators</returns>
        public static List<AggregateIndicator> AggregateIndicator(string where, DateTime? start, DateTime? end)
        {
            List<AggregateIndicator> list = new List<AggregateIndicator>();

            // An end without a start is dropped, which returns the overall figure. A start without
            // an end runs to now.
            if (!start.HasValue)
                end = null;
            if (start.HasValue && !end.HasValue)
                end = DateTime.Now;

            if (!end.HasValue && !start.HasValue)
            {
                // Importance-weighted average of the indicators. Importance 2 at 80 and importance
                // 1 at 50 give (160+50)/3 = 70, in one row with no date.
                using (IReader reader = Repositories.Query("Rules", where, "SUM(importance * indicator)/ SUM(Importance) AS Indicator"))
                {
                    Row row = null;
                    while ((row = reader.Read()) != null)
                    {
                        double? indicator = null;
                        if (!(row[0] is DBNull))
                            indicator = (double)row[0];
                        list.Add(new AggregateIndicator(indicator, null));
                    }
                }
                return list;
            }

            // A start before 1970 keeps its month, day and time but moves to 1970. An end before
            // 1970 moves to the current year. A 29 February carried into a non-leap year throws.
            if (start.Value.Year < 1970)
                start = new DateTime(1970, start.Value.Month, start.Value.Day, start.Value.Hour, start.Value.Minute, start.Value.Second, start.Value.Millisecond, start.Value.Kind);
            if (end.Value.Year < 1970)
                end = new DateTime(DateTime.Now.Year, end.Value.Month, end.Value.Day, end.Value.Hour, end.Value.Minute, end.Value.Second, end.Value.Millisecond, end.Value.Kind);

            // The dates are written with the current culture's default format, which SQL Server
            // must be able to parse.
            string condition = String.Format("Rules.Code = RulesTrend.Code AND RulesTrend.Date BETWEEN '{0}' AND '{1}'", start, end);
            if (!String.IsNullOrEmpty(where))
                condition += " AND " + where;

            // GROUP BY is appended to the where text. This relies on Query putting the where text
            // last.
            condition += " GROUP BY RulesTrend.[Group]";

            using (IReader reader = Repositories.Query("Rules,RulesTrend", condition, "RulesTrend.[Group], SUM( Rules.Importance * RulesTrend.Indicator ) / SUM( Rules.Importance ) AS Indicator"))
            {
                Row row = null;
                while ((row = reader.Read()) != null)
                {
                    // a group without a date (NULL or empty) gives no date
                    string group = (row[0] as string ?? "").Split(new char[] { '#' })[0];
                    double? indicator = null;
                    if (!(row[1] is DBNull))
                        indicator = (double)row[1];
                    DateTime dt;
                    // Only the text before the first '#' is parsed as the date, using the current
                    // culture. Text that does not parse gives a null date.
                    list.Add(new AggregateIndicator(indicator, DateTime.TryParse(group, out dt) ? dt : (DateTime?)null));
                }
            }

            return list;
        }

        /// <summary>
        /// Checks the all the expression and throws an exception it these doesn't contain valid TSQL Syntax
        /// </summary>
        public static void CheckRuleSyntax(Rule rule)
        {
            // Table expressions are checked as their generated SQL, and other rules check the
            // condition against their table. The action is always checked, and any error is sent
            // to the SQL client when inside SQL CLR, then rethrown.
            try
            {
                if (rule.IsTableExpression)
                {
                    checkTableExpression(rule.TableExpressionSQL(true));
                }
                else
                {
                    checkRuleCondition(rule.RuleCondition, rule.Table);
                }
                checkRuleAction(rule.RuleAction);
            }
            catch (Exception e)
            {
                if (Microsoft.SqlServer.Server.SqlContext.IsAvailable)
                    Microsoft.SqlServer.Server.SqlContext.Pipe.Send("Syntax error in rule: " + e.Message);
                throw e;
            }
            if (Microsoft.SqlServer.Server.SqlContext.IsAvailable)
                Microsoft.SqlServer.Server.SqlContext.Pipe.Send("Syntax of the rule is o.k.");
        }

        /// <summary>
        /// (Re)Loads all rules from the database.
        /// </summary>
        public static void RefreshRules()
        {
            // lade die Rules
            _rules = new List<Rule>();
            // The list is replaced before it is filled, so an exception while reading leaves a
            // partial list cached. Row indexes 0 to 12 follow the select list and must be kept in
            // step with it.
            using (IReader reader = Repositories.Query("Rules", null, "RuleEvent, RuleCondition, RuleAction, Code, Category, Status, Created, Updated, [Table], Invalid, Valid, Indicator, Importance"))
            {
                Row row = null;
                while ((row = reader.Read()) != null)
                {
                    string ruleEvent = (string)row[0];
                    string ruleCondition = (string)row[1];
                    string ruleAction = (string)row[2];
                    string code = (string)row[3];
                    string category = (string)row[4];
                    string status = (string)row[5];
                    DateTime created = (DateTime)row[6];
                    DateTime updated = (DateTime)row[7];
                    string table = (string)row[8];
                    // Invalid, Valid and Indicator may be NULL. The other columns are cast
                    // directly and throw on NULL.
                    int? invalid = null; if (!(row[9] is DBNull)) invalid = (int)row[9];
                    int? valid = null; if (!(row[10] is DBNull)) valid = (int)row[10];
                    // A direct cast to float needs a boxed float; any other boxed numeric type
                    // throws here.
                    float? indicator = null; if (!(row[11] is DBNull)) indicator = (float)row[11];
                    int importance = (int)row[12];

                    _rules.Add(new Rule(ruleEvent, ruleCondition, ruleAction, code, category, status, importance, created, updated, table, invalid, valid, indicator));
                }
            }
        }

        /// <summary>
        /// Checks a given rule condition for TSQL syntax errors.
        /// </summary>
        /// <param name="ruleCondition">Rule condition to check</param>
        /// <exception cref="Exception">Exception is thrown if the T-SQL is invalid</exception>
        private static void checkRuleCondition(string ruleCondition, string table)
        {
            if (String.IsNullOrEmpty(ruleCondition)) return;

            // The condition is converted from its IF/THEN form and placed after WHERE on the
            // rule's own table.
            string sql = "SELECT * FROM " + table + " WHERE " + convert(ruleCondition);
            using (Data.Providers.SqlServerProvider p = new Data.Providers.SqlServerProvider())
            {
                try
                {
                    // PARSEONLY makes the server parse the statement without running it, so the
                    // check does not touch any data.
                    p.ExecuteNonQuery("SET PARSEONLY ON");
                    p.ExecuteNonQuery(sql);
                }
                catch (Exception e)
                {
                    if (Microsoft.SqlServer.Server.SqlContext.IsAvailable)
                        Microsoft.SqlServer.Server.SqlContext.Pipe.Send("Syntax error in statement:\n" + sql);
                    throw e;
                }
                finally
                {
                    // Turned off in finally so the connection returns to executing statements even
                    // after a syntax error.
                    p.ExecuteNonQuery("SET PARSEONLY OFF");
                }
            }
        }
        private static void checkTableExpression(string sql)
        {
            // An empty expression is not checked.
            if (String.IsNullOrEmpty(sql)) return;
            using (Data.Providers.SqlServerProvider p = new Data.Providers.SqlServerProvider())
            {
                try
                {
                    p.ExecuteNonQuery("SET PARSEONLY ON");
                    p.ExecuteNonQuery(sql);
                }
                catch (Exception e)
                {
                    if (Microsoft.SqlServer.Server.SqlContext.IsAvailable)
                        Microsoft.SqlServer.Server.SqlContext.Pipe.Send("Syntax error in statement:\n" + sql);
                    throw e;
                }
                finally
                {
                    p.ExecuteNonQuery("SET PARSEONLY OFF");
                }
            }
        }

        /// <summary>
        /// Checks a given rule action for TSQL syntax errors.
        /// </summary>
        /// <param name="ruleAction">Rule action to check</param>
        /// <exception cref="Exception">Exception is thrown if the T-SQL is invalid</exception>
        private static void checkRuleAction(string ruleAction)
        {
            // An empty action is not checked.
            if (String.IsNullOrEmpty(ruleAction)) return;

            using (Data.Providers.SqlServerProvider p = new Data.Providers.SqlServerProvider())
            {
                try
                {
                    p.ExecuteNonQuery("SET PARSEONLY ON");
                    p.ExecuteNonQuery(ruleAction);
                }
                catch (Exception e)
                {
                    if (Microsoft.SqlServer.Server.SqlContext.IsAvailable)
                        Microsoft.SqlServer.Server.SqlContext.Pipe.Send("Syntax error in statement:\n" + ruleAction);
                    throw e;
                }
                finally
                {
                    p.ExecuteNonQuery("SET PARSEONLY OFF");
                }
            }
        }

        /// <summary>
        /// Converts an if statement into valid TSQL sql.
        /// </summary>
        /// <param name="ruleCondition">rule condition that should be converted</param>
        /// <returns>converted rule condition</returns>
        private static string convert(string ruleCondition)
        {
            // "IF x = 1 THEN y = 2" becomes "x = 1 AND ( y = 2 )". Matching is case-sensitive, so
            // lower-case if and then pass through unchanged.
            if (ruleCondition.IndexOf(" THEN ") >= 0)
            {
                ruleCondition = ruleCondition.Replace(" THEN ", " AND ( ") + " )";
            }
            return ruleCondition.Replace("IF ", "");
        }
    }
}
