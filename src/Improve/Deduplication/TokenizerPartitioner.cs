/*
 * Blocks rows by shared tokens: DoBuild joins the MatchKey columns of each row, splits the text
 * with the tokenizer (n-grams by default) and inserts one (id, token) row per token into the side
 * table [q].[Deduplication].[table]. DoNextPair treats each token found more than once as a
 * partition, joins back to the data table to load the rows carrying it, and yields every unordered
 * pair of them. Rows sharing several tokens meet in several partitions, so the same pair can be
 * yielded more than once.
 */
using System;
using System.Collections.Generic;
using SolreNia.Data;
using SolreNia.Data.Providers;
using SolreNia.Text.Matching;
using SolreNia.Text.Tokenizer;

namespace SolreNia.Improve.Deduplication
{
    [Serializable]
    public class TokenizerPartitioner : BasePartitioner, ITokenizerPartitioner
    {
        /// <summary>
        /// Partition count text from the last DoNextPair, plus the tokenizer description added by
        /// ToString.
        /// </summary>
        string _info = "";
        ITokenizer _tokenizer = new NGramTokenizer();

        #region Constructors
        public TokenizerPartitioner()
        {
        }

        public TokenizerPartitioner(string table, string matchKey, string fields, string where)
            : base(table, matchKey, fields, where)
        {
        }
        #endregion

        #region Properties
        public ITokenizer Tokenizer
        {
            get
            {
                return _tokenizer;
            }
            set
            {
                _tokenizer = value;
            }
        }
        #endregion

        #region Methods
        #region Protected
        protected override void DoBuild()
        {
            // Only the incremental table is tokenized when one is set; the side table is named
            // after the data table.
            string t = TableIncremental;
            if (string.IsNullOrEmpty(t))
                t = Table;
            
            using (var p = new SqlServerProvider())
            {
                // MatchKey is a column list here, e.g. "[Name], [City]", each column becoming one
                // extra value after the id.
                string query =
                    "SELECT [q.ID], " + MatchKey + " FROM " + t;
                if (!string.IsNullOrEmpty(Where))
                    query += " WHERE " + Where;

                List<string> content = new List<string>();
                using (IReader r = p.GetTableReader(query))
                {
                    Row row;
                    while ((row = r.Read()) != null)
                    {
                        // Rows without an id are skipped, as are rows whose key columns are all
                        // NULL or empty.
                        if (row.Values[0] != null && !(row.Values[0] is DBNull))
                        {
                            //Concat the match keys to a single string
                            string s = "";
                            string id = row.Values[0].ToString();
                            // Values are joined without separator, e.g. "Ann" and "Bern" give
                            // "AnnBern", so a token can span two columns.
                            for (int i = 1; i < row.Values.Length; i++)
                                if (row.Values[i] != null && !(row.Values[i] is DBNull))
                                    s += row.Values[i].ToString();

                            if (!string.IsNullOrEmpty(s))
                            {
                                // Id and text are packed as "id|text" and unpacked below by fixed
                                // position.
                                content.Add(id + "|" + s);
                            }
                        }
                    }
                }

                // Tokenize
                foreach (string c in content)
                {
                    // Index 36 must be the separator, so ids must be exactly 36 characters, the
                    // length of a hyphenated GUID string.
                    string id = c.Substring(0, 36);
                    string value = c.Substring(37);

                    foreach (var token in _tokenizer.Tokenize(value))
                    {
                        // One INSERT per token, each sent as its own statement; values map to the
                        // side table's columns by position.
                        query =
                            string.Format(
                                "INSERT INTO [q].[Deduplication].[{0}] VALUES( '{1}', '{2}' );", t, id, TextTools.SqlBuildValue(token));

                        p.ExecuteNonQuery(query);
                    }
                }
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

            if (incremental)
                query =
                    "SELECT b.[q.MatchKey] FROM [q].[Deduplication].[" + t + "] a RIGHT OUTER JOIN [Deduplication].[" + t_incre + "] b ON a.[q.MatchKey] = b.[q.MatchKey]";
            else
                query =
                    "SELECT [q.MatchKey] FROM [q].[Deduplication].[" + t + "]";

            // In full mode a token found in only one side-table row cannot pair rows, so it is
            // dropped.
            if (incremental)
                query += " GROUP BY b.[q.MatchKey] HAVING COUNT(*) > 1";
            else
                query += " GROUP BY [q.MatchKey] HAVING COUNT(*) > 1";

            List<string> tags = new List<string>();
            using (SqlServerProvider mdp = new SqlServerProvider())
            {
                using (IReader r = mdp.GetTableReader(query))
                {
                    Row row;
                    while ((row = r.Read()) != null)
                    {
                        if (row.Values[0] != null && !(row.Values[0] is DBNull))
                            tags.Add(row.Values[0].ToString());
                    }
                }

                _info += "Number of partitions: " + tags.Count + "\n";
                if (Microsoft.SqlServer.Server.SqlContext.IsAvailable)
                    Microsoft.SqlServer.Server.SqlContext.Pipe.Send(_info);

                foreach (string tag in tags)
                {
                    // Empty tokens are skipped rather than matched.
                    if (string.IsNullOrEmpty(tag))
                        continue;

                    // The id is qualified with the data table name because the joined side table
                    // also has [q.ID].
                    string fields = t + ".[q.ID]";
                    if (Fields != null)
                        fields += ", " + Fields;

                    // The inner join keeps only data rows that carry this token in the side table.
                    query = "SELECT " + fields + " FROM " + t + " INNER JOIN [q].[Deduplication].[" + t + "]" +
                        " ON " + t + ".[q.ID] = [Deduplication].[" + t + "].[q.ID]\n" +
                        "WHERE [q].[Deduplication].[" + t + "].[q.MatchKey] = '" + TextTools.SqlBuildValue(tag) + "'";

                    if (!string.IsNullOrEmpty(Where))
                        query += " AND " + Where;

                    if (incremental)
                    {
                        // The incremental SELECT lists its id from the incremental table, joined
                        // to that table's own token table.
                        fields = t_incre + ".[q.ID]";
                        if (Fields != null)
                            fields += ", " + Fields;
                        
                        query += "\nUNION\n";
                        query += "SELECT " + fields + " FROM " + t_incre + " INNER JOIN [q].[Deduplication].[" + t_incre + "]" +
                            " ON " + t_incre + ".[q.ID] = [Deduplication].[" + t_incre + "].[q.ID]\n" +
                            "WHERE [q].[Deduplication].[" + t_incre + "].[q.MatchKey] = '" + TextTools.SqlBuildValue(tag) + "'";
                    }

                    // In incremental mode this filter binds to the SELECT on the incremental
                    // table.
                    if (!string.IsNullOrEmpty(Where))
                        query += " AND " + Where;

                    List<Row> core = new List<Row>();
                    using (IReader r = mdp.GetTableReader(query))
                    {
                        Row row;
                        while ((row = r.Read()) != null)
                            core.Add(row);
                    }

                    // j starts at i+1, so a block of n rows yields n*(n-1)/2 distinct pairs
                    // lazily.
                    for (int i = 0; i < core.Count; i++)
                        for (int j = i + 1; j < core.Count; j++)
                            yield return new[] { core[i], core[j] };
                }
            }
        }

        public override string ToString()
        {
            // The tokenizer description is written into _info itself and stays there until the
            // next DoNextPair clears it.
            _info += "\n" + _tokenizer.ToString() + "\n";
            return base.ToString() + "\n" + _info;
        }
        #endregion
        #endregion
    }
}
