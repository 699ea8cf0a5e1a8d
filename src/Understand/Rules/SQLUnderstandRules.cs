/*
 * Exposes rule induction to SQL Server as CLR table-valued functions. Each entry point builds a
 * rule list and returns its rules, and SQL Server calls fillRow once for each rule to turn it into
 * a row matching the TableDefinition columns. RuleInduction creates whatever inducer type names
 * from the given assembly, while RuleInductionOperator uses OperatorRuleInduction with its default
 * thresholds.
 */
using System;
using System.Collections;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

namespace SolreNia.Understand.Rules
{
    public class SQLUnderstandRules
    {
        [Microsoft.SqlServer.Server.SqlFunction(
            DataAccess = Microsoft.SqlServer.Server.DataAccessKind.Read,
            TableDefinition = "Rule NVARCHAR(2048), Confidence FLOAT, Indicator FLOAT, Support FLOAT, ExpectedConfidence FLOAT, Lift FLOAT, Frequency INTEGER, FrequencyCondition INTEGER, FrequencyResult INTEGER",
            FillRowMethodName = "fillRow")]
        public static IEnumerable RuleInduction(String table, String fields, String @where, String type, String assemblyString, String namedParameters)
        {
            if (assemblyString.IndexOf(',') == -1)
                assemblyString += ", version=0.0.0.0, culture=neutral, PublicKeyToken=null";
            // The created object must implement IRuleInduction, otherwise the cast throws
            // InvalidCastException.
            IRuleInduction ri = (IRuleInduction)Compiler.CreateInstanceExtern(type, namedParameters, assemblyString);
            return ri.Build(table, fields, where).Rules;
        }

        [Microsoft.SqlServer.Server.SqlFunction(
            DataAccess = Microsoft.SqlServer.Server.DataAccessKind.Read,
            TableDefinition = "Rule NVARCHAR(512), Confidence FLOAT, Indicator FLOAT, Support FLOAT, ExpectedConfidence FLOAT, Lift FLOAT, Frequency INTEGER, FrequencyCondition INTEGER, FrequencyResult INTEGER",
            FillRowMethodName = "fillRow")]
        public static IEnumerable RuleInductionOperator(String table, String fields, String where)
        {
            OperatorRuleInduction op = new OperatorRuleInduction();
            // Table and fields must be non-empty, because Build then returns null and reading
            // Rules would throw.
            return op.Build(table, fields, where).Rules;
        }

        /// <summary>
        /// The out parameters must stay in the same order and types as the TableDefinition columns.
        /// A null property becomes SQL NULL. For example, operator rules carry a frequency but no
        /// condition count, so Support and Frequency are filled while Confidence,
        /// ExpectedConfidence, Lift and Indicator are NULL.
        /// </summary>
        private static void fillRow(Object o,
            out SqlString rule,
            out SqlDouble confidence,
            out SqlDouble indicator,
            out SqlDouble support,
            out SqlDouble expectedConfidence,
            out SqlDouble lift,
            out SqlInt32 frequency,
            out SqlInt32 frequencyCondition,
            out SqlInt32 frequencyResult)
        {
            LearnedRule lr;
            lr = (LearnedRule)o;

            rule = (SqlString)lr.Rule;
            confidence = lr.Confidence == null ? SqlDouble.Null : (SqlDouble)lr.Confidence.Value;
            indicator = lr.Indicator == null ? SqlDouble.Null : (SqlDouble)lr.Indicator.Value;
            support = lr.Support == null ? SqlDouble.Null : (SqlDouble)lr.Support.Value;
            expectedConfidence = lr.ExpectedConfidence == null ? SqlDouble.Null : (SqlDouble)lr.ExpectedConfidence.Value;
            lift = lr.Lift == null ? SqlDouble.Null : (SqlDouble)lr.Lift.Value;
            frequency = lr.Frequency == null ? SqlInt32.Null : (SqlInt32)lr.Frequency.Value;
            frequencyCondition = lr.FrequencyCondition == null ? SqlInt32.Null : (SqlInt32)lr.FrequencyCondition.Value;
            frequencyResult = lr.FrequencyResult == null ? SqlInt32.Null : (SqlInt32)lr.FrequencyResult.Value;
        }
    }
}
