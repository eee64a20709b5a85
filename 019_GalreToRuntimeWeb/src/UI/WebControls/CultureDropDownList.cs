using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Collections.Generic;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Displays a list of cultures and selects the culture based on the 'culture' cookie if one is set.
    /// </summary>
    public class CultureDropDownList : DropDownList
    {
        /// <summary>
        /// Defaults to 'culture'.
        /// </summary>
        public const string DefaultCultureCookieName = "culture";

        ///<summary>
        ///Creates a new instance of the CultureDropDownList control.
        ///</summary>
        public CultureDropDownList()
        {
            // The list posts back on every change so the new culture reaches the server, where
            // SetRequestCulture can read it from the request under the cookie name.
            AutoPostBack = true;
        }

        /// <summary>
        ///  The value of the first item in the cultures list.
        /// </summary>
        [DefaultValue(null)]
        public string NoSelectionValue
        {
            get
            {
                // Null means the property was never set, and then no value-based empty item is
                // added by LoadItems.
                object value = ViewState["NoSelectionValue"];

                if (value == null)
                {
                    return null;
                }

                return ((string)(value));
            }

            set
            {
                ViewState["NoSelectionValue"] = value;
            }
        }

        /// <summary>
        ///  The text to display as the first item in the cultures list, for example "[None]" or "[Select a culture]"
        /// </summary>
        [DefaultValue(null)]
        public string NoSelectionText
        {
            get
            {
                object value = ViewState["NoSelectionText"];

                if (value == null)
                {
                    return null;
                }

                return ((string)(value));
            }

            set
            {
                ViewState["NoSelectionText"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the current culture is selected in the cultures list, default is true.
        /// </summary>
        [DefaultValue(true)]
        public bool SelectCurrentCulture
        {
            get
            {
                object value = ViewState["SelectCurrentCulture"];

                if (value == null)
                {
                    return true;
                }

                return ((bool)(value));
            }

            set
            {
                // Writing only on change keeps ViewState from tracking an unchanged value as
                // dirty.
                if (!object.Equals(value, ViewState["SelectCurrentCulture"]))
                {
                    ViewState["SelectCurrentCulture"] = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether only neutral cultures (without territory/country, "en" for example) are included in the cultures list, default is false.
        /// </summary>
        [DefaultValue(false)]
        public bool NeutralCulturesOnly
        {
            get
            {
                object value = ViewState["NeutralCulturesOnly"];

                if (value == null)
                {
                    return false;
                }

                return ((bool)(value));
            }

            set
            {
                if (!object.Equals(value, ViewState["NeutralCulturesOnly"]))
                {
                    ViewState["NeutralCulturesOnly"] = value;
                }
            }
        }


        /// <summary>
        /// Gets or sets a value indicating whether neutral cultures (without territory/country, "en" for example) are included in the cultures list, default is false.
        /// </summary>
        [DefaultValue(false)]
        public bool IncludeNeutralCultures
        {
            get
            {
                object value = ViewState["IncludeNeutralCultures"];

                if (value == null)
                {
                    return false;
                }

                return ((bool)(value));
            }

            set
            {
                if (!object.Equals(value, ViewState["IncludeNeutralCultures"]))
                {
                    ViewState["IncludeNeutralCultures"] = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the culture member which is displayed, the default is <see cref="CultureMemberName.Name"/>.
        /// </summary>
        [DefaultValue(CultureMemberName.Name)]
        public CultureMemberName TextMemberName
        {
            get
            {
                object value = ViewState["TextMemberName"];

                if (value != null)
                {
                    return ((CultureMemberName)(value));
                }

                return CultureMemberName.Name;
            }

            set
            {
                if (!object.Equals(value, ViewState["TextMemberName"]))
                {
                    ViewState["TextMemberName"] = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the culture member is used as the value of the item, the default is <see cref="CultureMemberName.Name"/>.
        /// </summary>
        [DefaultValue(CultureMemberName.Name)]
        public CultureMemberName ValueMemberName
        {
            get
            {
                object value = ViewState["ValueMemberName"];

                if (value != null)
                {
                    return ((CultureMemberName)(value));
                }

                return CultureMemberName.Name;
            }

            set
            {
                if (!object.Equals(value, ViewState["ValueMemberName"]))
                {
                    ViewState["ValueMemberName"] = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the culture member which is used as the value of the item's title, the default is <see cref="CultureMemberName.NativeName"/>.
        /// </summary>
        [DefaultValue(CultureMemberName.NativeName)]
        public CultureMemberName TitleMemberName
        {
            get
            {
                object value = ViewState["TitleMemberName"];

                if (value != null)
                {
                    return ((CultureMemberName)(value));
                }

                return CultureMemberName.NativeName;
            }

            set
            {
                if (!object.Equals(value, ViewState["TitleMemberName"]))
                {
                    ViewState["TitleMemberName"] = value;
                }
            }
        }

        /// <summary>
        /// Gets any additional attributes that are to be rendered for each item.
        /// </summary>
        [DefaultValue(null)]
        public string ItemAttributes
        {
            get
            {
                object value = ViewState["ItemAttributes"];

                if (value != null)
                {
                    return ((string)(value));
                }

                return null;
            }

            set
            {
                if (!object.Equals(value, ViewState["ItemAttributes"]))
                {
                    ViewState["ItemAttributes"] = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the cookie to use to remmeber the selected culture, default is 'culture'.
        /// </summary>
        [DefaultValue(DefaultCultureCookieName)]
        public string CultureCookieName
        {
            get
            {
                object value = ViewState["CultureCookieName"];

                if (value != null)
                {
                    return ((string)(value));
                }

                return DefaultCultureCookieName;
            }

            set
            {
                if (!object.Equals(value, ViewState["CultureCookieName"]))
                {
                    ViewState["CultureCookieName"] = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets a list of cultures to be displayed. For example "en-US, fr-fr", Sample.GetAvailableCultures() or "[English - English [en],French (France) - Français (France) [fr-FR]]"
        /// </summary>
        [DefaultValue(null)]
        public string CultureList
        {
            get
            {
                object value = ViewState["CultureList"];

                if (value != null)
                {
                    return ((string)(value));
                }

                return null;
            }

            set
            {
                if (!object.Equals(value, ViewState["CultureList"]))
                {
                    ViewState["CultureList"] = value;
                }
            }
        }

        /// <summary>
        /// If a Content-Language meta is present in the header, it is updated with the name of the <see cref="Thread.CurrentUICulture"/>.
        /// </summary>
        /// <param name="page">Current page.</param>
        public static void SetContentLanguageMetas(Page page)
        {
            if (page == null)
            {
                return;
            }

            if (page.Header == null)
            {
                return;
            }

            foreach (Control control in page.Header.Controls)
            {
                HtmlMeta meta = control as HtmlMeta;

                if (meta != null)
                {
                    // The http-equiv match ignores case, so "content-language" in markup is
                    // updated too; metas without http-equiv are skipped.
                    if (!string.IsNullOrEmpty(meta.HttpEquiv) && string.Compare(meta.HttpEquiv, "Content-Language", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        // The UI culture is used, not the formatting culture, so this should run
                        // after SetRequestCulture has set the thread culture.
                        meta.Content = Thread.CurrentThread.CurrentUICulture.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the current thread culture based on the 'culture' cookie value if one is set.
        /// </summary>
        /// <param name="request">Current request.</param>
        public static void SetRequestCulture(HttpRequest request)
        {
            SetRequestCulture(request, DefaultCultureCookieName);
        }

        /// <summary>
        /// Sets the current thread culture based on the 'culture' cookie value if one is set.
        /// </summary>
        /// <param name="request">Current request.</param>
        /// <param name="cultureCookieName">Cookie name to search.</param>
        public static void SetRequestCulture(HttpRequest request, string cultureCookieName)
        {
            // The default lifetime is 30 days from now.
            SetRequestCulture(request, cultureCookieName, new TimeSpan(30, 0, 0, 0));
        }

        /// <summary>
        /// Sets the current thread culture based on the 'culture' cookie value if one is set.
        /// </summary>
        /// <param name="request">Current request.</param>
        /// <param name="cultureCookieName">Cookie name to search.</param>
        /// <param name="cookieExpiration">Expiration intervall.</param>
        public static void SetRequestCulture(HttpRequest request, string cultureCookieName, TimeSpan cookieExpiration)
        {
            // A null request leaves the thread culture untouched.
            if (request == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(cultureCookieName))
            {
                cultureCookieName = DefaultCultureCookieName;
            }

            // The request indexer searches query string, form, cookies and server variables, so a
            // posted value from the drop-down (rendered with this name) or a query string
            // parameter wins over the stored cookie.
            string culture = request[cultureCookieName];

            // With no explicit value the earlier cookie is reused and is not renewed, so its
            // expiry is not pushed forward.
            if (string.IsNullOrEmpty(culture))
            {
                HttpCookie cookie = request.Cookies[cultureCookieName];

                if (cookie != null)
                {
                    culture = cookie.Value;
                }
            }
            else
            {
                // An explicit value is written back as a cookie so the choice persists on later
                // requests; the expiry is set from the local clock.
                HttpCookie cookie = new HttpCookie(cultureCookieName);
                cookie.Expires = DateTime.Now + cookieExpiration;
                cookie.Value = culture;

                // This uses the ambient context rather than the request parameter, so it needs a
                // live HttpContext.
                HttpContext.Current.Response.Cookies.Add(cookie);
            }

            // An empty cookie value is not null and is still passed on as the culture.
            if (culture != null)
            {
                ConvertUtilities.SetCurrentThreadCulture(culture, false);
                return;
            }
            // Without any value the current UI culture name is applied again; this two-argument
            // overload is called differently from the one above.
            ConvertUtilities.SetCurrentThreadCulture(Thread.CurrentThread.CurrentUICulture.Name);
        }

        /// <remarks>
        /// This is the protected override implementation.
        /// </remarks>
        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            // The name attribute is the cookie name so that the posted form field is found by
            // request[cultureCookieName] in SetRequestCulture.
            if (!String.IsNullOrEmpty(CultureCookieName))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Name, CultureCookieName);
            }

            // This runs before the base attributes are added, which may also write a name
            // attribute.
            base.AddAttributesToRender(writer);
        }

        /// <summary>
        /// Gets the list of cultures to be displayed in the control based on properties currently set.
        /// </summary>
        /// <returns>Culture list.</returns>
        protected virtual IEnumerable<CultureInfo> GetCultures()
        {
            // A blank or whitespace list counts as unset and falls through to the built-in culture
            // sets.
            string cultureList = ConvertUtilities.Nullify(CultureList, true);

            if (cultureList != null)
            {
                // Commas, semicolons and pipes all separate names, so "en-US; fr-FR|de" gives
                // three entries.
                List<string> names = ConvertUtilities.SplitToList<string>(cultureList, new char[] { ',', ';', '|' });

                if (names.Count > 0)
                {
                    Dictionary<string, CultureInfo> cultureList2 = new Dictionary<string, CultureInfo>();

                    CultureInfo culture;
                    foreach (string name in names)
                    {
                        // Names that do not convert to a culture are dropped silently.
                        if (ConvertUtilities.TryChangeType(name, out culture))
                        {
                            // Keying by culture name removes duplicates, so "en-US, EN-us" gives
                            // one entry.
                            cultureList2[culture.Name] = culture;
                        }
                    }

                    // If no listed name converted, the full culture set is used instead of an
                    // empty list.
                    if (cultureList2.Count > 0)
                    {
                        List<CultureInfo> cultures = new List<CultureInfo>(cultureList2.Values);
                        cultures.Sort(new GalreTo.Runtime.Design.CultureEditor.CultureComparer());
                        return cultures;
                    }
                }
            }

            Dictionary<string, CultureInfo> _cultures = new Dictionary<string, CultureInfo>();

            // NeutralCulturesOnly takes precedence over IncludeNeutralCultures.
            foreach (CultureInfo culture in NeutralCulturesOnly ? CultureDataSourceView.AllNeutralCultures : (IncludeNeutralCultures ? CultureDataSourceView.AllCulturesIncludingNeutrals : CultureDataSourceView.AllCultures))
            {
                // Duplicates are removed by display text, so two cultures that show the same text
                // keep only the first seen.
                string name = GetMember(culture, TextMemberName);
                if (!_cultures.ContainsKey(name))
                {
                    _cultures.Add(name, culture);
                }
            }

            // This path is not sorted here; the order is whatever the dictionary yields.
            return _cultures.Values;
        }

        /// <remarks>
        /// This is the protected override implementation.
        /// </remarks>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Items are built only on first load; on postback they come back from ViewState, so
            // setting properties after the first request does not rebuild the list.
            if (!Page.IsPostBack)
            {
                LoadItems();
            }
        }
        
        /// <summary>
        /// Loads the items in the culture list.
        /// </summary>
        protected virtual void LoadItems()
        {
            NameValueCollectionCollection attributeCollection = new NameValueCollectionCollection(ItemAttributes);

            // If only a value is given, the text falls back to the value; if only text is given,
            // the value falls back to the text.
            if (NoSelectionValue != null)
            {
                ListItem emtpyItem = new ListItem(NoSelectionText == null ? NoSelectionValue : NoSelectionText, NoSelectionValue);
                Items.Add(emtpyItem);
            }
            else if (NoSelectionText != null)
            {
                ListItem emtpyItem = new ListItem(NoSelectionText, NoSelectionValue == null ? NoSelectionText : NoSelectionValue);
                Items.Add(emtpyItem);
            }

            foreach (CultureInfo culture in GetCultures())
            {
                ListItem item = new ListItem(GetMember(culture, this.TextMemberName), GetMember(culture, ValueMemberName));
                Items.Add(item);

                if (TitleMemberName != CultureMemberName.Undefined)
                {
                    string title = GetMember(culture, TitleMemberName);

                    if (!string.IsNullOrEmpty(title))
                    {
                        item.Attributes["title"] = title;
                    }
                }

                // Attributes with a null first value are skipped; the others are set on every
                // culture item, not on the empty item.
                foreach (NameValueCollection attributes in attributeCollection)
                {
                    if (attributes.FirstValue != null)
                    {
                        item.Attributes[attributes.Name] = String.Format("{0}", attributes.FirstValue);
                    }
                }
            }
        }


        /// <remarks>
        /// This is the protected override implementation.
        /// </remarks>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            // Selection follows the current UI culture on every render, so it overrides the posted
            // selection; this relies on SetRequestCulture having set the culture earlier in the
            // request.
            if (SelectCurrentCulture)
            {
                string value = GetMember(CultureInfo.CurrentUICulture, this.ValueMemberName);

                // If the current culture is not in the list, the existing selection stays.
                ListItem item = Items.FindByValue(value);

                if (item != null)
                {
                    // Clearing first avoids two selected items, which a single-selection list
                    // rejects.
                    SelectedIndex = -1;
                    item.Selected = true;
                }
            }
        }

        /// <remarks>
        /// This is the protected override implementation.
        /// </remarks>
        protected override void PerformDataBinding(System.Collections.IEnumerable dataSource)
        {
            // The base class throws ArgumentOutOfRangeException when SelectedValue is not among
            // the bound items; this falls back to the empty item instead of failing.
            try
            {
                base.PerformDataBinding(dataSource);
            }
            catch (ArgumentOutOfRangeException)
            {
                ListItem item;
                if (NoSelectionValue != null)
                {
                    item = Items.FindByValue(NoSelectionValue);

                    if (item != null)
                    {
                        item.Selected = true;
                        return;
                    }
                }

                if (NoSelectionText != null)
                {
                    item = Items.FindByText(NoSelectionText);
                    if (item != null)
                    {
                        item.Selected = true;
                        return;
                    }
                }

                // Last resort: an item with an empty value; if none exists the exception is
                // swallowed and nothing is selected.
                item = Items.FindByValue(String.Empty);

                if (item != null)
                {
                    item.Selected = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Gets a member of an instance of culture information.
        /// </summary>
        /// <param name="culture">Culture info instance.</param>
        /// <param name="name">Name of the member.</param>
        /// <returns>Value of the member.</returns>
        public static string GetMember(CultureInfo culture, CultureMemberName name)
        {
            if (culture == null)
            {
                // The exception names the cookie name constant, not the parameter.
                throw new ArgumentNullException(DefaultCultureCookieName);
            }

            switch (name)
            {
                case CultureMemberName.Name:
                    return culture.Name;
                case CultureMemberName.DisplayName:
                    return culture.DisplayName;
                case CultureMemberName.EnglishName:
                    return culture.EnglishName;
                case CultureMemberName.IetfLanguageTag:
                    return culture.IetfLanguageTag;
                case CultureMemberName.KeyboardLayoutId:
                    return culture.KeyboardLayoutId.ToString();
                case CultureMemberName.Lcid:
                    return culture.LCID.ToString();
                case CultureMemberName.NativeName:
                    return culture.NativeName;
                case CultureMemberName.ThreeLetterISOLanguageName:
                    return culture.ThreeLetterISOLanguageName;
                case CultureMemberName.ThreeLetterWindowsLanguageName:
                    return culture.ThreeLetterWindowsLanguageName;
                case CultureMemberName.TwoLetterISOLanguageName:
                    return culture.TwoLetterISOLanguageName;
                case CultureMemberName.EnglishIEStyle:
                    return culture.EnglishName + " [" + culture.Name + "]";
                case CultureMemberName.NativeIEStyle:
                    return culture.NativeName + " [" + culture.Name + "]";
                case CultureMemberName.EnglishLanguageName:
                    {
                        string name2 = culture.EnglishName;
                        if (name2 != null)
                        {
                            // Everything before the first parenthesis is kept, so "French
                            // (France)" gives "French"; a name starting with '(' is left whole.
                            int index = name2.IndexOf('(');

                            if (index > 0)
                            {
                                name2 = name2.Substring(0, index).Trim();
                            }
                        }

                        return name2;
                    }
                case CultureMemberName.NativeLanguageName:
                    {
                        string name2 = culture.NativeName;
                        if (name2 != null)
                        {
                            int index = name2.IndexOf('(');

                            if (index > 0)
                            {
                                name2 = name2.Substring(0, index).Trim();
                            }
                        }

                        return name2;
                    }
                case CultureMemberName.NativeOrEnglishName:
                    // The native form is chosen unless the current formatting culture is LCID 1033
                    // or invariant; the check uses CurrentCulture, not CurrentUICulture.
                    return (CultureInfo.CurrentCulture.LCID != 1033 && CultureInfo.CurrentCulture.LCID != CultureInfo.InvariantCulture.LCID) ? GetMember(culture, CultureMemberName.NativeName) : GetMember(culture, CultureMemberName.EnglishName);
                case CultureMemberName.NativeOrEnglishLanguageName:
                    return (CultureInfo.CurrentCulture.LCID != 1033 && CultureInfo.CurrentCulture.LCID != CultureInfo.InvariantCulture.LCID) ? GetMember(culture, CultureMemberName.NativeLanguageName) : GetMember(culture, CultureMemberName.EnglishLanguageName);
                case CultureMemberName.NativeOrEnglishIEStyle:
                    return (CultureInfo.CurrentCulture.LCID != 1033 && CultureInfo.CurrentCulture.LCID != CultureInfo.InvariantCulture.LCID) ? GetMember(culture, CultureMemberName.NativeIEStyle) : GetMember(culture, CultureMemberName.EnglishIEStyle);
                // Unknown values, including None, fall back to the culture name.
                default:
                    return culture.Name;
            }
        }
    }

    /// <summary>
    /// Error arguments that carry the result type the caller expected, with a settable Result in
    /// place of the failed value.
    /// </summary>
    public class EntityDataSourceErrorEventArgs : ErrorEventArgs
    {
        public EntityDataSourceErrorEventArgs(Exception exception, Type expectedResultType) : base(exception)
        {
            this.ExpectedResultType = expectedResultType;
        }

        public Type ExpectedResultType { get; private set;  }

        public object Result { get; set; }
    }
}
