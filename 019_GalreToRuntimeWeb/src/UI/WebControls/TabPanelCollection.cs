using System;
using System.Collections.ObjectModel;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// The panels of a <see cref="TabStrip"/>.
    /// </summary>
    public class TabPanelCollection : Collection<TabPanel>
    {
    }
}
