/*
 * Window subtype tied to a master window named by its masterWindowName attribute. MasterWindow
 * matches that name against the titles of the application's MasterWindow definitions and caches
 * the match. When masterWindowExternal marks the master as lying outside the model, the property
 * returns null instead. Missing attributes and unmatched names are reported through Project.Throw.
 */
namespace GalreTo.Model.UI.ControlDefinitions
{
    using System.ComponentModel;
    using System.Globalization;
    using GalreTo.Model.Common;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Model.Common.Naming;
    using System.Xml;

    public class ContentWindow : Window
    {
        #region Attributes

        /// <summary>
        /// Set once a title match is found, so the scan runs only until it succeeds.
        /// </summary>
        private Window _masterWindow;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Protected: instances come from ControlDefinition.Create, which reaches non-public
        /// constructors through reflection.
        /// </summary>
        protected ContentWindow(Application application, int index, XmlElement element)
            : base(application, index, element)
        {
        }

        #endregion

        #region Properties

        [Category("UI")]
        public string MasterWindowName
        {
            get
            {
                // Only the unqualified attribute is read, and it is read again on every call.
                string masterTitle = XmlUtilities.GetAttribute<string>(this.Element, "masterWindowName", null);

                if (masterTitle == null)
                {
                    Project.Throw(this.Project, new CodeFluentException(this, UIResources.Format("MissingWindowAttribute", Element.OuterXml)));
                }

                return masterTitle;
            }
        }

        [Category("UI")]
        public bool IsMasterWindowExternal
        {
            // An absent attribute means false.
            get { return XmlUtilities.GetAttribute(this.Element, "masterWindowExternal", false); }
        }

        [Category("UI")]
        public Window MasterWindow
        {
            get
            {
                // External masters are never searched, so no not-found error can arise for them.
                if (IsMasterWindowExternal)
                {
                    return null;
                }

                if (_masterWindow == null)
                {
                    // Scans every definition and stops at the first MasterWindow whose title
                    // matches case-insensitively under the current culture; "main" matches a
                    // master titled "Main".
                    foreach (ControlDefinition definition in this.Application.ControlDefinitions)
                    {
                        MasterWindow window = definition as MasterWindow;

                        if (window != null)
                        {
                            if (string.Compare(MasterWindowName, window.Title, true, CultureInfo.CurrentCulture) == 0)
                            {
                                _masterWindow = window;
                                break;
                            }
                        }
                    }

                    if (_masterWindow == null)
                    {
                        Project.Throw(this.Project, new CodeFluentException(this, UIResources.Format("MasterWindowNotFound0", MasterWindowName)));
                    }

                }

                return _masterWindow;
            }
        }

        #endregion
    }
}
