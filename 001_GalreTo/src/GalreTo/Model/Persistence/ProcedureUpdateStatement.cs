using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Reflection;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using System.ComponentModel;
using SytaRa.License;

namespace GalreTo.Model.Persistence
{
	/// <summary>Represents an SQL update statement.</summary>
    public class ProcedureUpdateStatement : ProcedureStatement
    {
        private Table _table;
        private ProcedureStatementCollection _set;
        private ProcedureExpressionStatement _where;

        /// <summary>
        /// Leaves Table and Set null; CreateNew relies on CopyTo to fill them in afterwards.
        /// </summary>
        private ProcedureUpdateStatement(ProcedureStatement parent)
			: base(parent)
		{
		}

		/// <summary>Initializes a new instance of the ProceduresUpdateStatement class.</summary>
		/// <param name="parent">The parent procedure statement</param>
		/// <param name="table">The table to update.</param>
		public ProcedureUpdateStatement(ProcedureStatement parent, Table table)
			: base(parent)
		{
			if (table == null)
				throw new ArgumentNullException(Handler.GetValue<string>(2209, Assembly.GetExecutingAssembly()));

			this.Table = table;
			// The Set collection is bound to this statement, so it checks set statements and drops
			// duplicate names.
			this.Set = new ProcedureStatementCollection(this);
		}

		/// <summary>Initializes a new instance of the ProceduresUpdateStatement class.</summary>
		/// <param name="parent">The parent procedure statement</param>
		/// <param name="table">The table to update.</param>
		/// <param name="where">The where clause.</param>
		public ProcedureUpdateStatement(ProcedureStatement parent, Table table, ProcedureExpressionStatement where)
			: base(parent)
		{
			if (table == null)
				throw new ArgumentNullException(Handler.GetValue<string>(2209, Assembly.GetExecutingAssembly()));

			if (where == null)
				throw new ArgumentNullException(Handler.GetValue<string>(2266, Assembly.GetExecutingAssembly()));

			// Set is created before Where so the collection exists as soon as the object is built.
			this.Set = new ProcedureStatementCollection(this);
			this.Table = table;
			this.Where = where;
			// The where expression is adopted as a child here; a Where assigned later through the
			// setter is not re-parented.
			this.Where.Parent = this;
		}

        /// <summary>Gets a boolean value indicating whether the statement returns an error instead of an exception.</summary>
        /// <value>True to mean the statement returns an error code instead of an exception, False otherwise.</value>
        public override bool IsErrorSetter
        {
            get
            {
                return true;
            }
        }

        /// <summary>Gets a boolean value indicating whether the statement sets the RowCount.</summary>
        /// <value>True to mean the statement sets the RowCount, False otherwise.</value>
        public override bool IsRowCountSetter
        {
            get
            {
                return true;
            }
        }

        /// <summary>Creates a new statement.</summary>
        /// <param name="parent">The parent procedure.</param>
        /// <returns>A new procedure statement.</returns>
        public override ProcedureStatement CreateNew(ProcedureStatement parent)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");

            return new ProcedureUpdateStatement(parent);
        }

        /// <summary>Creates a new statement.</summary>
        /// <param name="view">The procedure view.</param>
        /// <returns>A new procedure statement.</returns>
        public override ProcedureStatement CreateNew(View view)
        {
            if (view == null)
                throw new ArgumentNullException("view");

            // Update statements need a parent, so creating one from a view is rejected even when
            // the view is not null.
            throw new NotSupportedException();
        }

        /// <summary>Copies the current instance to the newly passed statement.</summary>
        /// <param name="parent">The parent statement of the new instance.</param>
        /// <param name="deep">A boolean value indicating whether the entries collection must be cloned too or not: true to clone the collection, false otherwise.</param>
        public override void CopyTo(ProcedureStatement parent, bool deep)
		{
			if (parent == null)
				throw new ArgumentNullException(Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));

            base.CopyTo(parent, deep);

			// The target must be a ProcedureUpdateStatement; the table reference is shared, not
			// cloned.
			ProcedureUpdateStatement copy = (ProcedureUpdateStatement)parent;

			copy.Table = this.Table;
			// The clone replaces the target's set list with a new collection bound to the target.
			copy.Set = this.Set.Clone(parent, deep);

