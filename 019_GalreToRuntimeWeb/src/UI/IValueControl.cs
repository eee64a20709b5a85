/*
 * Contract for a control with a settable untyped value and a format string.
 */
namespace GalreTo.Runtime.Web.UI
{
   public interface IValueControl
   {
      string Format
      {
         get;
         set;
      }

      object Value
      {
         get;
         set;
      }
   }
}
