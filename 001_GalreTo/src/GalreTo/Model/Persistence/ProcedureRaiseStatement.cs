using System;
using System.ComponentModel;
using GalreTo.Model.Common.Design;

namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Represents a raise statement.
    /// </summary>
    public class ProcedureRaiseStatement : ProcedureStatement
    {
        private ProcedureRaiseType _raise;

        /// <summary>
        /// Private constructors leave Raise at the default value of ProcedureRaiseType; they back
        /// CreateNew, and CopyTo sets the value afterwards.
        /// </summary>
        ProcedureRaiseStatement(ProcedureStatement parent)
            : base(parent)
        {
        }

        ProcedureRaiseStatement(View view)
            : base(view)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureRaiseStatement"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="raise">The raise.</param>
        public ProcedureRaiseStatement(ProcedureStatement parent, ProcedureRaiseType raise)
            : base(parent)
        {
            this.Raise = raise;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureRaiseStatement"/> class.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="raise">The raise.</param>
        public ProcedureRaiseStatement(View view, ProcedureRaiseType raise)
            : base(view)
        {
            this.Raise = raise;
        }

        /// <summary>
        /// Gets or sets the raise type.
        /// </summary>
        /// <value>The raise type.</value>
        [ModelLevel(ModelLevel.Default)]
        [DisplayName("Raise Type")]
        [Category("Persistence")]
        public ProcedureRaiseType Raise
        {
            get
            {
                return this._raise;
            }
            set
            {
                this._raise = value;
            }
        }
        
        /// <summary>
        /// Makes an empty statement of the same kind under the given parent, presumably for CopyTo
        /// to fill.
        /// </summary>
        public override ProcedureStatement CreateNew(ProcedureStatement parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            return new ProcedureRaiseStatement(parent);
        }

        public override ProcedureStatement CreateNew(View view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }
            return new ProcedureRaiseStatement(view);
        }

        /// <summary>
        /// Copies the current instance of the <see cref="ModelObject"/> to the specified parent.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="deep">True to copy all childs too.</param>
        public override void CopyTo(ProcedureStatement parent, bool deep)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            base.CopyTo(parent, deep);
            // The target is cast to ProcedureRaiseStatement, so passing any other statement type
            // throws InvalidCastException after base.CopyTo has already run.
            ProcedureRaiseStatement raiseStatement = (ProcedureRaiseStatement)parent;
            raiseStatement.Raise = this.Raise;
        }

        /// <summary>
        /// Creates the rollback raise.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="raise">The raise.</param>
        /// <returns></returns>
        public static ProcedureBlockStatement CreateRollbackAndRaise(ProcedureStatement parent, ProcedureRaiseType raise)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            // Returns a block holding a rollback followed by the raise. The order matters: a raise
            // placed first would be emitted before the rollback.
            ProcedureBlockStatement block = new ProcedureBlockStatement(parent);
            block.Statements.Add(new ProcedureTransactionStatement(block, ProcedureTransactionOperationType.Rollback, false));
            block.Statements.Add(new ProcedureRaiseStatement(block, raise));
            return block;
        }

        public override string GetDisplayName(int indent)
        {
            // Indents with the given number of spaces and ends with a newline, so lines can be
            // joined directly. For example, indent 2 gives "  RAISE " followed by the raise type
            // and a newline.
            return new string(' ', indent) + "RAISE " + this.Raise + System.Environment.NewLine;
        }
    }
}
