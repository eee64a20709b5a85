/*
 * Numbers calendar kinds, each with a fixed explicit integer code.
 */
namespace GalreTo.Runtime.Office.SharePoint.Lists
{
    public enum CalendarType
    {
        Gregorian = 1,
        Hijri = 6,
        Buddhist = 7,
        HebrewLunar = 8,
        SakaEra = 0x10
    }
}
