/*
 * Models a counting query over a main table, with joins and an optional where condition handled by
 * the joins base class. The constructor that takes a table adds it as the first entry of Tables
 * after the base stores the where expression. GetDisplayName builds a single line from the first
 * table, its joins and the where text, or writes a placeholder when no table is set. Trace writes
 * an indented outline of the tables, joins and where clause and leaves the writer's indent as it
 * found it.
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
    /// Represent a SQL SELECT COUNT.
    /// </summary>
    public sealed class ProcedureCountStatement : ProcedureWithJoinsStatement
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">The parent (cannot be null).</param>
        public ProcedureCountStatement(ProcedureStatement parent) : base(parent)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="view">The view (cannot be null).</param>
        public ProcedureCountStatement(View view)
            : base(view)
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">The parent (cannot be null).</param>
        /// <param name="table">The table.</param>
        /// <param name="where">Where statement.</param>
        public ProcedureCountStatement(ProcedureStatement parent, Table table, ProcedureExpressionStatement where)
            : base(parent, where)
        {
            // A null table is rejected before anything is added. The base constructor has already
            // received the where expression.
            if (null == table)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(2209, Assembly.GetExecutingAssembly()));
            }

            // The table becomes the first entry, which GetDisplayName treats as the main table.
            this.Tables.Add(table);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Creates an empty count under parent, with no tables, joins or where.
        /// </summary>
        public override ProcedureStatement CreateNew(ProcedureStatement parent)
        {
            if (null == parent)
            {
                throw new ArgumentNullException("parent");
            }

            return new ProcedureCountStatement(parent);
        }

        /// <summary>
        /// Same as the parent overload, but the new statement is built from the view.
        /// </summary>
        public override ProcedureStatement CreateNew(View view)
        {
            if (null == view)
            {
                throw new ArgumentNullException("view");
            }

            return new ProcedureCountStatement(view);
        }

        /// <summary>
        /// Only the first table is shown, followed by its joins through AddJoins at the same
        /// indent. The where text is rendered at indent 0 after a handler-supplied string.
        /// </summary>
        public override string GetDisplayName(int indent)
        {
            StringBuilder sb = new StringBuilder(new string((char)global::SytaRa.License.Handler.GetValue<int>(775, Assembly.GetExecutingAssembly()), indent));
            sb.Append(global::SytaRa.License.Handler.GetValue<string>(840, Assembly.GetExecutingAssembly()));

            // With no table, a placeholder is written, and joins and where are skipped even when
            // they are set.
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
        /// Each Indent increase is matched by a decrease, so the writer ends at the indent it
        /// started with.
        /// </summary>
        public override void Trace(IndentedTextWriter writer)
        {
            writer.WriteLine(global::SytaRa.License.Handler.GetValue<string>(614, Assembly.GetExecutingAssembly()));

            writer.Indent++;

            // Writes a handler-supplied label followed by the table count, for example 2. Then
            // each table name is written one level deeper.
            writer.WriteLine(global::SytaRa.License.Handler.GetValue<string>(2043, Assembly.GetExecutingAssembly()) + this.Tables.Count);

            foreach (Table table in this.Tables)
            {
                writer.Indent++;
                writer.WriteLine(table.DisplayName);
                writer.Indent--;
            }

            writer.WriteLine(global::SytaRa.License.Handler.GetValue<string>(905, Assembly.GetExecutingAssembly()) + this.Joins.Count);

            foreach (ProcedureJoinStatement join in this.Joins)
            {
                writer.Indent++;
                join.Trace(writer);
                writer.Indent--;
            }

            // The where block appears only when Where is set, with the condition's own trace one
            // level deeper.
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
