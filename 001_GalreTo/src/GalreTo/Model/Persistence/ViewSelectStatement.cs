/*
 * A select statement bound to a single view, with factory overrides that create new statements of
 * the same type from a parent statement or a view and reject null arguments.
 */
using System;
using System.Collections.Generic;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Represents a SELECT procedure statement referencing a single view.
    /// </summary>
    public class ViewSelectStatement : ProcedureSelectStatement
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewSelectStatement"/> class.
        /// </summary>
        /// <param name="view">View.</param>
        public ViewSelectStatement(View view) : base(view)
        {
        }

        public ViewSelectStatement(ProcedureStatement parent) : base(parent)
        {
        }

        public override ProcedureStatement CreateNew(ProcedureStatement parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }

            return new ViewSelectStatement(parent);
        }

        public override ProcedureStatement CreateNew(View view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            return new ViewSelectStatement(view);
        }

        protected override DistinctDictionary<Table> GetNeededTables()
        {
            DistinctDictionary<Table> tables = base.GetNeededTables();

            // The statement's own View is dropped from the tables the base class reports as
            // needed, leaving only the other tables it depends on.
            tables.Remove(View);

            return tables;
        }
    }
}
