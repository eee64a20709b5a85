// Stand-in for the data source reference (DSRef) interop of Visual Studio (IDSRefConsumer, __DSREFTYPE).
// Visual Studio's data tools build these references when a Server Explorer node is dragged; only the
// members the package calls are declared. The flag values are this stand-in's own (distinct bits).
using System;

namespace Microsoft.VisualStudio.Data.Interop
{
    [Flags]
    public enum __DSREFTYPE
    {
        DSREFTYPE_NULL = 0,
        DSREFTYPE_COLLECTION = 0x1,
        DSREFTYPE_DATASOURCEROOT = 0x10,
        DSREFTYPE_DATABASE = 0x20,
        DSREFTYPE_TABLE = 0x40,
        DSREFTYPE_CONNECTION = 0x80000,
        DSREFTYPE_REFERENCE = 0x100000,
    }

    public interface IDSRefConsumer
    {
        __DSREFTYPE GetType(IntPtr dsrefNodeId);
        string GetName(IntPtr dsrefNodeId);
        string GetOwner(IntPtr dsrefNodeId);
        object GetProperty(IntPtr dsrefNodeId, ref Guid guidProperty);
        IntPtr GetFirstChildNode(IntPtr dsrefNodeId);
        IntPtr GetNextSiblingNode(IntPtr dsrefNodeId);
    }
}
