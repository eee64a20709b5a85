using System.Web.UI;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Represents an ASP.NET link button control.
    /// </summary>
    public class LinkButton : System.Web.UI.WebControls.LinkButton
    {
    }
}
