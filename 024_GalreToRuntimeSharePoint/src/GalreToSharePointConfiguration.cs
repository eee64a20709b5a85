using System.Web.Configuration;

using GalreTo.Runtime.SharePoint.Utilities;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.Utilities;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// GalreTo project descriptor SharePoint configuration.
    /// </summary>
    public sealed class GalreToSharePointConfiguration
    {
        #region Fields

        private GalreToProjectDescriptor _project;
        private GalreToContext _context;
        private string _officeListBaseUrl;
        private string _officeListWindowTarget;
        private string _defaultParametersPrefix;
        private string _cssPath;
        private string _requiredFieldText;
        private string _formLabelWidth;
        private bool? _showValidationStackTrace;
        private bool? _runWithElevatedPrivileges;
        private bool? _dumpVirtualCode;
        private bool? _pageTraces;
        private bool? _useNumericTextBox;
        private bool? _useDateOnly;
        private bool? _displayTabsAsGroups;
        private System.Text.Encoding _virtualCodeEncoding;
        private int _cacheTimerTimeout = -1;
        private int _globalLcid = -1;

        #endregion

        #region Constructors

        internal GalreToSharePointConfiguration(GalreToProjectDescriptor project)
        {
            _project = project;
            // Every setting below is read lazily from this context's configuration element and
            // then cached in its field. Changes to the element after the first read are not seen.
            _context = GalreToContext.Get(project.DefaultStoreName);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the virtual code encoding.
        /// </summary>
        /// <value>The virtual code encoding.</value>
        public System.Text.Encoding VirtualCodeEncoding
        {
            get
            {
                if (_virtualCodeEncoding == null)
                {
                    // Resolution order: the virtualCodeEncoding attribute, then the site's
                    // globalization file encoding, and finally "utf-8" if reading that file fails.
                    string s = XmlUtilities.GetAttribute(_context.Configuration.Element, "virtualCodeEncoding", (string)null);
                    if (string.IsNullOrEmpty(s))
                    {
                        try
                        {
                            s = SharePointUtilities.GetGlobalizationFileEncoding().HeaderName;
                        }
                        catch
                        {
                            s = "utf-8";
                        }
                    }

                    int i;
                    // A numeric value is treated as a code page, so "65001" selects UTF-8. Any
                    // other value is treated as an encoding name. An unknown name or code page
                    // makes GetEncoding throw on every access, because nothing is cached.
                    if (int.TryParse(s, out i))
                        _virtualCodeEncoding = System.Text.Encoding.GetEncoding(i);
                    else
                        _virtualCodeEncoding = System.Text.Encoding.GetEncoding(s);
                }

                return _virtualCodeEncoding;
            }
            set
            {
                _virtualCodeEncoding = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [display tabs as groups].
        /// </summary>
        /// <value><c>true</c> if [display tabs as groups]; otherwise, <c>false</c>.</value>
        public bool DisplayTabsAsGroups
        {
            get
            {
                if (!_displayTabsAsGroups.HasValue)
                    _displayTabsAsGroups = XmlUtilities.GetAttribute(_context.Configuration.Element, "displayTabsAsGroups", false);

                return _displayTabsAsGroups.Value;
            }
            set
            {
                _displayTabsAsGroups = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use date only].
        /// </summary>
        /// <value><c>true</c> if [use date only]; otherwise, <c>false</c>.</value>
        public bool UseDateOnly
        {
            get
            {
                if (!_useDateOnly.HasValue)
                    _useDateOnly = XmlUtilities.GetAttribute(_context.Configuration.Element, "useDateOnly", false);

                return _useDateOnly.Value;
            }
            set
            {
                _useDateOnly = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [use numeric text box].
        /// </summary>
        /// <value><c>true</c> if [use numeric text box]; otherwise, <c>false</c>.</value>
        public bool UseNumericTextBox
        {
            get
            {
                if (!_useNumericTextBox.HasValue)
                    _useNumericTextBox = XmlUtilities.GetAttribute(_context.Configuration.Element, "useNumericTextBox", true);

                return _useNumericTextBox.Value;
            }
            set
            {
                _useNumericTextBox = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [dump virtual code].
        /// </summary>
        /// <value><c>true</c> if [dump virtual code]; otherwise, <c>false</c>.</value>
        public bool DumpVirtualCode
        {
            get
            {
                if (!_dumpVirtualCode.HasValue)
                    _dumpVirtualCode = XmlUtilities.GetAttribute(_context.Configuration.Element, "dumpVirtualCode", false);

                return _dumpVirtualCode.Value;
            }
            set
            {
                _dumpVirtualCode = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [page traces].
        /// </summary>
        /// <value><c>true</c> if [page traces]; otherwise, <c>false</c>.</value>
        public bool PageTraces
        {
            get
            {
                if (!_pageTraces.HasValue)
                    _pageTraces = XmlUtilities.GetAttribute(_context.Configuration.Element, "pageTraces", false);

                return _pageTraces.Value;
            }
            set
            {
                _pageTraces = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [run with elevated privileges].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [run with elevated privileges]; otherwise, <c>false</c>.
        /// </value>
        public bool RunWithElevatedPrivileges
        {
            get
            {
                if (!_runWithElevatedPrivileges.HasValue)
                    _runWithElevatedPrivileges = XmlUtilities.GetAttribute(_context.Configuration.Element, "runWithElevatedPrivileges", false);

                return _runWithElevatedPrivileges.Value;
            }
            set
            {
                _runWithElevatedPrivileges = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show validation stack trace].
        /// </summary>
        /// <value>
        ///     <c>true</c> if [show validation stack trace]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowValidationStackTrace
        {
            get
            {
                if (!_showValidationStackTrace.HasValue)
                    _showValidationStackTrace = XmlUtilities.GetAttribute(_context.Configuration.Element, "showValidationStackTrace", false);

                return _showValidationStackTrace.Value;
            }
            set
            {
                _showValidationStackTrace = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating the number of milliseconds to wait when the engine should cleanup the cache.
        /// </summary>
        /// <value>The cache timer timeout.</value>
        public int CacheTimerTimeout
        {
            get
            {
                // A negative value is used as the "not yet read" marker. Assigning a negative
                // value therefore makes the next read fall back to the attribute, whose default is
                // 600000 ms, which is 10 minutes.
                if (_cacheTimerTimeout < 0)
                    _cacheTimerTimeout = XmlUtilities.GetAttribute(_context.Configuration.Element, "cacheTimerTimeout", 600000);
                return _cacheTimerTimeout;
            }
            set
            {
                _cacheTimerTimeout = value;
            }
        }

        /// <summary>
        /// This checks for the attribute's presence, because GlobalLcid alone cannot tell an
        /// explicit 0 from a missing attribute.
        /// </summary>
        internal bool IsGlobalLcidDefined
        {
            get
            {
                return _context.Configuration.Element.HasAttribute("globalLcid");
            }
        }

        /// <summary>
        /// Gets or sets the global LCID.
        /// </summary>
        /// <value>The global LCID.</value>
        public int GlobalLcid
        {
            get
            {
                // As with CacheTimerTimeout, a negative value means "not yet read". A missing
                // attribute yields 0.
                if (_globalLcid < 0)
                    _globalLcid = XmlUtilities.GetAttribute(_context.Configuration.Element, "globalLcid", 0);

                return _globalLcid;
            }
            set
            {
                _globalLcid = value;
            }
        }

        /// <summary>
        /// Gets or sets the required field text.
        /// </summary>
        /// <value>The required field text.</value>
        public string RequiredFieldText
        {
            get
            {
                if (_requiredFieldText == null)
                {
                    _requiredFieldText = XmlUtilities.GetAttribute<string>(_context.Configuration.Element, "requiredFieldText");
                    if (_requiredFieldText == null)
                        _requiredFieldText = "&nbsp;<span style=\"color:red;\">(*)</span>";
                }

                return _requiredFieldText;
            }
            set
            {
                // An empty value is stored as null, so the next read falls back to the attribute
                // or to the built-in default. The same pattern applies to the other string
                // setters.
                _requiredFieldText = ConvertUtilities.Nullify(value, true);
            }
        }

        /// <summary>
        /// Gets or sets the CSS path.
        /// </summary>
        /// <value>The CSS path.</value>
        public string CssPath
        {
            get
            {
                if (_cssPath == null)
                {
                    _cssPath = XmlUtilities.GetAttribute<string>(_context.Configuration.Element, "cssPath");
                    if (_cssPath == null)
                        _cssPath = WebUtilities.GetWebResourceUrl(typeof(SharePoint.WebControls.EntityPart), "GalreTo.Runtime.SharePoint.Resources.cf-wp.css");
                }

                return _cssPath;
            }
            set
            {
                _cssPath = ConvertUtilities.Nullify(value, true);
            }
        }

        /// <summary>
        /// Gets or sets the form label width.
        /// </summary>
        /// <value>The width of the form label.</value>
        public string FormLabelWidth
        {
            get
            {
                if (_formLabelWidth == null)
                {
                    _formLabelWidth = XmlUtilities.GetAttribute<string>(_context.Configuration.Element, "formLabelWidth");
                    if (_formLabelWidth == null)
                        _formLabelWidth = "190px";
                }

                return _formLabelWidth;
            }
            set
            {
                _formLabelWidth = ConvertUtilities.Nullify(value, true);
            }
        }

        /// <summary>
        /// Gets or sets the default parameters prefix.
        /// </summary>
        /// <value>The default parameters prefix.</value>
        public string DefaultParametersPrefix
        {
            get
            {
                // There is no built-in default, so a missing attribute leaves this null and the
                // attribute is read again on every access.
                if (_defaultParametersPrefix == null)
                    _defaultParametersPrefix = XmlUtilities.GetAttribute<string>(_context.Configuration.Element, "defaultParametersPrefix");

                return _defaultParametersPrefix;
            }
            set
            {
                _defaultParametersPrefix = ConvertUtilities.Nullify(value, true);
            }
        }

        /// <summary>
        /// Gets or sets the office list base URL.
        /// </summary>
        /// <value>
        /// The office list URL.
        /// </value>
        public string OfficeListBaseUrl
        {
            get
            {
                // This stays null when the attribute is absent, and is re-read on each access.
                if (_officeListBaseUrl == null)
                    _officeListBaseUrl = XmlUtilities.GetAttribute<string>(_context.Configuration.Element, "officeListBaseUrl");

                return _officeListBaseUrl;
            }
            set
            {
                _officeListBaseUrl = ConvertUtilities.Nullify(value, true);
            }
        }

        /// <summary>
        /// Gets or sets the office list window target.
        /// </summary>
        /// <value>The office list window target.</value>
        public string OfficeListWindowTarget
        {
            get
            {
                if (_officeListWindowTarget == null)
                    _officeListWindowTarget = XmlUtilities.GetAttribute<string>(_context.Configuration.Element, "officeListWindowTarget", "_self");

                return _officeListWindowTarget;
            }
            set
            {
                _officeListWindowTarget = ConvertUtilities.Nullify(value, true);
            }
        }

        #endregion
    }
}
