using System;

namespace SolreNia.Understand.Properties
{
    /// <summary>
    /// Property tries to determine if the column could be a primary key candidate.
    /// </summary>
    [Serializable]
    public class PrimaryKeyCandidateProperty : UniquenessProperty
    {
        /// <summary>
        /// <see cref="IDataProperty.Name" />
        /// </summary>
        public override string Name
        {
            get
            {
                return "Common.PrimaryKeyCandidate";
            }
        }


        /// <summary>
        /// <see cref="IDataProperty.Description" />
        /// </summary>
        public override string Description
        {
            get
            {
                return "";
            }
        }


        /// <summary>
        /// Compared with the uniqueness ratio, which lies between 0 and 1. So 0.95 means at least
        /// 95 of every 100 non-null values are distinct.
        /// </summary>
        private double _threshold = 0.95;

        /// <summary>
        /// Gets/sets a threshold in percentage.
        /// </summary>
        public double Threshold
        {
            get
            {
                return _threshold;
            }
            set
            {
                _threshold = value;
            }
        }


        /// <summary>
        /// <see cref="IDataProperty.Process(Object)" />
        /// </summary>
        /// <param name="value">this value will help us to determine uniqueness of the column</param>
        /// <returns>true if the uniqueness reaches the threshold</returns>
        public override object Process(object value)
        {
            // The base returns a boxed double, so the cast holds. Example: 96 distinct among 100
            // non-null values gives 0.96, which reaches 0.95 and yields true.
            return (double)base.Process(value) >= _threshold;
        }


        /// <summary>
        /// <see cref="IDataProperty.Terminate" />
        /// </summary>
        /// <returns>true if the uniqueness reaches the threshold</returns>
        public override object Terminate()
        {
            return (double)base.Terminate() >= _threshold;
        }


        /// <summary>
        /// <see cref="IDataProperty.GetValue()" />
        /// </summary>
        /// <returns>aggregated value</returns>
        public override object GetValue()
        {
            // GetValue is overridden as well, so merged results are also reported as a boolean.
            return (double)base.GetValue() >= _threshold;
        }

    }

}
