/*
 * Display choices for a boolean value. HorizontalButtonList is an alias that shares
 * HorizontalRadioButtonList's value, 2.
 */
namespace GalreTo.Runtime.Web.UI.WebControls
{
   using System.Web.UI.WebControls;

   public enum BoolControlType
   {
      CheckBox,
      VerticalRadioButtonList,
      HorizontalRadioButtonList,
      HorizontalButtonList = HorizontalRadioButtonList,
      ListBox,
      DropDownList
   }
}
