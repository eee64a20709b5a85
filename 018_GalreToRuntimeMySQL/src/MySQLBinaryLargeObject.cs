/*
 * Binary large object type for MySQL that adds nothing to BinaryLargeObject; the persistence hook
 * registers it by assembly-qualified name.
 */
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.BinaryServices;
using System.Diagnostics;

namespace GalreTo.Runtime.MySQL
{
    [DebuggerDisplay("FileName={FileName}, Size={Size}, LastWrite={LastWriteTimeUtc}")]
    class MySQLBinaryLargeObject : BinaryLargeObject
    {
        public MySQLBinaryLargeObject(GalreToContext context, IGalreToEntity entity) : base(context, entity)
        { }
    }
}
