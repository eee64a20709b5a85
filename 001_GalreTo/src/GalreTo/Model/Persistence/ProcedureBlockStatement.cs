/*
 * Models a block that holds an ordered collection of child procedure statements and can join them
 * by a union kind. A block gets its owning Procedure directly, from a parent statement, or not at
 * all when it is built from a view or a null parent. The Statements collection belongs to the
 * block and is replaced only through CopyTo. Visiting, display text, tracing, store population and
 * copying all pass through the block to each child in collection order. CreateRollbackBlock builds
 * a block from the given statements and adds a rollback-if-error statement as the last child.
 */
namespace GalreTo.Model.Persistence
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Text;
    using GalreTo.Model.Common.Design;
    using System.CodeDom.Compiler;

    /// <summary>
    /// Represent a "begin(...)end" statement in a procedure.
    /// </summary>
    public class ProcedureBlockStatement : ProcedureStatement
    {
        #region Fields

        /// <summary>
        /// Owning procedure, set once during construction. It stays null for blocks built from a
        /// view or from a null parent.
        /// </summary>
        private readonly Procedure _procedure;
        /// <summary>
        /// Chooses the separator written between consecutive children in GetDisplayName and Trace.
        /// Values other than All and Distinct write no separator.
        /// </summary>
        private UnionType _unionType;
        /// <summary>
        /// Child statements in order. The setter is private, so only construction and CopyTo
        /// replace the whole collection.
        /// </summary>
        private ProcedureStatementCollection _statements;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">The parent (cannot be null).</param>
        public ProcedureBlockStatement(ProcedureStatement parent) : base(parent)
        {
            // Every constructor starts with UnionType.None, so children are simply concatenated
            // until the union kind is set.
            this.UnionType = UnionType.None;
            if (null != parent)
            {
                // The procedure comes from the parent statement, so a nested block reports the
                // same Procedure as its parent.
                this._procedure = parent.Procedure;
            }
            this.Statements = new ProcedureStatementCollection(this);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="view">The view (cannot be null).</param>
        public ProcedureBlockStatement(View view)
            : base(view)
        {
            this.UnionType = UnionType.None;
            // This constructor sets no procedure, so Procedure returns null for a block built from
            // a view.
            this.Statements = new ProcedureStatementCollection(this);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="procedure">The procedure.</param>
        public ProcedureBlockStatement(Procedure procedure) : base((ProcedureStatement)null)
        {
            this.UnionType = UnionType.None;
            // A null procedure is rejected here, while the parent-based constructor accepts a null
            // parent. The base receives a null parent statement.
            if (null == procedure)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(2610, Assembly.GetExecutingAssembly()));
            }
            this._procedure = procedure;
            this.Statements = new ProcedureStatementCollection(this);
        }

        /// <summary>
        /// Visit the instance by the specific class type recursivly.
        /// </summary>
        /// <typeparam name="T">The visited class type.</typeparam>
        /// <param name="action">The action to execute.</param>
        public override void Visit<T>(Action<T> action)
        {
            // Runs the base visit first and then visits the children in collection order.
            base.Visit<T>(action);
            this.Statements.Visit<T>(action);
        }

        /// <summary>
        /// Visit the instance by the specific class type recursivly.
        /// </summary>
        /// <typeparam name="T">The visited class type.</typeparam>
        /// <param name="action">The action to execute.</param>
        public override bool Visit<T>(Predicate<T> action)
        {
            // When the base visit returns false, the children are skipped and false is returned.
            // Otherwise the result is whatever the children's visit returns.
            if (!base.Visit<T>(action))
            {
                return false;
            }
            return this.Statements.Visit<T>(action);
        }

        #endregion

        #region Static methods

        /// <summary>
        /// Builds a block under parent that holds the given statements in order and then the
        /// rollback statement. A null parent or a null array throws. An empty array gives a block
        /// that holds only the rollback statement.
        /// </summary>
        public static ProcedureBlockStatement CreateRollbackBlock(ProcedureStatement parent, params ProcedureStatement[] statements)
        {
            if (null == parent)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));
            }
            if (null == statements)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(513, Assembly.GetExecutingAssembly()));
            }

            // The parent constructor copies parent's procedure into the new block.
            ProcedureBlockStatement res = new ProcedureBlockStatement(parent);
            foreach (ProcedureStatement statement in statements)
            {
                res.Statements.Add(statement);
            }

            // The rollback statement is created with the block itself as its parent and comes
            // after every supplied statement.
            res.Statements.Add(ProcedureIfStatement.CreateRollbackIfError(res));
            return res;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Appends each child's display text at the same indent. From the second child on, a
        /// separator line chosen by UnionType comes first. For three children with UnionType.All
        /// the output is child1, separator, child2, separator, child3. An empty block gives an
        /// empty string.
        /// </summary>
        public override string GetDisplayName(int indent)
        {
            int i = 0;
            StringBuilder sb = new StringBuilder();
            foreach (ProcedureStatement statement in this.Statements)
            {
                // i counts the children already written, so no separator comes before the first
                // child.
                if (i > 0)
                {
                    if (this.UnionType == UnionType.All)
                    {
                        sb.AppendLine(global::SytaRa.License.Handler.GetValue<string>(3278, Assembly.GetExecutingAssembly()));
                    }
                    else if (this.UnionType == UnionType.Distinct)
                    {
                        sb.AppendLine(global::SytaRa.License.Handler.GetValue<string>(3118, Assembly.GetExecutingAssembly()));
                    }
                }
                i++;
                sb.Append(statement.GetDisplayName(indent));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Merges the children's stores into the set that the base populated, so the block's Stores
        /// also cover its contents.
        /// </summary>
        protected override void PopulateStores()
        {
            base.PopulateStores();
            this.Stores.Merge(this.Statements);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the union type (e.g: a SELECT can be composed of several UNION's).
        /// </summary>
        /// <value>The union type.</value>
        [ModelLevel(ModelLevel.EditAndViewing)]
        [DisplayName("Union Type")]
        [Category("Persistence")]
        public UnionType UnionType
        {
            get
            {
                return this._unionType;
            }
            set
            {
                this._unionType = value;
            }
        }

        /// <summary>
        /// Gets the parent procedure.
        /// </summary>
        public override Procedure Procedure
        {
            get
            {
                return this._procedure;
            }
        }

        /// <summary>
        /// Callers add children through this collection. Only construction and CopyTo swap in a new
        /// collection.
        /// </summary>
        [ModelLevel(ModelLevel.EditOnly)]
        [DisplayName("Statements")]
        [Category("Persistence")]
        public ProcedureStatementCollection Statements
        {
            get
            {
                return this._statements;
            }
            private set
            {
                this._statements = value;
            }
        }

        #endregion

        /// <summary>
        /// Creates an empty block under parent with no children and no union. It does not copy this
        /// block.
        /// </summary>
        public override ProcedureStatement CreateNew(ProcedureStatement parent)
        {
            if (null == parent)
            {
                throw new ArgumentNullException("parent");
            }

            return new ProcedureBlockStatement(parent);
        }

        public override ProcedureStatement CreateNew(View view)
        {
            if (null == view)
            {
                throw new ArgumentNullException("view");
            }

            return new ProcedureBlockStatement(view);
        }

        /// <summary>
        /// Treats the statement passed as parent as the copy target. The target is cast to
        /// ProcedureBlockStatement, so any other type throws InvalidCastException.
        /// </summary>
        public override void CopyTo(ProcedureStatement parent, bool deep)
        {
            if (null == parent)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));
            }

            base.CopyTo(parent, deep);

            ProcedureBlockStatement next = (ProcedureBlockStatement)parent;
            // Replaces the target's children with a clone of this collection, owned by the target
            // and copied deeply or shallowly as deep says.
            next.Statements = this.Statements.Clone(parent, deep);
            next.UnionType = this.UnionType;
        }

        /// <summary>
        /// Uses the same separator rule as GetDisplayName, but writes the separators as lines
        /// through the writer and lets each child trace itself.
        /// </summary>
        public override void Trace(IndentedTextWriter writer)
        {
            int i = 0;
            foreach (ProcedureStatement statement in this.Statements)
            {
                if (i > 0)
                {
                    if (this.UnionType == UnionType.All)
                    {
                        writer.WriteLine(global::SytaRa.License.Handler.GetValue<string>(3278, Assembly.GetExecutingAssembly()));
                    }
                    else if (this.UnionType == UnionType.Distinct)
                    {
                        writer.WriteLine(global::SytaRa.License.Handler.GetValue<string>(3118, Assembly.GetExecutingAssembly()));
                    }
                }
                i++;
                statement.Trace(writer);
            }
        }
    }
}
