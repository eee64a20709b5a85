/*
 * Gives PostgreSQL its own binary large object type, which adds nothing to the base behaviour
 * except a debugger display.
 */
using System.Diagnostics;
using GalreTo.Runtime.BinaryServices;

namespace GalreTo.Runtime.PostgreSQL
{
    [DebuggerDisplay("FileName={FileName}, Size={Size}, LastWrite={LastWriteTimeUtc}")]
	public class PostgreSQLBinaryLargeObject : BinaryLargeObject
	{
		public PostgreSQLBinaryLargeObject(GalreToContext context, IGalreToEntity entity) : base(context, entity)
		{
		}
	}
}
