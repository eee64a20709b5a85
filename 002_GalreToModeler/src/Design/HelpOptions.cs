/*
 * Flag set choosing how help is shown, marked for editing with EnumEditor, with a Description text
 * on each flag. Default combines Internal and Online into 0x0009, and None is zero.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Design
{
    [Flags]
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    public enum HelpOptions
    {
        None = 0,
        [Description("Internal Help Window")]
        Internal = 0x0001,
        [Description("External Help Window")]
        External = 0x0002,
        [Description("Create New Help Window Each Time")]
        NewWindow = 0x0004,
        [Description("Online Help")]
        Online = 0x0008,

        Default = Internal | Online
    }
}
