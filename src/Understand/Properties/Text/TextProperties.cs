/*
 * Names single counters of TextProperty as IDataProperty entries under "Text." names. Each class
 * forwards Process and Terminate to TextProperty and returns one counter, and GetValue returns it
 * as it stands. Only the shortest length depends on Terminate: without any non-blank value it
 * stays int.MaxValue until Terminate sets it to 0.
 */
using System;

namespace SolreNia.Understand.Properties.Text
{
    /// <summary>
    /// Counts non-null values whose trimmed text is empty; for example, "" and "   " both count,
    /// while null is ignored.
    /// </summary>
    [Serializable]
    public class BlankCountProperty : TextProperty, IDataProperty
    {
        public string Name
        {
            get
            {
                return "Text.BlankCount";
            }
        }

        public string Description
        {
            get
            {
                return "Count of text values with a length of zero.";
            }
        }

        public override object Process(object value)
        {
            base.Process(value);
            // Returns the running count including this value.
            return _blankCount;
        }

        public override object Terminate()
        {
            base.Terminate();
            return _blankCount;
        }

        public object GetValue()
        {
            return _blankCount;
        }
    }

    /// <summary>
    /// Counts the values whose trimmed length equals the longest seen. The count resets to 1
    /// whenever a longer value arrives.
    /// </summary>
    [Serializable]
    public class MaxTextCountProperty : TextProperty, IDataProperty
    {
        public string Name
        {
            get
            {
                return "Text.MaxTextCount";
            }
        }

        public string Description
        {
            get
            {
                return "Count of values with longest text.";
            }
        }

        public override object Process(object value)
        {
            base.Process(value);
            return _maxTextCount;
        }

        public override object Terminate()
        {
            base.Terminate();
            return _maxTextCount;
        }

        public object GetValue()
        {
            return _maxTextCount;
        }
    }

    /// <summary>
    /// Counts the values tied at the shortest non-blank length. Blank values never count here.
    /// </summary>
    [Serializable]
    public class MinTextCountProperty : TextProperty, IDataProperty
    {
        public string Name
        {
            get
            {
                return "Text.MinTextCount";
            }
        }

        public string Description
        {
            get
            {
                return "Count of values with shortest text.";
            }
        }

        public override object Process(object value)
        {
            base.Process(value);
            return _minTextCount;
        }

        public override object Terminate()
        {
            base.Terminate();
            return _minTextCount;
        }

        public object GetValue()
        {
            return _minTextCount;
        }
    }

    /// <summary>
    /// Reports the longest trimmed length, which is 0 when no non-blank value was seen.
    /// </summary>
    [Serializable]
    public class MaxTextLengthProperty : TextProperty, IDataProperty
    {
        public string Name
        {
            get
            {
                return "Text.MaxTextLength";
            }
        }

        public string Description
        {
            get
            {
                return "Length of the longest text.";
            }
        }

        public override object Process(object value)
        {
            base.Process(value);
            return _maxTextLength;
        }

        public override object Terminate()
        {
            base.Terminate();
            return _maxTextLength;
        }

        public object GetValue()
        {
            return _maxTextLength;
        }
    }

    /// <summary>
    /// Reports the shortest trimmed non-blank length.
    /// </summary>
    [Serializable]
    public class MinTextLengthProperty : TextProperty, IDataProperty
    {
        public string Name
        {
            get
            {
                return "Text.MinTextLength";
            }
        }

        public string Description
        {
            get
            {
                return "Length of the shortest text.";
            }
        }

        public override object Process(object value)
        {
            base.Process(value);
            // Returns int.MaxValue until the first non-blank value has been processed.
            return _minTextLength;
        }

        public override object Terminate()
        {
            base.Terminate();
            return _minTextLength;
        }

        public object GetValue()
        {
            return _minTextLength;
        }
    }
}
