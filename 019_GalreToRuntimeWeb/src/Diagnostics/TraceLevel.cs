/*
 * Fixed numeric trace codes, spaced at least one hundred apart.
 */
namespace GalreTo.Runtime.Web.Diagnostics
{
   public enum TraceLevel
   {
      WebBinaryLargeObjectHttpHandler = 21000,
      BasicAuthentication = 21100,
      VirtualControlProvider = 22000,
      WebParts = 23000,
   }
}
