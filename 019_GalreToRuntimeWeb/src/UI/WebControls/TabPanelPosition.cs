/*
 * Tab placement, Top (zero, the default) or Bottom.
 */
namespace GalreTo.Runtime.Web.UI.WebControls
{
   public enum TabPanelPosition
   {
      Top,
      Bottom,
   }
}
