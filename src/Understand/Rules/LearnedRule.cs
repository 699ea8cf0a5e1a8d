/*
 * Holds one induced rule and the counts behind it. The first constructor records frequencies, from
 * which Support, Confidence, ExpectedConfidence and Lift are derived. The second records a single
 * indicator value instead. Each derived value is null when a count it needs was not given, and
 * ToString formats whichever variant is present.
 */
using System;

namespace SolreNia.Understand.Rules
{
    public struct LearnedRule
    {
        private int _countRecords;
        private int? _frequency;
        private int? _frequencyCondition;
        private int? _frequencyResult;
        private double? _indicator;
        private string _rule;

        public LearnedRule(string rule, int frequency, int? frequencyCondition, int? frequencyResult, int countRecords)
        {
            _rule = rule;
            _frequency = frequency;
            _frequencyCondition = frequencyCondition;
            _frequencyResult = frequencyResult;
            _indicator = null;
            _countRecords = countRecords;
        }

        public LearnedRule(string rule, double indicator, int countRecords)
        {
            _rule = rule;
            _indicator = indicator;
            _frequencyCondition = null;
            _frequencyResult = null;
            _frequency = null;
            _countRecords = countRecords;
        }

        /// <summary>
        /// calculates the percentage, how often a certain condition appear
        /// (Example: Support(age > 30) = 0.25 => 1/4 of the probands has an age older as 30)
        /// </summary>
        public double? Support
        {
            get
            {
                if (!_frequency.HasValue)
                    return null;
                // For example, frequency 30 over 40 records gives 0.75. With countRecords 0, the
                // double division yields infinity or NaN rather than throwing.
                return (double)Frequency.Value / _countRecords;
            }
        }

        public double? Confidence
        {
            get
            {
                if (!_frequency.HasValue || !_frequencyCondition.HasValue)
                    return null;

                // For example, frequency 30 and frequencyCondition 50 give 0.6.
                return (double)_frequency.Value / (double)_frequencyCondition.Value;
            }
        }

        public double? ExpectedConfidence
        {
            get
            {
                // Requires frequencyCondition to be set even though only frequencyResult and
                // countRecords enter the ratio.
                if (!_frequencyResult.HasValue || !_frequencyCondition.HasValue)
                    return null;

                return (double)_frequencyResult.Value / _countRecords;
            }
        }

        public double? Lift
        {
            get
            {
                if (Confidence == null || ExpectedConfidence == null)
                    return null;

                // For example, Confidence 0.6 over ExpectedConfidence 0.5 gives a Lift of 1.2.
                return Confidence / ExpectedConfidence;
            }
        }

        public int? Frequency
        {
            get { return _frequency; }
        }

        public int? FrequencyCondition
        {
            get { return _frequencyCondition; }
        }

        public int? FrequencyResult
        {
            get { return _frequencyResult; }
        }

        public double? Indicator
        {
            get { return _indicator; }
        }

        public string Rule
        {
            get { return _rule; }
        }

        public override string ToString()
        {
            string sFc = "";

            if (_indicator != null)
                return String.Format("{0}\n\n\t(Indicator = {1:0.00}, \n\tCount = {2})\n", _rule, _indicator, _countRecords);

            // The confidence block is appended only for rules built with a condition count.
            if (_frequencyCondition != null)
                sFc = String.Format(", \n\tConfidence = {0:0.00}, \n\tExpectedConfidence = {1:0.00}, \n\tLift = {2:0.00}, \n\tFrequencyCondition = {3}, \n\tFrequencyResult = {4})", Confidence, ExpectedConfidence, Lift, _frequencyCondition, _frequencyResult);

            return String.Format("{0}\n\n\t(Support = {1:0.00}, \n\tCount = {2}, \n\tFrequency = {3}{4})\n", _rule, Support, _countRecords, _frequency, sFc);
        }
    }
}
