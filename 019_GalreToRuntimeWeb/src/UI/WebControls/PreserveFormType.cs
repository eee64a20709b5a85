/*
 * Three-state setting: Undefined, with value zero, is kept apart from True and False.
 */
namespace GalreTo.Runtime.Web.UI.WebControls
{
   public enum PreserveFormType
   {
      Undefined,
      True,
      False,
   }
}
