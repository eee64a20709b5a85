/*
 * Two int-backed enums for view items: ItemKind has None at zero and ten numbered kinds, and each
 * ItemOrder member carries its own number as its value.
 */
namespace GalreTo.Model.Common.View
{
    internal enum ItemKind : int
    {
          None = 0
        , Kind1 = 1
        , Kind2 = 2
        , Kind3 = 3
        , Kind4 = 4
        , Kind5 = 5
        , Kind6 = 6
        , Kind7 = 7
        , Kind8 = 8
        , Kind9 = 9
        , Kind10 = 10
    }

    /// <summary>
    /// Members are not declared in numeric order (1792 comes before 1791, and 10000 through 10004
    /// come before 2100), so any ordering by these members must compare their numeric values, not
    /// their declaration positions.
    /// </summary>
    internal enum ItemOrder : int
    {
          None = 0
        , Order1000 = 1000
        , Order1010 = 1010
        , Order1014 = 1014
        , Order1015 = 1015
        , Order1050 = 1050
        , Order1100 = 1100
        , Order1105 = 1105
        , Order1200 = 1200
        , Order1250 = 1250
        , Order1300 = 1300
        , Order1400 = 1400
        , Order1500 = 1500
        , Order1600 = 1600
        , Order1700 = 1700
        , Order1750 = 1750
        , Order1760 = 1760
        , Order1770 = 1770
        , Order1780 = 1780
        , Order1781 = 1781
        , Order1785 = 1785
        , Order1790 = 1790
        , Order1792 = 1792
        , Order1791 = 1791
        , Order1850 = 1850
        , Order1851 = 1851
        , Order1900 = 1900
        , Order1950 = 1950
        , Order2000 = 2000
        , Order3000 = 3000
        , Order10000 = 10000
        , Order10001 = 10001
        , Order10002 = 10002
        , Order10003 = 10003
        , Order10004 = 10004
        , Order2100 = 2100
        , Order2200 = 2200
        , Order2300 = 2300
        , Order2400 = 2400
    }
}