			// A null Where stays null on the copy rather than being cloned.
			if (this.Where != null)
				copy.Where = (ProcedureExpressionStatement)this.Where.Clone(parent, deep);
		}

		/// <summary>Visits and executes the specified action.</summary>
		/// <typeparam name="T">The procedure statement type.</typeparam>
		/// <param name="action">The action to execute.</param>
		public override void Visit<T>(Action<T> action)
		{
			base.Visit<T>(action);

			// Visit order is the statement itself, then the assignments in list order, then the
			// filter.
			this.Set.Visit<T>(action);

			if (this.Where != null)
				this.Where.Visit<T>(action);
		}

		/// <summary>Visits and executes the specified action unless the specified action returns false.</summary>
		/// <typeparam name="T">The procedure statement type.</typeparam>
		/// <param name="action">The action to execute.</param>
		/// <returns>True unless the method must stop visiting, False otherwise.</returns>
		public override bool Visit<T>(Predicate<T> action)
		{
			if (!base.Visit<T>(action))
				return false;

			if (!this.Set.Visit<T>(action))
				return false;

			if (this.Where != null)
			{
				if (!this.Where.Visit<T>(action))
					return false;
			}

			return true;
		}

		internal override void Validate()
		{
			base.Validate();

			System.Collections.Hashtable hash = new System.Collections.Hashtable();

			// Every Set entry is assumed to be a ProcedureSetStatement; any other item fails the
			// cast in this loop.
			foreach (ProcedureSetStatement statement in Set)
			{
				// Assignments whose left side has no column reference are skipped and cannot
				// conflict.
				if (statement.LeftExpression.RefColumn != null)
				{
					// Assigning the same column twice fails validation, even when the display
					// names differ.
					if (hash.Contains(statement.LeftExpression.RefColumn))
						throw new CodeFluentInternalException();

					hash.Add(statement.LeftExpression.RefColumn, null);
				}
			}
		}

		/// <summary>Gets or sets the table to update.</summary>
		/// <value>The table to update.</value>
		[ModelLevel(ModelLevel.ProjectOrFile)]
		[Category("Persistence")]
		[DisplayName("Table")]
		public Table Table
		{
			get
			{
				return _table;
			}

			set
			{
				_table = value;
			}
		}

		/// <summary>Gets the update statements.</summary>
		/// <value>The update statements.</value>
		[Category("Persistence")]
		[DisplayName("Set")]
        [ModelLevel(ModelLevel.ProjectOrFile)]
		public ProcedureStatementCollection Set
		{
			get
			{
				return _set;
			}

			private set
			{
				_set = value;
			}
		}

		/// <summary>Gets or sets the where clause.</summary>
		/// <value>The where clause expression.</value>
		[ModelLevel(ModelLevel.ProjectOrFile)]
		[Category("Persistence")]
		[DisplayName("Where")]
		public ProcedureExpressionStatement Where
		{
			get
			{
				return _where;
			}

			set
			{
				_where = value;
			}
		}

		/// <summary>Gets the display name.</summary>
		/// <param name="indent">The indent in character.</param>
		/// <returns>The display name.</returns>
		public override string GetDisplayName(int indent)
		{
			string indentString = new string((char)Handler.GetValue<int>(775, Assembly.GetExecutingAssembly()), indent);
			StringBuilder builder = new StringBuilder();

            builder.Append(indentString);
            builder.Append(Handler.GetValue<string>(1511, Assembly.GetExecutingAssembly()));
            builder.Append(this.Table.DisplayName);
            builder.Append(Handler.GetValue<string>(1588, Assembly.GetExecutingAssembly()));
            builder.Append(Environment.NewLine);

			// Counts assignments so the separator is written between entries and never before the
			// first.
			int index = 0;

			foreach (ProcedureSetStatement sub in this.Set)
			{
				if (index > 0)
				{
					builder.Append(Handler.GetValue<string>(1597, Assembly.GetExecutingAssembly()));
                    builder.Append(Environment.NewLine);
				}

				index++;

                builder.Append(indentString);
				// Each assignment is indented one space deeper than the header line.
				builder.Append(" ");
				builder.Append(sub.LeftExpression.GetDisplayName(0));
				builder.Append(Handler.GetValue<string>(2975, Assembly.GetExecutingAssembly()));
				builder.Append(sub.RightExpression.GetDisplayName(0));
			}

			// Without a filter no where line is written, and the text ends after the last
			// assignment.
			if (this.Where != null)
			{
                builder.Append(Environment.NewLine);
				builder.Append(indentString);
                builder.Append(Handler.GetValue<string>(132, Assembly.GetExecutingAssembly()));
				builder.Append(this.Where.GetDisplayName(0));
			}

            builder.Append(Environment.NewLine);

			return builder.ToString();
		}
	}
}
