/*
 * Scores how close two date strings are on a 0-to-1 scale, for use as SQL Server CLR functions.
 * MatchingSimple builds a DateMatching with the given maximum span and calls its Match. Match
 * instead hands the type name, the method name "Match", the named parameters and the assembly name
 * to Compiler.InvokeMethodExtern and casts its result to double. DateMatching keeps one tolerance,
 * set through the MaxTimeSpan string property, which its Match calls then read.
 */
using System;
using Microsoft.SqlServer.Server;

namespace SolreNia.Date.Matching
{
    public class SQLDateMatching
    {
        [SqlFunction( DataAccess = DataAccessKind.Read )]
        public static double Match( string value1, string value2, string type, string assemblyString, string namedParameters )
        {
            // A name without a comma gets version, culture and public key token appended, giving
            // the form of a full assembly name.
            if ( assemblyString.IndexOf( ',' ) == -1 )
                assemblyString = assemblyString += ", version=0.0.0.0, culture=neutral, PublicKeyToken=null";

            return (double) Compiler.InvokeMethodExtern( type, "Match", namedParameters, assemblyString, value1, value2 );
        }

        [SqlFunction( IsDeterministic = true )]
        public static double MatchingSimple( string value1, string value2, string maxTimeSpan )
        {
            // A new DateMatching is made for every call, so no setting carries over between SQL
            // calls.
            return new DateMatching() { MaxTimeSpan = maxTimeSpan }.Match( value1, value2 );
        }
    }

    public class DateMatching : IMatching
    {
        /// <summary>
        /// Default tolerance of seven days; dates at least that far apart score 0.
        /// </summary>
        private TimeSpan _maxTimeSpan = new TimeSpan( 7, 0, 0, 0 );

        public string MaxTimeSpan
        {
            set 
            {
                TimeSpan ts = new TimeSpan();

                // Parsing follows TimeSpan.TryParse, so "7.00:00:00" means seven days; a zero span
                // is accepted and switches Match to exact comparison.
                if( !TimeSpan.TryParse( value, out ts ) )
                    throw new ArgumentException( "The passed range timespan is not in the correct format" );

                if ( ts.TotalSeconds < 0 )
                    throw new ArgumentOutOfRangeException( "value" );

                _maxTimeSpan = ts; 
            }
            get { return _maxTimeSpan.ToString(); }
        }

        public double Match( string value1, string value2 )
        {
            // Empty, null or unparseable input scores 0 instead of throwing; DateTime.TryParse
            // parses with the current culture.
            if ( String.IsNullOrEmpty( value1 ) || String.IsNullOrEmpty( value2 )
                )
                return 0.0;

            DateTime date1;
            if ( !DateTime.TryParse( value1, out date1 ) )
                return 0.0;

            DateTime date2;
            if ( !DateTime.TryParse( value2, out date2 ) )
                return 0.0;

            TimeSpan diff = date1 - date2;

            // Only the absolute difference counts, so the order of the two dates does not matter.
            double delta = Math.Abs( diff.TotalSeconds );
            double fDelta = _maxTimeSpan.TotalSeconds;

            // A zero tolerance would divide by zero, so it scores 1 only for identical instants.
            if ( fDelta == 0 )
                return delta == 0 ? 1.0 : 0.0;

            // Linear falloff: with the seven-day default, dates 3.5 days apart give 1 -
            // 302400/604800 = 0.5; seven days or more gives zero or less, which is clamped to 0.
            double v = 1 - delta / fDelta;

            return v > 0 ? v : 0;
        }
    }
}
