/*
 * Contract for a control that exposes its values through a get-only IDictionary property.
 */
namespace GalreTo.Runtime.Web.UI
{
   using System.Collections;

   public interface IDictionaryValuesControl
   {
      IDictionary Values
      {
         get;
      }
   }
}
