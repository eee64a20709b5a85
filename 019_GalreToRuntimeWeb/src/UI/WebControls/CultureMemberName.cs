/*
 * Numbered selectors for culture text. Undefined is zero, so it is the default. The explicit
 * values keep each stored number stable if members are reordered.
 */
namespace GalreTo.Runtime.Web.UI.WebControls
{
   public enum CultureMemberName
   {
      Undefined = 0,

      // CultureInfo

      Name = 1,

      DisplayName = 2,

      EnglishName = 3,

      IetfLanguageTag = 4,

      KeyboardLayoutId = 5,

      Lcid = 6,

      NativeName = 7,

      ThreeLetterISOLanguageName = 8,

      ThreeLetterWindowsLanguageName = 9,

      TwoLetterISOLanguageName = 10,

      // Utilitaires

      EnglishIEStyle = 11,

      NativeIEStyle = 12,

      EnglishLanguageName = 13,

      NativeLanguageName = 14,

      NativeOrEnglishName = 15,

      NativeOrEnglishLanguageName = 16,

      NativeOrEnglishIEStyle = 17,
   }
}
