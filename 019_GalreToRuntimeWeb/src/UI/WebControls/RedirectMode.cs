/*
 * Chooses redirect or transfer; Redirect is zero, so it is the default.
 */
namespace GalreTo.Runtime.Web.UI.WebControls
{
   public enum RedirectMode
   {
      Redirect,
      Transfer,
   }
}
