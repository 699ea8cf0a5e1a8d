using Microsoft.SqlServer.Server;
using SolreNia.Repository;
using SolreNia.Data;
using System;
using SolreNia.Improve.Deduplication;

namespace SolreNia.Improve.Deduplication
{
    /// <summary>
    /// Deduplicate class for SQL Server. With a given tabel stored in QuestionnaireRecords (e.g. created with clerical review)
    /// a SQL script is created that describes the deduplication steps that merge duplicates and create a table ImproveRecordSource_{0}.
    /// </summary>
    public class SQLImproveDeduplication
    {
        /// <summary>
        /// Deduplicate a table which has been standardized with partitioner, detector and comparison criteria.
        /// This steps are stored in the repository and must uniquely identified (name).
        /// Additional comparator and matching rules can be given here as string. The format is {Solrenia.Improve.Deduplication.Comparator,Core}:{DeduplicationRuleContainerMatching | DeduplicationRuleContainerNotmatching}.
        /// These rules will be run after the detector, thus filling the candidates.
        /// The results a SQL statement that create the deduplication.
        /// The repository can be used e.g.: EXEC SQLImproveDeduplication.Deduplicate 'Test1', 'Test2', '{Solrenia.Improve.Deduplication.Comparator,Core}:DeduplicationRuleContainerMatching'
        /// </summary>
        [SqlProcedure()]
        public static void Deduplicate (string partitionerName, string detectorName, string comparators)
        {
            // A null incremental table means a full, non-incremental deduplication.
            DeduplicateIncremental(null, partitionerName, detectorName, comparators);
        }

        /// <summary>
        /// Deduplicate a table incremental which has been standardized with partitioner, detector and comparison criteria.
        /// The source table is extended with additional records of pair-wise records. The match key is absolute new.
        /// Thus only comparisons with a new record will aregard.
        /// Alternatively needed for MergePurge.
        /// This steps are stored in the repository and must uniquely identified (name).
        /// Additional comparator and matching rules can be given here as string. The format is {Solrenia.Improve.Deduplication.Comparator,Core}:{DeduplicationRuleContainerMatching | DeduplicationRuleContainerNotmatching}.
        /// These rules will be run after the detector, thus filling the candidates.
        /// The results a SQL statement that create the deduplication.
        /// The repository can be used e.g.: EXEC SQLImproveDeduplication.Deduplicate 'Test1', 'Test2', '{Solrenia.Improve.Deduplication.Comparator,Core}:DeduplicationRuleContainerMatching'
        /// </summary>
        [SqlProcedure()]
        public static void DeduplicateIncremental(string tableIncremental, string partitionerName, string detectorName, string comparators)
        {
            // Both objects are loaded by name from the repository. A missing name yields null and
            // is reported below.
            IPartitioner partitioner = (IPartitioner)DeduplicationRepository.Read(partitionerName, "Partitioner");
            IDetector detector = (IDetector)DeduplicationRepository.Read(detectorName, "Detector");
            if (detector == null)
                throw new ArgumentException("Detector with detector name '" + detectorName + "' not found");
            if (partitioner == null)
                throw new ArgumentException("Partitioner with partitioner name '" + partitionerName + "' not found");
            IMatching[] matchings = null;
            if (!string.IsNullOrEmpty(comparators))
            {
                // Comparators are encoded by: {Solrenia.Improve.Deduplication.Comparator,Core}:{DeduplicationRuleContainerMatching | DeduplicationRuleContainerNotmatching}
                string[] sc = comparators.Split('|');
                // Slots for blank or "null" entries stay null in the array that is passed on.
                matchings = new IMatching[sc.Length];
                for (int i = 0; i < sc.Length; i++)
                {
                    string c = sc[i];
                    if (!string.IsNullOrEmpty(c))
                    {
                        string cmp = c.Trim(new char[] { ' ', '\r', '\n' });
                        if (cmp.ToLower() == "null" || string.IsNullOrEmpty(cmp))
                            continue;
                        // The untrimmed entry is wrapped as a Comparator property assignment for
                        // HelpComparator, so the instance creator builds the matching object.
                        string values = "{Comparator=" + c + "}";
                        string type = new HelpComparator().ToString();
                        HelpComparator comp = (HelpComparator)Compiler.CreateInstanceExtern(type, values, "Core, version=0.0.0.0, culture=neutral, PublicKeyToken=null");
                        matchings[i] = comp.Comparator;
                    }
                }
            }
            Deduplicator.DeDuplicate(tableIncremental, partitioner, detector, matchings);
        }

        /// <summary>
        /// Holder type used only so that a comparator can be created through a property assignment
        /// string.
        /// </summary>
        class HelpComparator
        {
            private IMatching _comparator;
            public IMatching Comparator
            {
                get { return _comparator; }
                set { _comparator = value; }
            }
        }
    }
}
