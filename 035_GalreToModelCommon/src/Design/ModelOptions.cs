/*
 * Flags for a model's options that combine bitwise. Default equals None, and designers edit the
 * value through EnumEditor.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using GalreTo.Runtime.Design;

namespace GalreTo.Model.Common.Design
{
    [Flags]
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    public enum ModelOptions : int
    {
        None = 0,

        Mandatory = 0x000001,

        EmptyAllowed = 0x000002,

        Default = None,
    }
}
