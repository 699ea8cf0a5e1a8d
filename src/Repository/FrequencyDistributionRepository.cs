/*
 * Loads a value-to-frequency table into memory once, in the constructor. The table's name is "frq"
 * plus the given suffix. The constructor also tracks the smallest and largest frequency seen. The
 * indexer returns the stored frequency, or 0 for an unknown value.
 */
using System.Collections;
using SolreNia.Data;

namespace SolreNia.Repository
{
    [System.Serializable]
    public class FrequencyDistributionRepository
    {
        /// <summary>
        /// Marked NonSerialized, so only Min and Max go along with a serialized copy.
        /// </summary>
        [System.NonSerialized] private Hashtable _table = new Hashtable();
        /// <summary>
        /// Because Min starts at 1 and Max at 0, an empty table reports Min 1 and Max 0. Min is
        /// never above 1, and Max is never below 0.
        /// </summary>
        private double _min = 1;
        private double _max = 0;

        public FrequencyDistributionRepository(string table)
        {
            _min = 1;
            _max = 0;

            using (IReader reader = Repositories.Query("frq" + table, null))
            {
                Row row = null;
                while ((row = reader.Read()) != null)
                {
                    // Keys are trimmed, so lookups must pass trimmed values. A duplicate key makes
                    // Hashtable.Add throw.
                    _table.Add(row[0].ToString().Trim(), row[1]);
                    // The second column must hold a double, because any other numeric type fails
                    // this unboxing cast.
                    double v = (double)row[1];
                    if (_min > v) _min = v;
                    if (_max < v) _max = v;
                }
            }
        }

        public int Count
        {
            get { return _table.Count; }
        }

        public double Min
        {
            get { return _min; }
        }

        public double Max
        {
            get { return _max; }
        }

        public double this[string value]
        {
            get
            {
                if (_table.Contains(value))
                {
                    return (double)_table[value];
                }
                return 0;
            }
        }
    }
}
