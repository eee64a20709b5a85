/*
 * Provides a postback drop-down for picking a display language. It offers two pseudo-entries, the
 * site language (value 0) and the client browser language (value -1), followed by one entry per
 * supplied culture keyed by its LCID. SelectLanguage records the wanted value and selects a
 * matching item if one exists. AddLanguages builds the items during PreRender and preselects the
 * recorded value. Lcid reads the chosen value back.
 */
using System;
using System.Globalization;
using System.Resources;
using System.Web.UI.WebControls;
using GalreTo.Runtime.SharePoint.Resources;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.Utilities;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class LanguageDropDown : DropDownList
    {
        /// <summary>
        /// These are the item values of the two pseudo-entries, and they sit in the same value
        /// space as the real culture LCIDs.
        /// </summary>
        public const int SiteLcid = 0;

        public const int ClientBrowserLcid = -1;

        int _selectedLanguage;
        CultureInfo[] _cultures;

        public LanguageDropDown(CultureInfo[] cultures)
        {
            if (cultures == null)
            {
                throw new ArgumentNullException("cultures");
            }

            _cultures = cultures;
            AutoPostBack = true;
            Width = Unit.Percentage(95);
        }

        public virtual bool SelectLanguage(int lcid)
        {
            // The value is stored even when no item matches yet, so AddLanguages can preselect it
            // when it builds the list later in the request.
            _selectedLanguage = lcid;
            string key = lcid.ToString();
            foreach (ListItem item in Items)
            {
                if (string.Compare(item.Value, key, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    item.Selected = true;
                    return true;
                }
            }
            return false;
        }

        public int Lcid
        {
            get
            {
                int lcid;
                // Text holds the selected item's value. A non-numeric value, such as the empty
                // text of an empty list, falls back to the current UI culture's LCID. Callers must
                // handle the sentinel results 0 and -1 themselves.
                if (int.TryParse(Text, out lcid))
                {
                    return lcid;
                }
                return CultureInfo.CurrentUICulture.LCID;
            }
        }

        protected virtual void AddLanguages()
        {
            // Items are built only on a postback and only while the list is empty, so a list that
            // already has items is never filled twice.
            if (Items.Count > 0 || !Page.IsPostBack)
            {
                return;
            }

            ListItem item = new ListItem(SR.GetString("languageDropDownSite", CultureInfo.CurrentUICulture.NativeName), SiteLcid.ToString());
            Items.Add(item);
            item.Selected = _selectedLanguage == SiteLcid;

            // This entry's label names the culture that WebUtilities chooses for the browser from
            // the supplied cultures.
            item = new ListItem(SR.GetString("languageDropDownClientBrowser", WebUtilities.GetClientBrowserCulture(_cultures).NativeName), ClientBrowserLcid.ToString());
            Items.Add(item);
            item.Selected = _selectedLanguage == ClientBrowserLcid;

            foreach (CultureInfo culture in _cultures)
            {
                item = new ListItem(culture.NativeName, culture.LCID.ToString(CultureInfo.InvariantCulture));
                Items.Add(item);
                item.Selected = _selectedLanguage == culture.LCID;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            AddLanguages();
            base.OnPreRender(e);
        }
    }
}
