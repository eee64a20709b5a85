using System;
using System.Collections.ObjectModel;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// The tabs of a <see cref="TabStrip"/>.
    /// </summary>
    public class TabCollection : Collection<Tab>
    {
    }
}
