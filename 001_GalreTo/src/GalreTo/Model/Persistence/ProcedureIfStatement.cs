/*
 * Models a conditional branch in a procedure statement tree: an optional condition, a required
 * true branch and an optional false branch. The public constructors attach both branches to this
 * node as their parent, starting from either a parent statement or a view. The static factories
 * build common branches, such as a rollback when an error test holds or a caller-supplied action
 * when a row-count test holds. CopyTo, PopulateStores, both Visit overloads and GetDisplayName
 * each handle the same three children and skip whichever is null, so a new child slot stays
 * consistent only if it is added to every one of them.
 */
using System;
using System.Reflection;
using System.Text;
using GalreTo.Model.Common;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System.ComponentModel;
using GalreTo.Model.Common.Design;
using SytaRa.License;
namespace GalreTo.Model.Persistence
{
    public class ProcedureIfStatement : ProcedureStatement
    {
        private ProcedureConditionStatement conditionStatement;
        /// <summary>
        /// Required by the public constructors, which throw if it is null, although the setter
        /// accepts null and every method below checks for it.
        /// </summary>
        private ProcedureStatement trueStatement;
        private ProcedureStatement falseStatement;
        /// <summary>
        /// Convenience overload with no false branch; it chains to the four-argument parent
        /// constructor.
        /// </summary>
        public ProcedureIfStatement(ProcedureStatement parent, ProcedureConditionStatement condition, ProcedureStatement trueStatement)
            : this(parent, condition, trueStatement, null)
        {
        }

        /// <summary>
        /// Bare constructors reached through CreateNew; they leave all three children null until a
        /// caller or CopyTo assigns them.
        /// </summary>
        private ProcedureIfStatement(ProcedureStatement parent)
            : base(parent)
        {
        }

        private ProcedureIfStatement(View view) : base(view)
        {
        }

        public ProcedureIfStatement(View view, ProcedureConditionStatement condition, ProcedureStatement trueStatement)
            : this(view, condition, trueStatement, null)
        {
        }

        public ProcedureIfStatement(ProcedureStatement parent, ProcedureConditionStatement conditionStatement, ProcedureStatement trueStatement, ProcedureStatement falseStatement)
            : base(parent)
        {
            // Checked first, so the exception is thrown before any child's Parent is changed.
            if (trueStatement == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(2047, Assembly.GetExecutingAssembly()));
            }
            this.ConditionStatement = conditionStatement;
            this.TrueStatement = trueStatement;
            // Only the two branches are re-parented to this node; the condition statement keeps
            // whatever parent it was built with.
            this.TrueStatement.Parent = this;
            this.FalseStatement = falseStatement;
            if (this.FalseStatement != null)
            {
                this.FalseStatement.Parent = this;
            }
        }

