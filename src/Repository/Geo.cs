using System;
using System.Collections;
using System.Collections.Generic;
using SolreNia.Data;
using System.Data.SqlClient;

namespace SolreNia.Repository
{
    /// <summary>
    /// Retrieving Geo Data from the referential database.
    /// </summary>
    public static class Geo
    {
        #region Helper Class
        /// <summary>
        /// Represents the location of a given zip code.
        /// </summary>
        public sealed class Location
        {
            public double Lattitude;
            public double Longitude;
        }
        #endregion
        #region Class Members
        #region Fields
        /// <summary>
        /// Countries is filled on the first read and then kept; CacheAll does not reset it.
        /// </summary>
        private static string[] _countries = null;
        /// <summary>
        /// Cache dictionary with the country, zip code mapping.
        /// </summary>
        private static Dictionary<string, Location> _cache;
        #endregion
        #region Constructor
        /// <summary>
        /// Initializes static members in the class.
        /// </summary>
        static Geo()
        {
            // The cache is filled eagerly, so the first use of Geo runs the full query. If that
            // query throws, the type fails to initialise.
            _cache = new Dictionary<string,Location>();
            CacheAll();
        }
        #endregion
        #region Properties
        /// <summary>
        /// Gets a list of country names.
        /// </summary>
        public static string[] Countries
        {
            get
            {
                if (_countries == null)
                {
                    ArrayList _temp = new ArrayList();

                    using (IReader reader = Repositories.Query("sysGeoData", null, "DISTINCT Country"))
                    {
                        Row row = null;
                        while ((row = reader.Read()) != null)
                        {
                            _temp.Add(row[0].ToString());
                        }
                    }

                    _countries = (string[])_temp.ToArray(typeof(string));

                }
                return _countries;
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Gets geo location for a given country and zip code from cache.
        /// </summary>
        /// <param name="country">Country</param>
        /// <param name="zipCode">Area code</param>
        /// <returns>Geo location</returns>
        public static Location GetLocation(string country, string zipCode)
        {
            // The key joins country and zip code with no separator, so "A"+"B1" and "AB"+"1" share
            // an entry.
            if (_cache.ContainsKey(country + zipCode))
                return _cache[country + zipCode];
            return null;
        }

        /// <summary>
        /// Calculate the distance between two zip codes. Both areas must belong to the same country.
        /// </summary>
        /// <param name="country1">Country</param>
        /// <param name="zipCode1">Area code</param>
        /// <param name="country2">Country</param>
        /// <param name="zipCode2">Area code</param>
        /// <returns></returns>
        public static double CalcDistance(string country1, string zipCode1, string country2, string zipCode2)
        {
            // An unknown location gives Double.MaxValue, which compares as farther than any real
            // distance.
            Location location1 = GetLocation(country1, zipCode1);
            if (location1 == null)
                return Double.MaxValue;

            Location location2 = GetLocation(country2, zipCode2);
            if (location2 == null)
                return Double.MaxValue;

            // Identical points return 0 directly. Rounding could otherwise push the Acos argument
            // just above 1, and the result would be NaN.
            if (location1.Lattitude == location2.Lattitude && location1.Longitude == location2.Longitude)
                return 0;

            // Degrees are converted to radians for the trigonometric functions.
            double bl1 = (location1.Longitude * System.Math.PI) / 180;
            double bl2 = (location2.Longitude * System.Math.PI) / 180;
            double br1 = (location1.Lattitude * System.Math.PI) / 180;
            double br2 = (location2.Lattitude * System.Math.PI) / 180;

            // Spherical law of cosines with an Earth radius of 6371, so the result is in
            // kilometres. Two points on the equator one degree apart give about 111.2.
            return System.Math.Acos(System.Math.Cos(bl1 - bl2) * System.Math.Cos(br1) * System.Math.Cos(br2) + System.Math.Sin(br1) * System.Math.Sin(br2)) * 6371;
        }

        /// <summary>
        /// Loads all geo data to cache.
        /// </summary>
        public static void CacheAll()
        {
            using (IReader reader = Repositories.Query("sysGeoData", null, "Lattitude, Longitude, Country, ZipCode"))
            {
                Row row = null;
                while ((row = reader.Read()) != null)
                {
                    Location location = new Location();
                    location.Lattitude = Convert.ToDouble(row[0]);
                    location.Longitude = Convert.ToDouble(row[1]);
                    string country = row[2].ToString();
                    string zipcode = row[3].ToString();

                    // The first row for a key wins. Calling CacheAll again adds only new keys and
                    // leaves existing entries unchanged.
                    if (!_cache.ContainsKey(country + zipcode))
                        _cache.Add(country + zipcode, location);
                }
            }
        }
        #endregion
        #endregion
    }
}
