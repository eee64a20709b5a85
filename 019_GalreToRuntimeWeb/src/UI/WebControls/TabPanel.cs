using System;
using System.ComponentModel;
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// A panel drawn by a <see cref="TabStrip"/> above or below its tabs' content.
    /// </summary>
    public class TabPanel : Panel
    {
        /// <summary>
        /// Gets or sets where the panel is drawn.
        /// </summary>
        [DefaultValue(TabPanelPosition.Top)]
        public virtual TabPanelPosition Position { get; set; }
    }
}
