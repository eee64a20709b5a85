/*
 * Defines a void handler delegate that receives a sender and FormChangedEventArgs.
 */
namespace GalreTo.Runtime.Web.UI.WebControls
{
   using System.Web.UI.WebControls;

   public delegate void FormChangedEventHandler(object sender, FormChangedEventArgs e);
}
