/*
 * Finds duplicate groups in SQL alone: MatchKey is a boolean rule over aliases a and b, applied
 * across row pairs of a self-join, and the matching id pairs are passed to WriteTransitive, whose
 * result is reported as the number of duplicate groups. All pairing happens in DoBuild.
 */
using System;
using System.Collections.Generic;
using SolreNia.Data;
using SolreNia.Data.Providers;
using SolreNia.Text.Matching;

namespace SolreNia.Improve.Deduplication
{
    [Serializable]
    public class RulebasedPartitioner : BlockingPartitioner, IDataPartitioner
    {
        /// <summary>
        /// Group count from the last DoBuild, shown by ToString.
        /// </summary>
        int _groups;

        #region Constructors
        public RulebasedPartitioner()
        {
        }

        public RulebasedPartitioner(string table, string matchKey, string fields, string where)
            : base(table, matchKey, fields, where)
        {
        }
        #endregion
        
        #region Properties

        /// <summary>
        /// Strips the [a]. and [b]. aliases so single-table queries can use the filter, e.g.
        /// "[a].[City] = 'X'" becomes "[City] = 'X'"; an empty filter becomes null. DoBuild reads
        /// base.Where to keep the aliases.
        /// </summary>
        public override string Where
        {
            get
            {
                if (String.IsNullOrEmpty(base.Where))
                    return null;

                return base.Where.Replace("[a].", "").Replace("[b].", "");
            }
            set { base.Where = value; }
        }

        #endregion
        #region Methods

        #region Protected
        protected override void DoBuild()
        {
            bool incremental = !String.IsNullOrEmpty(TableIncremental);

            string t = Table;
            string t_incre = Table;
            
            if (incremental)
                t_incre = TableIncremental;

            string query;
            // MatchKey is appended as the rest of the WHERE clause, so it must be a condition such
            // as [a].[Zip] = [b].[Zip]; in incremental mode every old row meets every new row, so
            // no id ordering is applied.
            query =
                "SELECT  a.[q.ID], b.[q.ID]\n" +
                "FROM " + t + " a, " + t_incre + " b\n" +
                // alte und neue Datensaetze: jedes Paar
                "WHERE " + (incremental ? "" : "a.[q.ID] > b.[q.ID] AND -- doppelte invertierte ausfiltern") + "\n" +
                MatchKey;

            // the filter binds to each SELECT of the union
            if (incremental && !string.IsNullOrEmpty(base.Where))
                query += " AND " + base.Where;

            // New rows are also compared with each other, with the same id ordering as full mode.
            if (incremental)
            {
                //the new tokens have to be compared with themselves and the deduplication table
                query +=
                    "\nUNION\n" +
                    "SELECT  a.[q.ID], b.[q.ID]\n" +
                    "FROM " + t_incre + " a, " + t_incre + " b\n" +
                    "WHERE a.[q.ID] > b.[q.ID] AND -- doppelte invertierte ausfiltern\n" +
                    MatchKey;
            }

            // Binds to the last SELECT: the only one in full mode, the new-rows one in incremental
            // mode.
            if (!string.IsNullOrEmpty(base.Where))
                query += " AND " + base.Where;
            
            List<string> input = new List<string>();
            using (SqlServerProvider mdp = new SqlServerProvider())
            using (IReader r = mdp.GetTableReader(query))
            {
                Row row;
                while ((row = r.Read()) != null)
                {
                    string x = row.Values[0].ToString();
                    string y = row.Values[1].ToString();
                    // Pairs are kept as "x|y" strings and repeats skipped by a linear scan before
                    // WriteTransitive.
                    if( ! input.Contains( x + "|" + y ) )
                        input.Add(x + "|" + y);
                }
            }
            _groups = WriteTransitive(this, input, true);
        }
        #endregion
        #region Public

        public override string ToString()
        {
            return base.ToString() + "Rules = " + MatchKey + "\n\n" +
                _groups.ToString() + " Duplicate groups detected";
        }
        #endregion
        #endregion
    }
}
