/*
 * Two read-only value holders for rule evaluation results. AggregateIndicator pairs an optional
 * indicator value with an optional date. RuleTrend holds a code, a date, invalid and valid counts
 * and an optional indicator. Both receive all their values through the constructor and expose them
 * through getters only, so an instance does not change after it is created.
 */
using System;

namespace SolreNia.Rules
{
    // Basisklasse fuer Aggregationen von Traffic-Light-Indikatoren
    public class AggregateIndicator
    {
        /// <summary>
        /// Null means that no indicator or no date was supplied.
        /// </summary>
        private double? _indicator;
        private DateTime? _date;

        public AggregateIndicator( double? indicator, DateTime? date )
        {
            _indicator = indicator;
            _date = date;
        }

        public double? Indicator
        {
            get { return _indicator; }
        }

        public DateTime? Date
        {
            get { return _date; }
        }
    }

    // Klasse, die einen Eintrag in der Tabelle fuer den Verlauf der Evaluierungen eines Geschaeftsvorfells repraesentiert
    public class RuleTrend
    {
        private string _code;
        private DateTime _date;
        private int _invalid;
        private int _valid;
        private double? _indicator;

        /// <summary>
        /// The indicator arrives as float? and is widened to double?; null stays null.
        /// </summary>
        public RuleTrend( string code, DateTime date, int invalid, int valid, float? indicator )
        {
            _code = code;
            _date = date;
            _invalid = invalid;
            _valid = valid;
            _indicator = indicator;
        }

        public string Code
        {
            get { return _code; }
        }

        public DateTime Date
        {
            get { return _date; }
        }

        public int Invalid
        {
            get { return _invalid; }
        }

        public int Valid
        {
            get { return _valid; }
        }

        public double? Indicator
        {
            get { return _indicator; }
        }
    }
}
