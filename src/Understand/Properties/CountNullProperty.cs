/*
 * Counts null values fed one at a time through Process. Terminate and GetValue report the running
 * count, and Merge adds another instance's count so partial counts can be combined.
 */
using System;

namespace SolreNia.Understand.Properties
{
    [Serializable]
    public class CountNullProperty : IDataProperty
    {
        protected int _count;

        public virtual string Name
        {
            get { return "Common.CountNull"; }
        }

        public virtual string Description
        {
            get { return "Count of NULL values."; }
        }

        public virtual object Process(object value)
        {
            if (value == null)
                _count++;
            return _count;
        }

        public object Terminate()
        {
            return _count;
        }

        public object GetValue()
        {
            return _count;
        }

        public void Merge(IDataProperty property)
        {
            // The other property must be a CountNullProperty or a subclass, otherwise the cast
            // throws InvalidCastException.
            _count += ((CountNullProperty)property)._count;
        }
    }
}
