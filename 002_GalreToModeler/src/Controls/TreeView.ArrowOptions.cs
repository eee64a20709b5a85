/*
 * Flag set for arrow line breaks; NoBreak is zero, so it means neither break flag is set.
 */
namespace GalreTo.Modeler.Controls
{
    using System;

    [Flags]
    public enum ArrowOptions
    {
        NoBreak = 0x00,
        HorizontalBreak = 0x01,
        VerticalBreak = 0x02
    }
}
