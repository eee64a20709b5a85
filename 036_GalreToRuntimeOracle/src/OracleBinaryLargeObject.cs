using System.Diagnostics;
using GalreTo.Runtime.BinaryServices;

namespace GalreTo.Runtime.Oracle
{
    /// <summary>
    /// Defines a Oracle database binary large object.
    /// </summary>
    [DebuggerDisplay("FileName={FileName}, Size={Size}, LastWrite={LastWriteTimeUtc}")]
    public class OracleBinaryLargeObject : BinaryLargeObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OracleBinaryLargeObject"/> class.
        /// </summary>
        /// <param name="context">The Entities context.</param>
        /// <param name="entity">The Entities entity.</param>
        public OracleBinaryLargeObject(GalreToContext context, IGalreToEntity entity)
            : base(context, entity)
        {
        }
    }
}
