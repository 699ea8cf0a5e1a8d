using System;
using System.Collections.Generic;
using Microsoft.SqlServer.Server;
using SolreNia.Rules;
using SolreNia.Data;
using System.Reflection;
using System.Data.SqlTypes;
#region AssemblyVersion

[assembly: AssemblyVersionAttribute("0.0.0.0")] 
#endregion


namespace SolreNia.Control
{
    /// <summary>
    /// Extern class for sql access. Executes rules and validations.
    /// </summary>
    public class SQLControl
    {
        /// <summary>
        /// Executes a rule from the AggregateRule table and returns if the condition is valid. 
        /// This rule can also include a query (because of aggregation for example), which is then executed as SQL script.
        /// Always use [q.ID] to get back the id (e.g. SELECT CONVERT(int, CONVERT(float, [q.ID])) ), this way the number of all containing elements of all exceptions is returned.
        /// </summary>
        [SqlFunction(IsDeterministic = false, DataAccess = DataAccessKind.Read)]
        public static SqlDouble AggregateIndicator(string where)
        {
            List<AggregateIndicator> res = SolreNia.Rules.RuleManager.AggregateIndicator(where, null, null);
            // The where clause must select exactly one aggregate rule. No rules or several rules
            // raise an error.
            if (res.Count != 1)
                throw new System.SystemException("An internal error occurred in Control.AggregateIndicator, where = " + where);
            // A missing indicator is returned as SQL NULL through the default SqlDouble.
            if (res[0].Indicator == null)
                return new SqlDouble() ;
            return new SqlDouble((double)res[0].Indicator);
        }
    }
}
