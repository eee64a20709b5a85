/*
 * Per-line property grid flags, one bit each; for example, IsReadOnly | Password gives 0x5.
 */
namespace GalreTo.Runtime.Web.UI.WebControls
{
   using System;
   using System.ComponentModel;

   using GalreTo.Runtime.Design;

   [Flags]
   [Editor(typeof(EnumEditor), typeof(System.Drawing.Design.UITypeEditor))]
   public enum PropertyGridLineOptions
   {
      None = 0,
      IsReadOnly = 0x1,
      MultiValued = 0x2,
      Password = 0x4,
      Color = 0x8,
      CustomField = 0x10,
   }
}
