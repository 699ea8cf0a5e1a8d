/*
 * Produces candidate record pairs for deduplication with a sliding window. Rows are read sorted by
 * [q.MatchKey], and each row is paired with the rows before it inside a window of WindowSize rows.
 * DoBuild first counts the rows and rejects a window that would cause more comparisons than
 * comparing every pair; only then does it hand over to the BlockingPartitioner build. DoNextPair
 * streams the pairs lazily while it reads. When TableIncremental is set, it reads the rows of that
 * table together with old rows that share their match keys.
 */
using System;
using System.Collections.Generic;
using SolreNia.Data;
using SolreNia.Data.Providers;

namespace SolreNia.Improve.Deduplication
{
    /// <summary>
    /// Reduces the number of comparisons by sorting the records by MatchKey and limiting comparisons to a maximum number of WindowSize.
    /// Incremental Window: Compare only the new records with new and the old records.
    /// </summary>
    [Serializable]
    public class WindowingPartitioner : BlockingPartitioner
    {
        /// <summary>
        /// Defaults to 10. The setter keeps the size at 2 or more, since a one-row window holds no
        /// pair.
        /// </summary>
        private int _windowSize = 10;

        /// <summary>
        /// Constructor
        /// </summary>
        public WindowingPartitioner()
        { }

        /// <summary>
        /// Constructor
        /// </summary>
        public WindowingPartitioner(string table, string matchKey, string fields, string where)
            : base(table, matchKey, fields, where)
        { }

        /// <summary>
        /// All pairs in window of size WindowSize are considered a pair.
        /// </summary>
        public int WindowSize
        {
            get { return _windowSize; }
            set
            {
                if (value < 2)
                    throw new ArgumentException("Window size must be greater than 1");
                else
                    _windowSize = value;

            }
        }

        /// <summary>
        /// Checks for maximal improvement factor 
        /// </summary>
        protected override void DoBuild()
        {
            string sqlCount = "SELECT COUNT(*) FROM " + Table;
            if (!string.IsNullOrEmpty(Where))
                sqlCount += " WHERE " + Where;
            using (SqlServerProvider provider = new SqlServerProvider())
            {
                int count = (int)provider.GetTableReader(sqlCount).Read(0).Values[0];

                // The number of all-pairs comparisons is n(n-1)/2; for 20 rows that is 190.
                long max = (long)count * (count - 1) / 2;

                int ws = WindowSize;
                // Window estimate (n-ws+1)·ws(ws-1)/2. With 20 rows and ws 10 it gives 11·45 =
                // 495, which exceeds 190, so the window is rejected. When n is at most ws-1 the
                // estimate is 0 or negative, so small tables always pass. The long arithmetic
                // keeps large counts from overflowing.
                long g = (long)(count - ws + 1) * ws * (ws - 1) / 2;
                if (max < g)
                {
                    int ncws = WindowSize - 1;
                    // Steps down to find the largest smaller window whose estimate falls below the
                    // all-pairs count, to suggest in the message. For 20 rows it stops at 5 (16·10
                    // = 160 < 190); if no size qualifies it ends at 0.
                    for (; ncws > 0; ncws--)
                    {
                        long x = (long)(count - ncws + 1) * ncws * (ncws - 1) / 2;
                        if (x < max)
                            break;
                    }
                    throw new ArgumentException(string.Format("Using the current windowsize of {0} will result in {1} comparisons for {2} records.\nWithout partitioning only {3} comparisons are necessary.\nDecrease the window size (at most up to a size of {4}) or use another partitioning method.", WindowSize, g, count, max, ncws));
                }
            }
            
            // The base build runs only after the check has passed.
            base.DoBuild();
        }


        /// <summary>
        /// Yields the pairs.
        /// </summary>
        protected override IEnumerable<Row[]> DoNextPair()
        {
            // Incremental mode applies when TableIncremental is set; Table then holds the old
            // records.
            bool incremental = !string.IsNullOrEmpty(TableIncremental);

            string tableOld = Table;
            string table = incremental ? TableIncremental : Table;

            string sqlSelect = "SELECT [q.ID], " + Fields + " FROM " + tableOld;
            if (!string.IsNullOrEmpty(Where))
                sqlSelect += " WHERE " + Where;
            // The window depends on this sort: only rows that are near each other in match-key
            // order are ever paired.
            sqlSelect += " ORDER BY [q.MatchKey]"; 
            List<Row> window = new List<Row>(_windowSize);
            if (incremental)
            {
                // Incremental query: all rows of the new table, plus the old rows whose match key
                // occurs among the new rows, sorted by match key. [q.MatchKey] is selected here
                // and stripped from each row below.
                sqlSelect = "SELECT [q.ID], " + Fields + ", [q.MatchKey] FROM " + table;
                if (!string.IsNullOrEmpty(Where))
                    sqlSelect += " WHERE " + Where + "\n";
                sqlSelect += "\nUNION\n";
                sqlSelect += "SELECT [q.ID], " + Fields + ", [q.MatchKey] FROM " + tableOld + " WHERE [q.MatchKey] IN ( SELECT DISTINCT [q.MatchKey] FROM " + table + " ) ";
                if (!string.IsNullOrEmpty(Where))
                    sqlSelect += " AND " + Where + "\n";

                sqlSelect += " ORDER BY [q.MatchKey]";
            }
            using (SqlServerProvider provider = new SqlServerProvider())
            {
                // Stays true until the window fills for the first time. The first full window
                // yields all of its pairs; later windows yield only the pairs with their newest
                // row.
                bool loading = true;
                using (IReader reader = provider.GetTableReader(sqlSelect))
                {
                    Row row;
                    while ((row = reader.Read(0)) != null)
                    {
                        // The window is checked before the new row is added, so the pairs of a
                        // full window are emitted one read later.
                        if (window.Count == _windowSize)
                        {
                            // Prepare first Element for comparison and remove it afterwards
                            for (int i = 0; i < window.Count; i++)
                            {
                                // While loading, j starts at i+1, which gives every pair. After
                                // that, j is fixed at the last index, pairing each row with the
                                // newest one, and i != j drops the self-pair. Example with size 3
                                // and rows A,B,C,D: reading D emits AB, AC and BC, then A leaves.
                                for (int j = loading ? i + 1 : window.Count - 1; j < window.Count; j++)
                                {
                                    if (i != j)
                                        yield return new Row[] { window[i], window[j] };
                                }
                            }
                            loading = false;
                            // Dropping the oldest row makes room for the row just read.
                            window.Remove(window[0]);
                        }
                        if (incremental)
                        {
                            // The trailing [q.MatchKey] column is cut off, so incremental rows
                            // carry only [q.ID] and Fields, as in the non-incremental case.
                            object[] tem = new object[row.Values.Length - 1];
                            Array.Copy(row.Values, tem, row.Values.Length - 1);
                            row.Values = tem;
                        }
                        window.Add(row);
                        row = null;
                    }
                    // The last window: all its pairs if it was never full, else the pairs with its newest record
                    if (window.Count > 1)
                    {
                        for (int i = 0; i < window.Count; i++)
                        {
                            // Continuing the example, the last window B,C,D emits BD and CD,
                            // giving AB, AC, BC, BD, CD in all. A window that never filled emits
                            // all of its pairs, and a single row emits none.
                            for (int j = Math.Max(i + 1, loading ? 0 : window.Count - 1); j < window.Count; j++)
                            {
                               yield return new Row[] { window[i], window[j] };
                            }
                        }
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Information about window size and blocking key.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + "\nWindow size = " + _windowSize;
        }
    }
}
