/*
 * Load kinds; Undefined comes first, so it is the zero default.
 */
namespace GalreTo.Runtime.Web.UI.WebControls
{
   public enum LoadType
   {
      Undefined,
      None,
      Entity,
      Set,
   }
}
