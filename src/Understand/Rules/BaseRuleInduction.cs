/*
 * Fixes the entry point for rule inducers. Build returns null when the table or field list is null
 * or empty, and otherwise hands the call to DoBuild, which subclasses override. The base DoBuild
 * itself returns null.
 */
using System;

namespace SolreNia.Understand.Rules
{
    public abstract class BaseRuleInduction : IRuleInduction
    {
        #region IRuleInduction Members

        public virtual LearnedRuleList Build(string table, string fields, string where)
        {
            if (String.IsNullOrEmpty(table) || String.IsNullOrEmpty(fields))
                return null;
            return DoBuild(table, fields, where);
        }

	    #endregion

        protected virtual LearnedRuleList DoBuild(string table, string fields, string where)
        {
            return null;
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
