using System;
using System.Web.UI;

namespace GalreTo.Runtime.Office.SharePoint.Lists
{
    /// <summary>
    /// Base of the generated data page; the generated constructor creates the list service type so its lists are registered.
    /// </summary>
    public class DataPage : Page
    {
    }
}
