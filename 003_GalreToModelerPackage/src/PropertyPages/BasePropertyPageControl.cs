/*
 * Base WinForms control for the property pages. It tracks the owning page and subscribes to its
 * ConfigurationChanged event, so subclasses can override OnPageConfigurationChanged to react when
 * new objects arrive. It also resolves the project node through the page's first configuration.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GalreTo.Modeler.Package.PropertyPages
{
    public class BasePropertyPageControl : UserControl
    {
        private BasePropertyPage _page;

        public BasePropertyPageControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unsubscribes from the previous page before subscribing to a new one, so switching pages
        /// does not leave the old handler attached.
        /// </summary>
        public BasePropertyPage Page
        {
            get
            {
                return _page;
            }
            set
            {
                if (_page != null)
                {
                    _page.ConfigurationChanged -= this.OnPageConfigurationChanged;
                }

                if (_page != value)
                {
                    _page = value;
                    if (_page != null)
                    {
                        _page.ConfigurationChanged += this.OnPageConfigurationChanged;
                    }
                }
            }
        }

        protected virtual void OnPageConfigurationChanged(object sender, EventArgs e)
        {
        }

        public CfxProjectNode ProjectNode
        {
            get
            {
                if (Page == null)
                {
                    return null;
                }

                // A missing page, array, first entry or provider yields null rather than an
                // exception.
                if (Page.ProjectConfigurations == null || Page.ProjectConfigurations.Length == 0 || Page.ProjectConfigurations[0] == null)
                {
                    return null;
                }
                if (Page.ProjectConfigurations[0].Provider == null)
                {
                    return null;
                }

                return Page.ProjectConfigurations[0].Provider.Project;
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // BasePropertyPageControl
            // 
            this.Name = "BasePropertyPageControl";
            this.Size = new System.Drawing.Size(346, 399);
            this.ResumeLayout(false);

        }
    }
}
