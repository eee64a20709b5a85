/*
 * Two enums classify generated database scripts: ScriptType gives the kind of object scripted and
 * ScriptSubType the operation, and ScriptDescriptor pairs them into keys such as "Tables_Create".
 */
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Security.Cryptography;
using System.Xml.Serialization;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Templating;
using GalreTo.Producers.Database.Resources;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers.CodeDom;
using System.Data.Common;
using GalreTo.Runtime.Database;

namespace GalreTo.Producers.Database
{
	/// <summary>
	/// Represents a script type.
	/// </summary>
	public enum ScriptType
	{
		/// <summary>
		/// Member order sets the underlying integers that ScriptDescriptor.GetHashCode XORs
		/// together, so reordering members changes the hash codes.
		/// </summary>
		RuntimeSupport,
		Tables,
		Instances,
		Procedures,
		Views,
		Schemas,
		Relations
	}

	/// <summary>
	/// Represents a script sub-type.
	/// </summary>
	public enum ScriptSubType
	{
		Drop,
		Create,
		Difference,
		None
	}
}
