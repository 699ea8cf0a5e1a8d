/*
 * Tracks the trimmed text length of values: the shortest and longest non-blank length, how many
 * values reach each, and how many are blank. Process updates these per value, and Merge combines
 * another partial state. Terminate replaces the int.MaxValue start value with 0 when no non-blank
 * value arrived.
 */
using System;

namespace SolreNia.Understand.Properties.Text
{
    [Serializable]
    public class TextProperty
    {
        /// <summary>
        /// Starts at int.MaxValue so that the first real length always lowers it.
        /// </summary>
        protected int _minTextLength = int.MaxValue;
        protected int _maxTextLength = 0;
        protected int _minTextCount = 0;
        protected int _maxTextCount = 0;
        protected int _blankCount = 0;

        public virtual object Process(object value)
        {
            if (value != null)
            {
                // Null values are skipped entirely. Length is measured after trimming, so " ab "
                // counts as 2.
                int length = value.ToString().Trim().Length;
                if (length > 0)
                {
                    // A shorter length restarts the tie count, and an equal one extends it. For
                    // example, lengths 3, 5, 3 give min 3 with count 2 and max 5 with count 1.
                    if (_minTextLength > length)
                    {
                        _minTextLength = length;
                        _minTextCount = 1;
                    } else if (_minTextLength == length)
                    {
                        _minTextCount++;
                    }

                    if (_maxTextLength < length)
                    {
                        _maxTextLength = length;
                        _maxTextCount = 1;
                    }
                    else if (_maxTextLength == length)
                    {
                        _maxTextCount++;
                    }
                } else
                {
                    _blankCount++;
                }
            }
            return value;
        }

        public void Merge(IDataProperty property)
        {
            TextProperty other = (TextProperty)property;
            // An empty partial still holds int.MaxValue and 0, so it changes neither length; when
            // the lengths are equal, the tie counts are added.
            if (_minTextLength > other._minTextLength)
            {
                _minTextLength = other._minTextLength;
                _minTextCount = other._minTextCount;
            } else if (_minTextLength == other._minTextLength)
            {
                _minTextCount += other._minTextCount;
            }

            if (_maxTextLength < other._maxTextLength)
            {
                _maxTextLength = other._maxTextLength;
                _maxTextCount = other._maxTextCount;
            }
            else if (_maxTextLength == other._maxTextLength)
            {
                _maxTextCount += other._maxTextCount;
            }
            _blankCount += other._blankCount;
        }

        public virtual object Terminate()
        {
            // Maps the untouched start value to 0 so that an input without non-blank text reports
            // 0.
            if (_minTextLength == int.MaxValue)
            {
                _minTextLength = 0;
            }
            return null;
        }
    }
}
