/*
 * Combinable bit flags; for example, QueryString | Cookie gives 0x9 and None adds nothing.
 */
namespace GalreTo.Runtime.Web.UI.WebControls
{
   using System;

   [Flags]
   public enum AutoParametersModes
   {
      None = 0x0,
      QueryString = 0x1,
      Form = 0x2,
      Session = 0x4,
      Cookie = 0x8
   }
}
