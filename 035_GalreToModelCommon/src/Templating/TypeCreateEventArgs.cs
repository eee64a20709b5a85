using System;
using System.CodeDom;

namespace GalreTo.Model.Common.Templating
{
	/// <summary>
	/// Provides data for events concerning for type creation.
	/// </summary>
	public class TypeCreateEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TypeCreateEventArgs"/> class.
		/// </summary>
		/// <param name="unit">The source unit.</param>
		/// <param name="namespace">The source namespace.</param>
		/// <param name="type">The source type.</param>
		public TypeCreateEventArgs(CodeCompileUnit unit, CodeNamespace @namespace, CodeTypeDeclaration type)
		{
			// Every check runs before any assignment, so an instance never exposes a null Unit,
			// Namespace or Type.
			if (unit == null)
				throw new ArgumentNullException("unit");
			if (@namespace == null)
				throw new ArgumentNullException("namespace");
			if (type == null)
				throw new ArgumentNullException("type");

			// The references are stored as given, so handlers that edit these CodeDom objects
			// change the generated code; the private setters only stop replacement.
			Unit = unit;
			Namespace = @namespace;
			Type = type;
		}

		/// <summary>
		/// Gets the compile unit.
		/// </summary>
		/// <value>The compile unit.</value>
		public CodeCompileUnit Unit { get; private set; }

		/// <summary>
		/// Gets the namespace.
		/// </summary>
		/// <value>The namespace.</value>
		public CodeNamespace Namespace { get; private set; }

		/// <summary>
		/// Gets the type.
		/// </summary>
		/// <value>The type.</value>
		public CodeTypeDeclaration Type { get; private set; }
	}
}
