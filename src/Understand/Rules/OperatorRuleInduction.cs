/*
 * Learns comparison rules between pairs of numeric or date columns. DoBuild scans the selected
 * rows once for each column pair and counts how often the first value is greater than, equal to or
 * less than the second. It keeps the comparisons whose support and frequency exceed MinSupport and
 * MinFrequency, and buildRule writes each kept rule as bracketed field names around an operator.
 * Rules go into a fresh LearnedRuleList that is returned, even when it stays empty.
 */
using System;
using System.Data.SqlTypes;

namespace SolreNia.Understand.Rules
{
    public class OperatorRuleInduction : BaseRuleInduction
    {
        #region Private Fields

        /// <summary>
        /// Support must be strictly greater than this value, so the default 0.8 demands more than
        /// 80% of compared rows.
        /// </summary>
        private double _minSupport = 0.8;
        /// <summary>
        /// Also compared strictly, so the default 0 requires at least one matching row.
        /// </summary>
        private int _minFrequency;

        #endregion

        private enum _operator
        {
            Equal,
            Greater,
            Less,
            GreaterEqual,
            LessEqual
        }

        #region Public Properties

        public double MinSupport
        {
            get { return _minSupport; }
            set { _minSupport = value; }
        }

        public int MinFrequency
        {
            get { return _minFrequency; }
            set { _minFrequency = value; }
        }

        #endregion

        protected override LearnedRuleList DoBuild(string table, string fields, string where)
        {
            LearnedRuleList rules = new LearnedRuleList();

            // Table, fields and where go into the statement text exactly as given, so each must
            // already be valid SQL.
            string sql = "SELECT " + fields + " FROM " + table;
            if (!String.IsNullOrEmpty(where))
                sql += " WHERE " + where;

            using (Data.IReader reader = new Data.Providers.SqlServerProvider().GetTableReader(sql))
            {
                for (int i = 0; i < reader.Columns.Count; i++)
                {
                    Data.Column col1 = reader.Columns[i];
                    if (TypeTools.IsNumberType(col1.Type) || TypeTools.IsDateTimeType(col1.Type))
                    {
                        // Starting at i + 1 visits each unordered pair once, with the earlier
                        // column always the left operand.
                        for (int j = i + 1; j < reader.Columns.Count; j++)
                        {
                            Data.Column col2 = reader.Columns[j];
                            if (TypeTools.IsNumberType(col2.Type) || TypeTools.IsDateTimeType(col2.Type))
                            {
                                int countGreater = 0, countEqual = 0, countLess = 0;
                                string fieldName1 = col1.Name;
                                string fieldName2 = col2.Name;

                                int countRecords = 0;

                                while (true)
                                {
                                    Data.Row row = reader.Read();

                                    // Each pair reads until Read returns null, then calls Reset
                                    // before the next pair begins its own scan.
                                    if (row == null)
                                    {
                                        reader.Reset();
                                        break;
                                    }

                                    // Rows where either value is DBNull are skipped and left out
                                    // of countRecords, so support is measured only over rows that
                                    // have both values.
                                    if (row[i] == DBNull.Value || row[j] == DBNull.Value)
                                        continue;

                                    countRecords++;

                                    if (TypeTools.IsDateTimeType(col1.Type) || TypeTools.IsDateTimeType(col2.Type)) // Vergleich DateTIme
                                    {
                                        if (TypeTools.IsDateTimeType(col1.Type)) // Erster Typ kann DateTime
                                        {
                                            if (TypeTools.IsDateTimeType(col2.Type)) // Zweiter Typ muss DateTime sein
                                            {
                                                DateTime dt1 = Convert.ToDateTime(row[i]);
                                                DateTime dt2 = Convert.ToDateTime(row[j]);

                                                if (dt1 > dt2)
                                                    countGreater++;
                                                else if (dt1 < dt2)
                                                    countLess++;
                                                else
                                                    countEqual++;
                                            }
                                        }
                                    }
                                    else // Vergleich über Decimal
                                    {
                                        // Numbers of any listed type are converted to decimal, so
                                        // mixed pairs such as int and float are compared on one
                                        // scale.
                                        decimal dec1 = Convert.ToDecimal(row[i]);
                                        decimal dec2 = Convert.ToDecimal(row[j]);

                                        if (dec1 > dec2)
                                            countGreater++;
                                        else if (dec1 < dec2)
                                            countLess++;
                                        else
                                            countEqual++;
                                    }
                                }

                                if (countRecords > 0)
                                {
                                    // Equal is tested first, and if it qualifies no other rule is
                                    // kept for the pair. Otherwise Less is tested, with LessEqual
                                    // tried only when Less fails, and then Greater, with
                                    // GreaterEqual tried only when Greater fails. For example, 100
                                    // rows with 70 less, 15 equal and 15 greater give Equal 0.15,
                                    // Less 0.70 and LessEqual 0.85, so only "<=" is kept.
                                    string rule = buildRule(fieldName1, fieldName2, _operator.Equal);

                                    LearnedRule lr = new LearnedRule(rule, countEqual, null, null, countRecords);
                                    // Support and Frequency are nullable, but both have values
                                    // here because a frequency is always passed in.
                                    if (lr.Support > _minSupport && lr.Frequency > _minFrequency) // Equal
                                        rules.Add(lr);
                                    else
                                    {
                                        rule = buildRule(fieldName1, fieldName2, _operator.Less);
                                        lr = new LearnedRule(rule, countLess, null, null, countRecords);
                                        if (lr.Support > _minSupport && lr.Frequency > _minFrequency) // Less
                                            rules.Add(lr);
                                        else
                                        {
                                            rule = buildRule(fieldName1, fieldName2, _operator.LessEqual);
                                            lr = new LearnedRule(rule, countLess + countEqual, null, null, countRecords);
                                            if (lr.Support > _minSupport && lr.Frequency > _minFrequency) // LessEqual
                                                rules.Add(lr);
                                        }

                                        rule = buildRule(fieldName1, fieldName2, _operator.Greater);
                                        lr = new LearnedRule(rule, countGreater, null, null, countRecords);
                                        if (lr.Support > _minSupport && lr.Frequency > _minFrequency) // Greater
                                            rules.Add(lr);
                                        else
                                        {
                                            rule = buildRule(fieldName1, fieldName2, _operator.GreaterEqual);
                                            lr = new LearnedRule(rule, countGreater + countEqual, null, null, countRecords);
                                            if (lr.Support > _minSupport && lr.Frequency > _minFrequency) // GreaterEqual
                                                rules.Add(lr);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return rules;
        }

        private string buildRule(string field1, string field2, _operator o)
        {
            string op = "";
            switch (o)
            {
                case _operator.Equal:
                    op = "=";
                    break;
                case _operator.Greater:
                    op = ">";
                    break;
                case _operator.Less:
                    op = "<";
                    break;
                case _operator.GreaterEqual:
                    op = ">=";
                    break;
                case _operator.LessEqual:
                    op = "<=";
                    break;
                default:
                    break;
            }
            // Field names are wrapped in brackets without escaping. For example, Start and End
            // with Less give "[Start] < [End]".
            return String.Format("[{0}] {1} [{2}]", field1, op, field2);
        }
    }
}
