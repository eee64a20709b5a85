using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// A data source view over the cultures of the machine, sorted by name.
    /// </summary>
    public class CultureDataSourceView : DataSourceView
    {
        private static CultureInfo[] _allCultures;
        private static CultureInfo[] _allNeutralCultures;
        private static CultureInfo[] _allCulturesIncludingNeutrals;

        public CultureDataSourceView(IDataSource owner, string viewName) : base(owner, viewName)
        {
        }

        /// <summary>
        /// Gets the specific cultures.
        /// </summary>
        public static CultureInfo[] AllCultures
        {
            get
            {
                if (_allCultures == null)
                {
                    _allCultures = Sorted(CultureTypes.SpecificCultures);
                }
                return _allCultures;
            }
        }

        /// <summary>
        /// Gets the neutral cultures.
        /// </summary>
        public static CultureInfo[] AllNeutralCultures
        {
            get
            {
                if (_allNeutralCultures == null)
                {
                    _allNeutralCultures = Sorted(CultureTypes.NeutralCultures);
                }
                return _allNeutralCultures;
            }
        }

        /// <summary>
        /// Gets the specific and the neutral cultures.
        /// </summary>
        public static CultureInfo[] AllCulturesIncludingNeutrals
        {
            get
            {
                if (_allCulturesIncludingNeutrals == null)
                {
                    _allCulturesIncludingNeutrals = Sorted(CultureTypes.SpecificCultures | CultureTypes.NeutralCultures);
                }
                return _allCulturesIncludingNeutrals;
            }
        }

        private static CultureInfo[] Sorted(CultureTypes types)
        {
            List<CultureInfo> cultures = new List<CultureInfo>();
            foreach (CultureInfo culture in CultureInfo.GetCultures(types))
            {
                // The invariant culture has an empty name and is no language.
                if (culture.Name.Length > 0)
                {
                    cultures.Add(culture);
                }
            }
            cultures.Sort(delegate(CultureInfo x, CultureInfo y) { return string.CompareOrdinal(x.Name, y.Name); });
            return cultures.ToArray();
        }

        protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
        {
            return AllCultures;
        }
    }
}
