using System;

namespace GalreTo.Model.Common.Design
{
    /// <summary>
    /// Bit flags. Unspecified is 0, so it cannot be tested with a bitwise AND.
    /// </summary>
    [Flags]
    public enum ModelLevel : int
    {
        Unspecified = 0,

        Normal = 0x000001,

        Advanced = 0x000002,

        NoModelConceptChild = 0x000004,

        NoModelConceptAvailable = 0x000008,

        NoModelConceptDisplay = 0x000010,

        ModelGridEnabled = 0x000020,

        ModelGridEnabledAdvanced = 0x000040,
    }
}
