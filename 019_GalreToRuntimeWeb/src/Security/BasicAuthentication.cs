/*
 * Defines a delegate that takes a sender and basic authentication event arguments and returns a
 * bool.
 */
namespace GalreTo.Runtime.Web.Security
{
   using System.Security.Principal;
   using System.Web;

   using GalreTo.Runtime.Utilities;

   public delegate bool BasicAuthenticationEventHandler(object sender, BasicAuthenticationEventArgs e);
}
