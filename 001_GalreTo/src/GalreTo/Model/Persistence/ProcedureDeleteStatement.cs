/*
 * Models a delete that works on one table, with joins and an optional where condition from the
 * joins base class. The Tables override checks on every read that no more than one table is
 * present. The statement reports itself as setting both the error value and the row-count value.
 * The display and trace output follow the same layout as the count statement, each led by its own
 * handler-supplied text.
 */
namespace GalreTo.Model.Persistence
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Reflection;
    using System.Text;
    using GalreTo.Model.Common;
    using GalreTo.Model.Common.Design;

    /// <summary>
    /// Represent a SQL DELETE statement.
    /// </summary>
    public class ProcedureDeleteStatement : ProcedureWithJoinsStatement
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">The parent (cannot be null).</param>
        public ProcedureDeleteStatement(ProcedureStatement parent) : base(parent)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="view">The view (cannot be null).</param>
        public ProcedureDeleteStatement(View view)
            : base(view)
        {
        }
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">The parent (cannot be null).</param>
        /// <param name="table">The table.</param>
        /// <param name="where">Where statement.</param>
        public ProcedureDeleteStatement(ProcedureStatement parent, Table table, ProcedureExpressionStatement where)
            : base(parent, where)
        {
            // A null table is rejected before it is added. The where expression has already been
            // passed to the base.
            if (null == table)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(2209, Assembly.GetExecutingAssembly()));
            }

            // Goes through the overridden Tables. That check passes here because the list is still
            // empty before the add.
            this.Tables.Add(table);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Always true for deletes, marking the statement as one that sets the error value.
        /// </summary>
        public override bool IsErrorSetter
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Always true for deletes, marking the statement as one that sets the row count.
        /// </summary>
        public override bool IsRowCountSetter
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Every read checks the base list. With two or more tables it throws an internal exception
        /// whose message starts with the count, for example 2 followed by handler text. With zero
        /// or one table the list is returned. Reads made in GetDisplayName, Trace and the
        /// constructor all go through this check.
        /// </summary>
        public override TableCollection Tables
        {
            get
            {
                if (base.Tables.Count > 1)
                {
                    throw new CodeFluentInternalException(base.Tables.Count + global::SytaRa.License.Handler.GetValue<string>(2462, Assembly.GetExecutingAssembly()));
                }

                return base.Tables;
            }
        }

        /// <summary>
        /// Creates an empty delete under parent, with no table, joins or where.
        /// </summary>
        public override ProcedureStatement CreateNew(ProcedureStatement parent)
        {
            if (null == parent)
            {
                throw new ArgumentNullException("parent");
            }

            return new ProcedureDeleteStatement(parent);
        }

        public override ProcedureStatement CreateNew(View view)
        {
            if (null == view)
            {
                throw new ArgumentNullException("view");
            }

            return new ProcedureDeleteStatement(view);
        }

        /// <summary>
        /// Writes the padding and a handler-supplied leading string. Then, when a table exists, it
        /// writes that table, its joins at the same indent and the where text rendered at indent 0.
        /// </summary>
        public override string GetDisplayName(int indent)
        {
            StringBuilder sb = new StringBuilder(new string((char)global::SytaRa.License.Handler.GetValue<int>(775, Assembly.GetExecutingAssembly()), indent));
            sb.Append(global::SytaRa.License.Handler.GetValue<string>(3386, Assembly.GetExecutingAssembly()));

            // With no table, a placeholder is written and the joins and where are not shown.
            if (this.Tables.Count == 0)
            {
                sb.Append(global::SytaRa.License.Handler.GetValue<string>(839, Assembly.GetExecutingAssembly()));
            }
            else
            {
                sb.Append(this.Tables[0].DisplayName);
                this.AddJoins(indent, this.Tables[0], sb);

                if (null != this.Where)
                {
                    sb.Append(global::SytaRa.License.Handler.GetValue<string>(132, Assembly.GetExecutingAssembly()));
                    sb.Append(this.Where.GetDisplayName(0));
                }
            }

            sb.Append(Environment.NewLine);

            return sb.ToString();
        }

        /// <summary>
        /// Writes a header line, then the table count and names, the join count and each join's
        /// trace, and the where trace if Where is set. Each nested level raises Indent and lowers
        /// it afterwards.
        /// </summary>
        public override void Trace(IndentedTextWriter writer)
        {
            writer.WriteLine(global::SytaRa.License.Handler.GetValue<string>(2100, Assembly.GetExecutingAssembly()));

            writer.Indent++;

            writer.WriteLine(global::SytaRa.License.Handler.GetValue<string>(2043, Assembly.GetExecutingAssembly()) + this.Tables.Count);

            foreach (Table table in this.Tables)
            {
                writer.Indent++;
                writer.WriteLine(table.DisplayName);
                writer.Indent--;
            }

            // With no joins this still writes the label followed by 0.
            writer.WriteLine(global::SytaRa.License.Handler.GetValue<string>(905, Assembly.GetExecutingAssembly()) + this.Joins.Count);

            foreach (ProcedureJoinStatement join in this.Joins)
            {
                writer.Indent++;
                join.Trace(writer);
                writer.Indent--;
            }

            if (null != this.Where)
            {
                writer.WriteLine(global::SytaRa.License.Handler.GetValue<string>(2244, Assembly.GetExecutingAssembly()));
                writer.Indent++;
                this.Where.Trace(writer);
                writer.Indent--;
            }

            writer.Indent--;
        }

        #endregion
    }
}