        /// <summary>
        /// Same steps as the parent-based constructor, but the node is rooted at a view instead of
        /// a parent statement.
        /// </summary>
        public ProcedureIfStatement(View view, ProcedureConditionStatement conditionStatement, ProcedureStatement trueStatement, ProcedureStatement falseStatement)
            : base(view)
        {
            if (trueStatement == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(2047, Assembly.GetExecutingAssembly()));
            }
            this.ConditionStatement = conditionStatement;
            this.TrueStatement = trueStatement;
            this.TrueStatement.Parent = this;
            this.FalseStatement = falseStatement;
            if (this.FalseStatement != null)
            {
                this.FalseStatement.Parent = this;
            }
        }

        /// <summary>
        /// Returns an empty if-node under the given parent, with no condition or branches.
        /// </summary>
        public override ProcedureStatement CreateNew(ProcedureStatement parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            return new ProcedureIfStatement(parent);
        }

        public override ProcedureStatement CreateNew(View view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }
            return new ProcedureIfStatement(view);
        }

        /// <summary>
        /// The target must itself be a ProcedureIfStatement, or the cast below throws
        /// InvalidCastException. Each non-null child is cloned with the same deep flag and with the
        /// target as the clone's parent. A child that is null here leaves the target's existing
        /// value untouched rather than clearing it.
        /// </summary>
        public override void CopyTo(ProcedureStatement parent, bool deep)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));
            }
            base.CopyTo(parent, deep);
            var providerIfStatement = (ProcedureIfStatement)parent;
            if (this.ConditionStatement != null)
            {
                providerIfStatement.ConditionStatement = (ProcedureConditionStatement)this.ConditionStatement.Clone(parent, deep);
            }
            if (this.FalseStatement != null)
            {
                providerIfStatement.FalseStatement = this.FalseStatement.Clone(parent, deep);
            }
            if (this.TrueStatement != null)
            {
                providerIfStatement.TrueStatement = this.TrueStatement.Clone(parent, deep);
            }
        }

        /// <summary>
        /// The condition comes from ProcedureConditionStatement.CreateIsNull on the parameter, and
        /// the true branch comes from ProcedureSelectStatement.CreateLastWriteUserSet on the same
        /// parameter. There is no false branch.
        /// </summary>
        public static ProcedureIfStatement CreateLastWriteUserCheck(ProcedureStatement parent, Parameter trackLastWriteUserParameter)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));
            }
            return new ProcedureIfStatement(parent, ProcedureConditionStatement.CreateIsNull(parent, trackLastWriteUserParameter), ProcedureSelectStatement.CreateLastWriteUserSet(parent, trackLastWriteUserParameter));
        }

        /// <summary>
        /// Pairs the condition from CreateErrorTest with a Rollback transaction statement as the
        /// true branch, with no false branch.
        /// </summary>
        public static ProcedureIfStatement CreateRollbackIfError(ProcedureStatement parent)
        {
            return new ProcedureIfStatement(parent, ProcedureConditionStatement.CreateErrorTest(parent), new ProcedureTransactionStatement(parent, ProcedureTransactionOperationType.Rollback));
        }

        public static ProcedureIfStatement CreateRowCountIfZero(ProcedureStatement parent, ProcedureStatement trueStatement)
        {
            return CreateRowCountIfZero(parent, trueStatement, null);
        }

        /// <summary>
        /// Both overloads share the condition from CreateRowCountTest. trueStatement must be
        /// non-null or the constructor throws ArgumentNullException, while falseStatement may be
        /// null.
        /// </summary>
        public static ProcedureIfStatement CreateRowCountIfZero(ProcedureStatement parent, ProcedureStatement trueStatement, ProcedureStatement falseStatement)
        {
            return new ProcedureIfStatement(parent, ProcedureConditionStatement.CreateRowCountTest(parent), trueStatement, falseStatement);
        }

        /// <summary>
        /// After the base collection, the stores of each non-null child are merged in, so this
        /// node's Stores combine its own with those of the condition and both branches.
        /// </summary>
        protected override void PopulateStores()
        {
            base.PopulateStores();
            if (this.ConditionStatement != null)
            {
                this.Stores.Merge(this.ConditionStatement);
            }
            if (this.TrueStatement != null)
            {
                this.Stores.Merge(this.TrueStatement);
            }
            if (this.FalseStatement != null)
            {
                this.Stores.Merge(this.FalseStatement);
            }
        }

        [Category("Persistence")]
        [ModelLevel(ModelLevel.Table)]
        [DisplayName("Condition Statement")]
        public ProcedureConditionStatement ConditionStatement
        {
            get
            {
                return this.conditionStatement;
            }
            set
            {
                this.conditionStatement = value;
            }
        }

        [DisplayName("True Statement")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Table)]
        public ProcedureStatement TrueStatement
        {
            get
            {
                return this.trueStatement;
            }
            set
            {
                this.trueStatement = value;
            }
        }

        [Category("Persistence")]
        [ModelLevel(ModelLevel.Table)]
        [DisplayName("False Statement")]
        public ProcedureStatement FalseStatement
        {
            get
            {
                return this.falseStatement;
            }
            set
            {
                this.falseStatement = value;
            }
        }

        /// <summary>
        /// The order is the base first, then the true branch, the false branch and lastly the
        /// condition.
        /// </summary>
        public override void Visit<T>(Action<T> action)
        {
            base.Visit<T>(action);
            if (this.TrueStatement != null)
            {
                this.TrueStatement.Visit<T>(action);
            }
            if (this.FalseStatement != null)
            {
                this.FalseStatement.Visit<T>(action);
            }
            if (this.ConditionStatement != null)
            {
                this.ConditionStatement.Visit<T>(action);
            }
        }

        /// <summary>
        /// Stops at the first part whose visit returns false and reports false, so later children
        /// are not visited. The result is true only when every non-null part returns true.
        /// </summary>
        public override bool Visit<T>(Predicate<T> action)
        {
            if (!base.Visit<T>(action))
            {
                return false;
            }
            if (this.TrueStatement != null && !this.TrueStatement.Visit<T>(action))
            {
                return false;
            }
            if (this.FalseStatement != null && !this.FalseStatement.Visit<T>(action))
            {
                return false;
            }
            if (this.ConditionStatement != null && !this.ConditionStatement.Visit<T>(action))
            {
                return false;
            }
            return true;
        }

        public override string GetDisplayName(int indent)
        {
            // Indent prefix: the handler's character repeated indent times. Indent 0 gives an
            // empty prefix and indent 2 gives two copies.
            string value = new string((char)Handler.GetValue<int>(775, Assembly.GetExecutingAssembly()), indent);
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(value);
            stringBuilder.Append(Handler.GetValue<string>(231, Assembly.GetExecutingAssembly()));
            if (this.ConditionStatement != null)
            {
                // The condition is rendered at indent 0 so that it continues the keyword's line
                // instead of starting a new indented one.
                stringBuilder.Append(this.ConditionStatement.GetDisplayName(0));
            }
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(value);
            stringBuilder.Append(Handler.GetValue<string>(126, Assembly.GetExecutingAssembly()));
            stringBuilder.Append(Environment.NewLine);
            if (this.TrueStatement != null)
            {
                // Branch bodies go one level deeper; for example, indent 1 here renders the true
                // branch with a two-character prefix.
                stringBuilder.Append(this.TrueStatement.GetDisplayName(indent + 1));
            }
            stringBuilder.Append(value);
            stringBuilder.Append(Handler.GetValue<string>(1623, Assembly.GetExecutingAssembly()));
            stringBuilder.Append(Environment.NewLine);
            if (this.FalseStatement != null)
            {
                // The else section is left out when the false branch is a ProcedureBlockStatement
                // with zero statements, so an empty block prints as if there were no false branch.
                // Any other non-null false statement is printed between its own opening and
                // closing lines.
                var providerBlockStatement = this.FalseStatement as ProcedureBlockStatement;
                if (providerBlockStatement == null || providerBlockStatement.Statements.Count > 0)
                {
                    stringBuilder.Append(value);
                    stringBuilder.Append(Handler.GetValue<string>(2382, Assembly.GetExecutingAssembly()));
                    stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append(value);
                    stringBuilder.Append(Handler.GetValue<string>(126, Assembly.GetExecutingAssembly()));
                    stringBuilder.Append(Environment.NewLine);
                    stringBuilder.Append(this.FalseStatement.GetDisplayName(indent + 1));
                    stringBuilder.Append(value);
                    stringBuilder.Append(Handler.GetValue<string>(1623, Assembly.GetExecutingAssembly()));
                    stringBuilder.Append(Environment.NewLine);
                }
            }
            return stringBuilder.ToString();
        }
    }
}
