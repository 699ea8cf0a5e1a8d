/*
 * Groups rows of a SQL Server table into blocks by a computed match key and yields every pair of
 * rows that share a block. DoBuild writes the MatchKey expression into the [q.MatchKey] column, so
 * it must run before DoNextPair, which reads those stored keys back. DoNextPair first collects the
 * keys that form partitions, then for each key loads the rows carrying it and yields all unordered
 * pairs from that set. The partition count gathered while pairing is appended to ToString.
 */
using System;
using System.Collections.Generic;
using SolreNia.Data;
using SolreNia.Data.Providers;

namespace SolreNia.Improve.Deduplication
{
	[Serializable]
	public class BlockingPartitioner : BasePartitioner, IDataPartitioner
	{
	    /// <summary>
	    /// Holds the partition count from the most recent DoNextPair run; it is reset at the start
	    /// of each enumeration.
	    /// </summary>
	    string _info = "";

		public BlockingPartitioner()
		{
		}

	    public BlockingPartitioner(string table, string matchKey, string fields, string where) : base(table, matchKey, fields, where)
	    {
	    }
	    
	    #region Methods
	    #region Protected
	    protected override void DoBuild()
        {
            // When an incremental table is set, only its rows get new keys; the main table keeps
            // the keys it already has.
            string t = TableIncremental;
            if( String.IsNullOrEmpty(t) )
                t = Table;

            using (var p = new SqlServerProvider())
            {
                // MatchKey is a SQL expression evaluated per row, not a literal, e.g.
                // LEFT([Name],3) stores the first three characters of each name as its key.
                string query = "UPDATE " + t + " SET [q.MatchKey] = " + MatchKey;
                if (!String.IsNullOrEmpty(Where))
                    query += " WHERE " + Where;

                p.ExecuteNonQuery(query);
            }
        }

        protected override IEnumerable<Row[]> DoNextPair()
        {
            bool incremental = !String.IsNullOrEmpty(TableIncremental);
            string t = Table;
            string t_incre = Table;

            if (incremental)
                t_incre = TableIncremental;

            _info = "";

            string query;
            // In incremental mode only keys present in the incremental table become partitions;
            // the right outer join keeps new keys that no old row has, and DISTINCT removes
            // repeats.
            if( incremental )
                query =
                    "SELECT DISTINCT b.[q.MatchKey] FROM " + t + " a RIGHT OUTER JOIN " + t_incre + " b ON a.[q.MatchKey] = b.[q.MatchKey]";
            else
                query =
                    "SELECT [q.MatchKey] FROM " + t;

            // In full mode a key carried by a single row cannot form a pair, so it is dropped
            // here.
            if (!incremental)
                query += " GROUP BY [q.MatchKey] HAVING COUNT(*) > 1";

            List<string> tags = new List<string>();
            using (SqlServerProvider mdp = new SqlServerProvider())
            {
                using (IReader r = mdp.GetTableReader(query))
                {
                    Row row = null;
                    // NULL keys are skipped, while an empty-string key is kept and handled by the
                    // empty-key branch below.
                    while ((row = r.Read()) != null)
                        if (row.Values[0] != null && !(row.Values[0] is DBNull))
                            tags.Add(row.Values[0].ToString());
                }

                _info += "Number of partitions: " + tags.Count + "\n";
                // The count only reaches the client when the code runs inside SQL Server.
                if (Microsoft.SqlServer.Server.SqlContext.IsAvailable)
                    Microsoft.SqlServer.Server.SqlContext.Pipe.Send(_info);

                foreach (string tag in tags)
                {
                    string fields = "[q.ID]";
                    if (Fields != null)
                        fields += ", " + Fields;

                    // An empty key selects rows whose key is empty or NULL together, treating both
                    // as one block.
                    if (string.IsNullOrEmpty(tag))
                        query = "SELECT " + fields + " FROM " + t +
                                              " WHERE ( [q.MatchKey] = '' OR [q.MatchKey] IS NULL )";
                    else
                        query = "SELECT " + fields + " FROM " + t +
                                              " WHERE [q.MatchKey] = '" + TextTools.SqlBuildValue(tag) + "'";

                    if (!string.IsNullOrEmpty(Where))
                        query += " AND " + Where;

                    if (incremental)
                    {
                        // The same key is looked up in both tables; UNION merges the rows and
                        // removes identical ones.
                        query += "\nUNION\n";

                        if (string.IsNullOrEmpty(tag))
                            query += "SELECT " + fields + " FROM " + t_incre +
                                                  " WHERE ( [q.MatchKey] = '' OR [q.MatchKey] IS NULL )";
                        else
                            query += "SELECT " + fields + " FROM " + t_incre +
                                                  " WHERE [q.MatchKey] = '" + TextTools.SqlBuildValue(tag) + "'";
                    }

                    // In incremental mode this filter binds to the SELECT on the incremental
                    // table.
                    if (!string.IsNullOrEmpty(Where))
                        query += " AND " + Where;

                    // A whole block is held in memory; a block of n rows yields n*(n-1)/2 pairs,
                    // e.g. 4 rows give 6.
                    List<Row> core = new List<Row>();
                    using (IReader r = mdp.GetTableReader(query))
                    {
                        Row row = null;
                        while ((row = r.Read()) != null)
                            core.Add(row);
                    }

                    // j starts at i+1, so each unordered pair comes out once and no row is paired
                    // with itself; pairs are produced lazily while the provider stays open.
                    for (int i = 0; i < core.Count; i++)
                        for (int j = i + 1; j < core.Count; j++)
                            yield return new[] { core[i], core[j] };
                }
            }
        }

        public override string ToString()
	    {
            return base.ToString() + _info;
	    }

        #endregion
        #endregion
	}
}
