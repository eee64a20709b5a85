/*
 * Bundles the CodeDOM compile unit, namespace and type declaration passed to a type-creation
 * event, and rejects null for each so handlers can read all three without checks.
 */
using System;
using System.CodeDom;

namespace GalreTo.Model.Common.Templating
{
	public class TypeCreateEventArgs : EventArgs
	{
		public TypeCreateEventArgs(CodeCompileUnit unit, CodeNamespace @namespace, CodeTypeDeclaration type)
		{
			if (unit == null)
			{
				throw new ArgumentNullException("unit");
			}

			if (@namespace == null)
			{
				throw new ArgumentNullException("namespace");
			}

			if (type == null)
			{
				throw new ArgumentNullException("type");
			}

			Unit = unit;
			Namespace = @namespace;
			Type = type;
		}

		public CodeCompileUnit Unit
		{
			get;
			// Only the constructor assigns these, so the references stay fixed, though the CodeDOM
			// objects they point to remain mutable.
			private set;
		}

		public CodeNamespace Namespace
		{
			get;
			private set;
		}

		public CodeTypeDeclaration Type
		{
			get;
			private set;
		}
	}
}
