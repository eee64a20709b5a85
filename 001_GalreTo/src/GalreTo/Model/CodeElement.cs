/*
 * Base of the code model elements. DisplayName returns null unless overridden, and the debugger
 * display shows that value.
 */
using System.Diagnostics;
using GalreTo.Model.Common.Naming;
namespace GalreTo.Model
{
    [DebuggerDisplay("{DisplayName}")]
    internal abstract class CodeElement : IDisplayNamedObject
    {
        protected CodeElement()
        {
        }

        public virtual string DisplayName
        {
            get
            {
                return null;
            }
        }
    }
}
