/*
 * Contract for any type that raises the standard Web Forms Command event.
 */
namespace GalreTo.Runtime.Web.UI.WebControls
{
   using System.Web.UI.WebControls;

   public interface ICommandControl
   {
      event CommandEventHandler Command;
   }
}
