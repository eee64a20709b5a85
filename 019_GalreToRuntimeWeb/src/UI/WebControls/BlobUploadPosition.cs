/*
 * Combinable position flags; no member is zero, so default(BlobUploadPosition) names no member.
 */
namespace GalreTo.Runtime.Web.UI.WebControls
{
   using System;

   [Flags]
   public enum BlobUploadPosition
   {
      Top = 1,

      Bottom = 1 << 1,

      Right = 1 << 2,

      Left = 1 << 3,
   }
}
