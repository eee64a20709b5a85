using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Diagnostics;
using System.CodeDom.Compiler;
using System.Reflection;
using System.ComponentModel;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using SytaRa.License;

namespace GalreTo.Model.Persistence
{
	/// <summary>Represents a procedure instruction to manage transactions.</summary>
    public class ProcedureTransactionStatement : ProcedureStatement
    {
		private bool _exitProcedure;
		private ProcedureTransactionOperationType _operation;

		/// <summary>
		/// Used only by the CreateNew overloads, which then fill in the fields through CopyTo.
		/// </summary>
		private ProcedureTransactionStatement(View view)
			: base(view)
		{
		}

		private ProcedureTransactionStatement(ProcedureStatement parent)
			: base(parent)
		{
		}

		/// <summary>Initializes a new instance of the ProcedureTransaction class.</summary>
		/// <param name="view">The procedure view.</param>
		/// <param name="operation">The procedure transaction operation.</param>
		public ProcedureTransactionStatement(View view, ProcedureTransactionOperationType operation)
			: this(view, operation, operation == ProcedureTransactionOperationType.Rollback)
		{
		}

		/// <summary>Initializes a new instance of the ProcedureTransaction class.</summary>
		/// <param name="view">The procedure view.</param>
		/// <param name="operation">The procedure transaction operation.</param>
		/// <param name="exitProcedure">The the procedure must exit immediatly.</param>
		public ProcedureTransactionStatement(View view, ProcedureTransactionOperationType operation, bool exitProcedure)
			: base(view)
		{
			// Operation is set before ExitProcedure, though neither setter depends on the other.
			this.Operation = operation;
			this.ExitProcedure = exitProcedure;
		}

		/// <summary>Initializes a new instance of the ProcedureTransaction class.</summary>
		/// <param name="parent">The parent procedure statement.</param>
		/// <param name="operation">The procedure transaction operation.</param>
		public ProcedureTransactionStatement(ProcedureStatement parent, ProcedureTransactionOperationType operation)
			: this(parent, operation, operation == ProcedureTransactionOperationType.Rollback)
		{
		}

		/// <summary>Initializes a new instance of the ProcedureTransaction class.</summary>
		/// <param name="parent">The parent procedure statement.</param>
		/// <param name="operation">The procedure transaction operation.</param>
		/// <param name="exitProcedure">The the procedure must exit immediatly.</param>
		public ProcedureTransactionStatement(ProcedureStatement parent, ProcedureTransactionOperationType operation, bool exitProcedure)
			: base(parent)
		{
			this.Operation = operation;
			this.ExitProcedure = exitProcedure;
		}

		/// <summary>Creates a new statement.</summary>
		/// <param name="parent">The parent procedure.</param>
		/// <returns>A new procedure statement.</returns>
        public override ProcedureStatement CreateNew(ProcedureStatement parent)
		{
			if (parent == null)
				throw new ArgumentNullException("parent");

			// The blank instance keeps the default operation until CopyTo copies it over.
			return new ProcedureTransactionStatement(parent);
		}

		/// <summary>Creates a new statement.</summary>
		/// <param name="view">The procedure view.</param>
		/// <returns>A new procedure statement.</returns>
		public override ProcedureStatement CreateNew(View view)
		{
			if (view == null)
				throw new ArgumentNullException("view");

			// Unlike ProcedureUpdateStatement, a transaction statement can be created from a view.
			return new ProcedureTransactionStatement(view);
		}

		/// <summary>Copies the current instance to the newly passed statement.</summary>
		/// <param name="parent">The parent statement of the new instance.</param>
		/// <param name="deep">A boolean value indicating whether the entries collection must be cloned too or not: true to clone the collection, false otherwise.</param>
		public override void CopyTo(ProcedureStatement parent, bool deep)
		{
			if (parent == null)
				throw new ArgumentNullException(Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));

			// The base fields are copied first, then the transaction fields are set on the target.
			base.CopyTo(parent, deep);

			// The target must be a ProcedureTransactionStatement; any other type fails this cast
			// with an InvalidCastException.
			ProcedureTransactionStatement copy = (ProcedureTransactionStatement)parent;

			copy.ExitProcedure = this.ExitProcedure;
			copy.Operation = this.Operation;
		}

		/// <summary>Gets or sets a boolean value indicating whether the procedure must exit.</summary>
		/// <value>True to exit procedure, False otherwise.</value>
		[ModelLevel(ModelLevel.ProjectOrFile)]
		[Category("Persistence")]
		[DisplayName("Is Exit Procedure")]
		public bool ExitProcedure
		{
			get
			{
				return _exitProcedure;
			}

			set
			{
				_exitProcedure = value;
			}
		}

		/// <summary>Gets or sets the operation to perform.</summary>
		/// <value>The transaction operation.</value>
		[ModelLevel(ModelLevel.ProjectOrFile)]
		[Category("Persistence")]
		[DisplayName("Transaction Operation")]
        public ProcedureTransactionOperationType Operation
		{
			get
			{
				return _operation;
			}

			set
			{
				_operation = value;
			}
		}

		/// <summary>Gets the display name.</summary>
		/// <param name="indent">The indent in character.</param>
		/// <returns>The display name.</returns>
		public override string GetDisplayName(int indent)
		{
			// The indent is built from one repeated character, taking indent characters; an indent
			// of 0 gives no prefix.
			StringBuilder builder = new StringBuilder(new string((char)Handler.GetValue<int>(775, Assembly.GetExecutingAssembly()), indent));

			switch (this.Operation)
			{
				case ProcedureTransactionOperationType.Begin:
					builder.Append(Handler.GetValue<string>(761, Assembly.GetExecutingAssembly()));
					break;

				case ProcedureTransactionOperationType.Rollback:
					builder.Append(Handler.GetValue<string>(743, Assembly.GetExecutingAssembly()));
					break;

				case ProcedureTransactionOperationType.Commit:
					builder.Append(Handler.GetValue<string>(2585, Assembly.GetExecutingAssembly()));
					break;

				// An operation value outside the three known members throws rather than rendering
				// as an empty name.
				default:
					throw new CodeFluentInternalException();
			}

			// The exit marker is appended after the operation text and before the line break.
			if (this.ExitProcedure)
				builder.Append(Handler.GetValue<string>(3341, Assembly.GetExecutingAssembly()));

			builder.Append(Environment.NewLine);

			return builder.ToString();
		}

		/// <summary>Output a trace of the statement.</summary>
		/// <param name="writer">The trace writer.</param>
		public override void Trace(IndentedTextWriter writer)
		{
			// The trace text names the operation by its enum member name, with a different prefix
			// when the statement exits.
			if (this.ExitProcedure)
				writer.WriteLine(Handler.GetValue<string>(3137, Assembly.GetExecutingAssembly()) + Operation.ToString());
			else
				writer.WriteLine(Handler.GetValue<string>(511, Assembly.GetExecutingAssembly()) + Operation.ToString());
		}
	}
}
