/*
 * Command event arguments with an extra settable Filter flag, carried alongside the command name
 * and argument.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class FilterCommandEventArgs : CommandEventArgs
    {
        public FilterCommandEventArgs(string commandName, object argument) : base(commandName, argument)
        {
        }

        public bool Filter
        {
            get;
            set;
        }
    }
}
