/*
 * Scores how near two location values are on a 0-to-1 scale, for use as SQL Server CLR functions.
 * MatchingSimple configures a GeoDistanceMatching with a country and a maximum distance and calls
 * its Match, which gets the distance between both values from Geo.CalcDistance. Match instead
 * forwards the call to Compiler.InvokeMethodExtern by type and assembly name.
 */
using System;
using Microsoft.SqlServer.Server;
using SolreNia.Repository;

namespace SolreNia.Distance.Matching
{
    public class SQLDistanceMatching
    {
        [SqlFunction( DataAccess = DataAccessKind.Read )]
        public static double Match( string value1, string value2, string type, string assemblyString, string namedParameters )
        {
            // A bare assembly name gets version, culture and token appended.
            if ( assemblyString.IndexOf( ',' ) == -1 )
                assemblyString = assemblyString += ", version=0.0.0.0, culture=neutral, PublicKeyToken=null";

            return (double) Compiler.InvokeMethodExtern( type, "Match", namedParameters, assemblyString, value1, value2 );
        }

        [SqlFunction( DataAccess = DataAccessKind.Read )]
        public static double MatchingSimple( string value1, string value2, string country, double maxDistance )
        {
            return new GeoDistanceMatching() { Country = country, MaxDistance = maxDistance }.Match( value1, value2 );
        }
    }

    public class GeoDistanceMatching : IMatching
    {
        /// <summary>
        /// Both values of a comparison are looked up in this one country; the default is "DE".
        /// </summary>
        private string _country = "DE";
        private double _maxDistance = 100.0;

        public string Country
        {
            set { _country = value; }
            get { return _country; }
        }

        public string[] CountryList
        {
            // Passes on the country list held by Geo.
            get { return Geo.Countries; }
        }

        public double MaxDistance
        {
            set 
            {
                // Zero is allowed and switches Match to exact comparison.
                if ( value < 0 )
                    throw new ArgumentOutOfRangeException( "value" );

                _maxDistance = value; 
            }
            get { return _maxDistance; }
        }

        public double Match( string value1, string value2 )
        {
            if ( String.IsNullOrEmpty( value1 ) || String.IsNullOrEmpty( value2 ) )
                return 0.0;

            // The same country is passed for both values.
            double distance = Geo.CalcDistance( _country, value1, _country, value2 );

            // Avoids dividing by zero: only a distance of exactly 0 scores 1.
            if ( _maxDistance == 0 )
                return distance == 0 ? 1.0 : 0.0;

            if ( distance > _maxDistance )
                return 0.0;

            // Linear falloff: with the default 100, a distance of 25 gives 0.75, a distance equal
            // to the maximum gives 0, and the check above returns 0 for anything farther.
            return 1 - distance / _maxDistance;
        }
    }
}
