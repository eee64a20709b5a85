using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text;
using System.Collections.Generic;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Provides information about a country/region.
    /// </summary>
    public class Country : IComparable, IFormattable, IComparable<Country>, IEquatable<Country>
    {
        #region Fields

        private static Country[] _allCountries;
        private static Country[] _allLocations;
        private static Dictionary<string, Country> _countriesByIsoCode;
        private static Dictionary<string, Country[]> _countriesByCurrency;
        private int? _geoId;
        private readonly string _twoLetterISOName;
        private readonly string _locationName;

        private static object _syncObject;

        #endregion

        #region API Imports

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetLocaleInfo(int Locale, int LCType, [Out] StringBuilder lpLCData, int cchData);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int GetGeoInfo ( int geoId, SYSGEOTYPE geoType, string lpGeoData, int cchData, int language );

        [DllImport("kernel32.dll")]
        private static extern int GetUserGeoID ( SYSGEOCLASS geoClass );

        [DllImport("kernel32.dll")]
        private static extern int EnumSystemGeoID ( SYSGEOCLASS geoClass, int parentGeoId, EnumGeoInfoProc lpGeoEnumProc );

        private enum SYSGEOTYPE
        {
            GEO_ISO2 = 4,
            GEO_FRIENDLYNAME = 8,
            GEO_OFFICIALNAME = 9
        }

        private enum SYSGEOCLASS
        {
            GEOCLASS_NATION = 16
        }

        #endregion

        #region Constructors

        internal static object SyncObject
        {
            get
            {
                if (_syncObject == null)
                {
                    object sync = new object();
                    // Only the first thread to get here installs its object; a losing thread's
                    // object is dropped, and every caller then locks on the one stored instance.
                    Interlocked.CompareExchange(ref _syncObject, sync, null);
                }

                return _syncObject;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:GalreTo.Runtime.Utilities.Country" /> class based on the <see cref="P:GalreTo.Runtime.Utilities.Country.Culture" /> value.
        /// </summary>
        /// <param name="culture">A <see cref="T:System.Globalization.CultureInfo" /> instance from which to instantiate the object.</param>
        public Country(CultureInfo culture) : this ( culture.Name, culture.LCID )
        {
            // The chained constructor built Culture from the LCID; this replaces it with the exact
            // instance passed in.
            this.Culture = culture;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Globalization.RegionInfo" /> class based on the country/region associated with the specified culture identifier.
        /// </summary>
        /// <param name="name">A string that contains the language code defined in ISO 639 followed by a hyphen and
        /// the language code defined in ISO 3166.</param>
        /// <param name="lcid">A culture identifier.</param>
        public Country ( string name, int lcid )
        {
            // name: ie en-US

            LCID = lcid;

            // With a null name, Region, SystemName and the official name stay null, and GeoId
            // reports -1.
            if (name != null)
            {
                Region = new RegionInfo(name);
                // Region must be assigned before this line, because GeoId reads Region.GeoId while
                // _geoId is still null; moving it below would query the OS with -1.
                SystemName = GetGeoInfo ( GeoId, SYSGEOTYPE.GEO_FRIENDLYNAME );

                _locationName = GetGeoInfo ( GeoId, SYSGEOTYPE.GEO_OFFICIALNAME );
            }

            // Culture is always rebuilt from lcid, whatever name was given.
            Culture = new CultureInfo ( lcid);
        }

        private static string GetGeoInfo(int id, SYSGEOTYPE type)
        {
            string strgeoId = new string('\0', 256);
            int n = GetGeoInfo(id, type, strgeoId, 256, 0);
            // The count returned includes the terminating null, so one character is dropped; for
            // example, a count of 7 for "France" yields the 6-character name. A count of zero or
            // less means the call failed and gives null.
            return n <= 0 ? null : strgeoId.Substring(0, n - 1);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Globalization.RegionInfo" /> class based on the country/region 
        /// associated with the specified culture identifier.
        /// </summary>
        /// <param name="geoId">A two letter country or region identifier.</param>
        public Country(int geoId)
        {
            // Names are read from the OS by geo id first, so they exist even when .NET has no
            // RegionInfo for this id. LCID stays 0 and Culture stays null in this constructor.
            SystemName = GetGeoInfo(geoId, SYSGEOTYPE.GEO_FRIENDLYNAME);
            _twoLetterISOName = GetGeoInfo(geoId, SYSGEOTYPE.GEO_ISO2);
            _locationName = GetGeoInfo(geoId, SYSGEOTYPE.GEO_OFFICIALNAME);

            try
            {
                // Throws when the OS gave no ISO code or .NET has no region for it. In that case
                // Region stays null, names fall back to the OS values, and the geo id is kept in
                // _geoId so GeoId still reports it. On success the id comes from Region instead.
                Region = new RegionInfo(_twoLetterISOName);
            }
            catch
            {
                _geoId = geoId;
            }
        }

        /// <summary>
        /// Gets the default specific culture based on the specified <see cref="T:System.Globalization.CultureInfo" /> value.
        /// </summary>
        /// <param name="language">A language.</param>
        /// <returns>A specific culture based on the specified culture.</returns>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="language" /> is <see langword="null" />.</exception>
        public static CultureInfo GetDefaultSpecificCulture(CultureInfo language)
        {
            if (language == null)
            {
                throw new ArgumentNullException("language");
            }

            // Specific cultures are returned unchanged; only neutral ones need a country added.
            if (!language.IsNeutralCulture)
            {
                return language;
            }

            string country = GetDefaultTwoLetterISOCountryName(language.LCID);
            if (country == null)
            {
                return null;
            }

            try
            {
                // Builds a name such as "fr" + "-" + "FR"; a combination .NET does not know makes
                // this throw, and the method then gives null.
                return CultureInfo.GetCultureInfo(language.Name + "-" + country);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the default country name.
        /// </summary>
        /// <param name="lcid">The locale identifier.</param>
        /// <returns>The default country name.</returns>
        public static string GetDefaultThreeLetterISOCountryName(int lcid)
        {
            // The first call, with no buffer, asks for the size needed; the second call fills a
            // buffer of that size. Both calls must pass the same type value.
            int n = GetLocaleInfo(lcid, 104, null, 0);
            StringBuilder lpLCData = new StringBuilder(n);

            int a = GetLocaleInfo(lcid, 104, lpLCData, n);
            // Zero means the OS call failed, for example for an unknown LCID.
            if (a == 0)
            {
                return null;
            }

            return lpLCData.ToString();
        }

        /// <summary>
        /// Gets the default country name.
        /// </summary>
        /// <param name="lcid">The locale identifier.</param>
        /// <returns>The default country name.</returns>
        public static string GetDefaultTwoLetterISOCountryName(int lcid)
        {
            int n = GetLocaleInfo(lcid, 90, null, 0);
            StringBuilder lpLCData = new StringBuilder(n);

            int a = GetLocaleInfo(lcid, 90, lpLCData, n);
            if (a == 0)
            {
                return null;
            }

            return lpLCData.ToString();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The location of user with respect to a region.
        /// </summary>
        public static Country Location
        {
            get
            {
                // A new instance is built on every read, from the user's geo setting rather than
                // from the thread culture. Without the Windows geo functions the location is
                // unknown: a country with no region, for the thread culture.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    return new Country(null, CultureInfo.CurrentCulture.LCID);

                return new Country(GetUserGeoID(SYSGEOCLASS.GEOCLASS_NATION));
            }
        }

        /// <summary>
        /// Gets the country/region for the current thread of execution.
        /// </summary>
        public static Country Current
        {
            get
            {
                // A neutral culture has no region, so it is first mapped to its default specific
                // culture.
                if (CultureInfo.CurrentCulture.IsNeutralCulture)
                {
                    return new Country(GetDefaultSpecificCulture(CultureInfo.CurrentCulture));
                }

                return new Country(CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Gets the country/region for the current user interface culture.
        /// </summary>
        public static Country UICurrent
        {
            get
            {
                if (CultureInfo.CurrentUICulture.IsNeutralCulture)
                {
                    return new Country(GetDefaultSpecificCulture(CultureInfo.CurrentUICulture));
                }

                return new Country(CultureInfo.CurrentUICulture);
            }
        }

        /// <summary>
        /// Gets The <see cref="T:System.Globalization.CultureInfo" /> of the current country/region.
        /// </summary>
        public CultureInfo Culture { get; private set; }

        /// <summary>
        /// Gets a locale identifier.
        /// </summary>
        public int LCID { get; private set; }

        /// <summary>
        /// Gets the <see cref="T:System.Globalization.RegionInfo" /> of the current country/region.
        /// </summary>
        public RegionInfo Region { get; private set; }

        public int GeoId
        {
            get
            {
                // An id kept by the geo id constructor takes precedence over Region.
                if (_geoId != null)
                {
                    return _geoId.Value;
                }

                if (Region == null)
                {
                    // Neither source is available, which happens only when the name given to the
                    // constructor was null.
                    return -1;
                }

                return Region.GeoId;
            }
        }

        /// <summary>
        /// Gets the two-letter code defined in ISO 3166 for the current country/region.
        /// </summary>
        public virtual string TwoLetterISOName
        {
            get
            {
                // The ISO code read from the OS by the geo id constructor takes precedence over
                // the one from Region.
                if (_twoLetterISOName != null)
                {
                    return _twoLetterISOName;
                }

                if (Region != null)
                {
                    return Region.TwoLetterISORegionName;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the name of the current country/region in the native language of the country/region.
        /// </summary>
        public virtual string NativeName
        {
            get
            {
                if (Region == null)
                {
                    return string.Empty;
                }

                return Region.NativeName;
            }
        }

        /// <summary>
        /// Gets the mixed name of the country/region related to the current locale.
        /// </summary>
        public virtual string MixedName
        {
            get
            {
                if (Region == null)
                {
                    return this.EnglishName;
                }

                // When both names are equal, only one is shown; otherwise the result reads like
                // "Germany (Deutschland)".
                if (this.EnglishName == Region.NativeName)
                {
                    return this.EnglishName;
                }
                else
                {
                    return this.EnglishName + " (" + Region.NativeName + ")";
                }
            }
        }

        /// <summary>
        /// Gets the friendly name of the country/region. ie 'France'.
        /// </summary>
        public string LocationName
        {
            get
            {
                if (_locationName == null)
                {
                    return string.Empty;
                }

                return _locationName;
            }
        }

        /// <summary>
        /// Gets the name of the current country/region in English.
        /// </summary>
        public string EnglishName
        {
            get
            {
                if (Region == null)
                {
                    return SystemName;
                }

                return Region.EnglishName;
            }
        }

        /// <summary>
        /// Gets the mixed name of the country/region related to the application . ie SystemName or _name is 'France'.
        /// </summary>
        public virtual string SystemMixedName
        {
            get
            {
                if (Region == null)
                {
                    return SystemName;
                }

                // Same rule as MixedName, but based on the OS friendly name instead of the English
                // name.
                if (this.SystemName == Region.NativeName)
                {
                    return this.SystemName;
                }
                else
                {
                    return this.SystemName + " (" + Region.NativeName + ")";
                }
            }
        }

        /// <summary>
        /// Gets the name of the current country/region.
        /// </summary>
        public string SystemName { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Returns the hash code for this instance.
        /// </summary>
        /// <returns>The hash code.</returns>
        public override int GetHashCode()
        {
            // The hash uses the same EnglishName that Equals compares, so equal countries hash
            // alike.
            return EnglishName != null ? EnglishName.GetHashCode() : 0;
        }

        /// <summary>
        /// Gets all regions using the specified currency.
        /// </summary>
        /// <param name="isoCurrencySymbol">The ISO currency for which to get all countries.</param>
        /// <returns></returns>
        public static Country[] GetCurrencyCountries(string isoCurrencySymbol)
        {
            if (isoCurrencySymbol == null)
            {
                throw new ArgumentNullException("isoCurrencySymbol");
            }

            lock (SyncObject)
            {
                // The cache is built once, under the lock, from AllCountries; later calls only
                // read it.
                if (_countriesByCurrency == null)
                {
                    Dictionary<string, DistinctDictionary<Country>> countriesByCurrency = new Dictionary<string, DistinctDictionary<Country>>(StringComparer.OrdinalIgnoreCase);
                    DistinctDictionary<Country> countries;

                    foreach (Country country in AllCountries)
                    {
                        // Countries with no Region or no currency symbol are left out of every
                        // group.
                        if (country.Region != null && !string.IsNullOrEmpty(country.Region.ISOCurrencySymbol))
                        {
                            if (countriesByCurrency.TryGetValue(country.Region.ISOCurrencySymbol, out countries) == false)
                            {
                                countries = new DistinctDictionary<Country>();
                                countriesByCurrency.Add(country.Region.ISOCurrencySymbol, countries);
                            }

                            countries.Add(country);
                        }
                    }

                    _countriesByCurrency = new Dictionary<string, Country[]>();
                    foreach (KeyValuePair<string, DistinctDictionary<Country>> pair in countriesByCurrency)
                    {
                        // The grouping map above matches symbols ignoring case, but this cache
                        // uses the default comparer, so the lookup below is case-sensitive.
                        _countriesByCurrency.Add(pair.Key, pair.Value.ToArray());
                    }
                }

                Country[] countriesGot;

                if (_countriesByCurrency.TryGetValue(isoCurrencySymbol, out countriesGot))
                {
                    // The cached array itself is returned, so every caller for the same symbol
                    // gets the same instance.
                    return countriesGot;
                }

                // An unknown symbol gives an empty array, never null.
                return new Country[0];
            }
        }

        /// <summary>
        /// Gets a specific country by the country code defined in ISO 3166.
        /// </summary>
        /// <param name="twoLetterISOName">A region name as defined in ISO 3166.</param>
        /// <returns></returns>
        public static Country GetCountry(string twoLetterISOName)
        {
            if (twoLetterISOName == null)
            {
                throw new ArgumentNullException("twoLetterISOName");
            }

            lock (SyncObject)
            {
                // Keys come from AllLocations (the OS geo list), not AllCountries, and they match
                // ignoring case.
                if (_countriesByIsoCode == null)
                {
                    _countriesByIsoCode = new Dictionary<string, Country>(StringComparer.OrdinalIgnoreCase);

                    foreach (Country country in AllLocations)
                    {
                        // The indexer is used instead of Add, so a later location with the same
                        // code replaces the earlier one instead of throwing.
                        _countriesByIsoCode[country.TwoLetterISOName] = country;
                    }
                }

                Country c;

                // An unknown code gives null.
                return _countriesByIsoCode.TryGetValue(twoLetterISOName, out c) ? c : null;
            }
        }

        #region Location

        public static Country[] AllLocations
        {
            get
            {
                // Built on first read; one Country per nation geo id the OS enumerates.
                return _allLocations ?? (_allLocations = new LocationEnumerator()._countries.ToArray());
            }
        }

        private delegate bool EnumGeoInfoProc ( int geoId );

        private class LocationEnumerator
        {
            internal readonly List<Country> _countries = new List<Country>();

            public LocationEnumerator()
            {
                // The OS calls EnumGeoInfo once per nation during this call, so the list is
                // complete when the constructor returns.
                EnumSystemGeoID ( SYSGEOCLASS.GEOCLASS_NATION, 0, EnumGeoInfo );
            }

            private bool EnumGeoInfo(int geoId)
            {
                try
                {
                    // A geo id whose constructor throws is skipped, so one bad entry does not end
                    // the list.
                    _countries.Add(new Country(geoId));
                }
                catch
                {
                }
               
                // Returning true tells the OS to keep enumerating.
                return true;
            }
        }


        #endregion

        #region AllCountries

        /// <summary>
        /// Gets all countries.
        /// </summary>
        public static Country[] AllCountries
        {
            get
            {
                if (_allCountries == null)
                {
                    List<Country> countries = new List<Country>();

                    foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.AllCultures))
                    {
                        // Neutral cultures have no region and the invariant culture has no
                        // country, so both are skipped.
                        if (!culture.IsNeutralCulture && culture.LCID != CultureInfo.InvariantCulture.LCID)
                        {
                            Country country;

                            try
                            {
                                country = new Country(culture);
                            }
                            catch // some cultures may fail (culture not installed on this machine)
                            {
                                continue;
                            }
                            
                            // IndexOf compares through Equals, which uses EnglishName, so cultures
                            // that share a region (several languages of one country) collapse into
                            // the first one met.
                            if (countries.IndexOf(country) < 0)
                            {
                                countries.Add(country);
                            }
                        }
                    }

                    // The list is sorted by EnglishName through CompareTo.
                    countries.Sort();
                    _allCountries = countries.ToArray();
                }

                return _allCountries;
            }
        }

        #endregion

        /// <summary>
        /// Determines whether the specified <see cref="T:GalreTo.Runtime.Utilities.Country" /> is equal to the current <see cref="T:GalreTo.Runtime.Utilities.Country" />.
        /// </summary>
        /// <param name="obj">The <see cref="T:GalreTo.Runtime.Utilities.Country" /> to compare with the current <see cref="T:GalreTo.Runtime.Utilities.Country" />.</param>
        /// <returns>true if the specified Object is equal to the current <see cref="T:GalreTo.Runtime.Utilities.Country" />; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            var other = obj as Country;

            // Null, or any object that is not a Country, is never equal.
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            return Equals(other);
        }

        /// <summary>
        /// Compares two <see cref="P:GalreTo.Runtime.Utilities.Country.Culture" /> values to check that they are equal.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns>true if they are equal; otherwise, false.</returns>
        public static bool operator ==(Country x, Country y)
        {
            if (ReferenceEquals(x, null))
            {
                // Two null references are equal; a null is never equal to an instance.
                return ReferenceEquals(y, null);
            }

            return x.Equals(y);
        }

        /// <summary>
        /// Compares two <see cref="P:GalreTo.Runtime.Utilities.Country.Culture" /> values to check that they are equal.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns>true if they are NOT equal; otherwise, false.</returns>
        public static bool operator !=(Country x, Country y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:GalreTo.Runtime.Utilities.Country" /> is equal to the current <see cref="T:GalreTo.Runtime.Utilities.Country" />.
        /// </summary>
        /// <param name="obj">The <see cref="T:GalreTo.Runtime.Utilities.Country" /> to compare with the current <see cref="T:GalreTo.Runtime.Utilities.Country" />.</param>
        /// <returns>true if the specified Object is equal to the current <see cref="T:GalreTo.Runtime.Utilities.Country" />; otherwise, false.</returns>
        public bool Equals(Country obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Equality rests on EnglishName alone, so Countries built from different cultures of
            // one region are equal.
            return EnglishName == obj.EnglishName;
        }

        /// <summary>
        /// Converts this object to a string.
        /// </summary>
        /// <returns>The english name.</returns>
        public override string ToString()
        {
            return EnglishName;
        }

        /// <summary>
        /// Converts this object to a string.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="formatProvider"></param>
        /// <returns></returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                // With no format, the English name is returned.
                return ToString();
            }
            else
            {
                return ConvertUtilities.Format(this, format, formatProvider);
            }
        }

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance
        /// precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>A value that indicates the relative order of the objects being compared. The return value has these meanings: 
        /// Less than zero: This instance precedes obj in the sort order. 
        /// Zero: This instance occurs in the same position in the sort order as obj. 
        /// Greater than zero: This instance follows obj in the sort order. </returns>
        public int CompareTo(object other)
        {
            // An object that is not a Country arrives as null and throws ArgumentNullException.
            return CompareTo ( other as Country );
        }

        /// <summary>
        /// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance
        /// precedes, follows, or occurs in the same position in the sort order as the other object.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns>A value that indicates the relative order of the objects being compared. The return value has these meanings: 
        /// Less than zero: This instance precedes obj in the sort order. 
        /// Zero: This instance occurs in the same position in the sort order as obj. 
        /// Greater than zero: This instance follows obj in the sort order. </returns>
        public int CompareTo(Country other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            // The order is EnglishName in the current culture's string order.
            return EnglishName.CompareTo(other.EnglishName);
        }

        #endregion
    }
}
