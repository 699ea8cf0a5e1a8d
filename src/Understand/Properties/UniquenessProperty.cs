using System;

namespace SolreNia.Understand.Properties
{
    /// <summary>
    /// Property accumulates information about uniqueness. Uniqueness is a ratio of number of the unique values and every other value, 
    /// whether unique or not (i.e. uniqueness = count of unique values / count of not null values).
    /// </summary>
    [Serializable]
    public class UniquenessProperty : IDataProperty
    {
        /// <summary>
        /// Both inner properties are fed the same values. The two ints cache their latest counts
        /// for Terminate and GetValue.
        /// </summary>
        private UniqueCountProperty _unique = new UniqueCountProperty();
        private CountNotNullProperty _notNull = new CountNotNullProperty();

        int _uniqueCount;

        int _notNullCount;

        /// <summary>
        /// <see cref="IDataProperty.Name" />
        /// </summary>
        public virtual string Name
        {
            get
            {
                return "Common.Uniqueness";
            }
        }


        /// <summary>
        /// <see cref="IDataProperty.Description" />
        /// </summary>
        public virtual string Description
        {
            get
            {
                return "Ratio of the count of unique values to all values.";
            }
        }

        

        /// <summary>
        /// <see cref="IDataProperty.Process(Object)" />
        /// </summary>
        /// <param name="value">this value will help us to determine uniqueness of the column</param>
        /// <returns>ratio of the unique values count and the rest of values</returns>
        public virtual object Process(object value)
        {
             // Both counters must see every value, or the two counts no longer describe the same
             // rows.
             _uniqueCount = (int)_unique.Process(value);
            _notNullCount = (int)_notNull.Process(value);

            // The int 0 and the double share one conditional, so the result is always a boxed
            // double. 8 distinct of 10 non-null gives 0.8, and no values give 0.0.
            return (_uniqueCount == 0 || _notNullCount == 0 ? 0 : (double)_uniqueCount / _notNullCount);
        }


        /// <summary>
        /// <see cref="IDataProperty.Terminate" />
        /// </summary>
        /// <returns>ratio of the unique values count and the rest of values</returns>
        public virtual object Terminate()
        {
            return (_uniqueCount == 0 || _notNullCount == 0 ? 0 : (double)_uniqueCount / _notNullCount);
        }


        /// <summary>
        /// <see cref="IDataProperty.GetValue()" />
        /// </summary>
        /// <returns>aggregated value</returns>
        public virtual object GetValue()
        {
             return (_uniqueCount == 0 || _notNullCount == 0 ? 0 : (double)_uniqueCount / _notNullCount);
        }


        /// <summary>
        /// <see cref="IDataProperty.Merge" />
        /// </summary>
        public void Merge(IDataProperty property)
        {
            // The other property must be a UniquenessProperty or a subclass of it.
            UniquenessProperty other = (UniquenessProperty)property;
            _unique.Merge(other._unique);
            _notNull.Merge(other._notNull);
            // The cached counts are refreshed here, because Terminate and GetValue read only them.
            _uniqueCount = (int)_unique.GetValue();
            _notNullCount = (int)_notNull.GetValue();
        }


    }

}
