/*
 * Picks a culture-based or a location-based country source; CultureBased is zero, the default.
 */
namespace GalreTo.Runtime.Web.UI
{
   public enum CountryDataSourceType
   {
      CultureBased,

      LocationBased,
   }
}
