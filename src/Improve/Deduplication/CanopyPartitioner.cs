/*
 * Builds blocks by approximate clustering: every row first gets one shared key, a deduplication
 * run with a text comparator groups similar rows, and the group ids become the match keys that the
 * inherited DoNextPair pairs on. IsIncremental is fixed to false.
 */
using System;
using System.Data.SqlTypes;
using SolreNia.Data;
using SolreNia.Data.Providers;
using Microsoft.SqlServer.Server;
using SolreNia.Text.Matching;
using SolreNia.Text.Tokenizer;

namespace SolreNia.Improve.Deduplication
{
    [Serializable]
    public class CanopyPartitioner : BlockingPartitioner
    {
        /// <summary>
        /// Comparator and threshold are handed to the SimpleDetector in DoBuild; only the
        /// four-argument constructor assigns a GenericTokenizer.
        /// </summary>
        ITextMatching _canopyComparator = new Sift3ApproximateMatching();
        double _thresholdCanopy = 0.5;

        public CanopyPartitioner()
        {
        }

        public CanopyPartitioner(string table, string matchKey, string fields, string where)
            : base(table, matchKey, fields, where)
        {
            _canopyComparator = new Sift3ApproximateMatching();
            (_canopyComparator as Sift3ApproximateMatching).Tokenizer = new GenericTokenizer();
        }

        #region Properties
        public ITextMatching CanopyComparator
        {
            get { return _canopyComparator; }
            set { _canopyComparator = value; }
        }
        public double ThresholdCanopy
        {
            get { return _thresholdCanopy; }
            set { _thresholdCanopy = value; }
        }
        #endregion

        #region Methods
        #region Public
        public override bool IsIncremental
        {
            get
            {
                // Reports false regardless of any incremental table.
                return false;
            }
        }
        #endregion

        #region Protected
        protected override void DoBuild()
        {
            string tmpMatchKey = MatchKey;

            // The constant 'CANOPY' gives every row the same key, so the deduplication below sees
            // the whole table as one block; the real MatchKey is restored right after.
            MatchKey = "'CANOPY'";
            base.DoBuild();
            MatchKey = tmpMatchKey;

            SimpleDetector sd = new SimpleDetector();
            sd.GenericComparator = CanopyComparator;
            sd.Threshold = ThresholdCanopy;
            // This partitioner is the pair source here, so pairing runs while every key is
            // 'CANOPY'; the UPDATE below reads the groups from [q.Group].
            Deduplicator.DeDuplicate(null, this, sd, null);

            using (var p = new SqlServerProvider())
            {
                string query;

                // Group ids become the block keys, and [q.Group] is cleared for the later
                // deduplication; both statements go in one batch.
                query = "UPDATE " + Table + " SET [q.MatchKey] = [q.Group];";
                query += "UPDATE " + Table + " SET [q.Group] = NULL;";
         
                p.ExecuteNonQuery(query);
            }
        }

                
        public override string ToString()
        {
            return base.ToString() +
                "\nCanopyComparator = " + _canopyComparator.ToString();
        }
        #endregion
        #endregion
    }
}
