/*
 * Declares three public enums that mirror WPF font settings by name: styles, weights and
 * stretches. Their members are listed alphabetically and numbered from zero in that order, with no
 * numeric tie to WPF's own values. So Normal is 1 in FontStyleEnum, 9 in FontWeightEnum and 5 in
 * FontStretchEnum.
 */
using System.Windows;
using System.Windows.Controls;
using GalreTo.Runtime.Utilities;
using GalreTo.Modeler.Utilities;
using System.Windows.Markup;

namespace GalreTo.Modeler.Design
{
    public enum FontStyleEnum
    {
        Italic,
        Normal,
        Oblique
    }

    public enum FontWeightEnum
    {
        Black,
        Bold,
        DemiBold,
        ExtraBlack,
        ExtraBold,
        ExtraLight,
        Heavy,
        Light,
        Medium,
        Normal,
        Regular,
        SemiBold,
        Thin,
        UltraBlack,
        UltraBold,
        UltraLight
    }

    public enum FontStretchEnum
    {
        Condensed,
        Expanded,
        ExtraCondensed,
        ExtraExpanded,
        Medium,
        Normal,
        SemiCondensed,
        SemiExpanded,
        UltraCondensed,
        UltraExpanded
    }
}
