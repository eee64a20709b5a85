/*
 * Models an IN test in a procedure expression tree: a left expression checked against a list of
 * expressions held in a collection owned by this node. The In operation and the left expression
 * are passed to the base, while the list is kept here. Copying, visiting, search-expression
 * detection and display text each combine the base's part with a pass over the list.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Text;
using GalreTo.Model.Common;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Design;
using SytaRa.License;
namespace GalreTo.Model.Persistence
{
    public class ProcedureInStatement : ProcedureExpressionStatement
    {
        /// <summary>
        /// The public constructors create it with this node as owner. The private constructors
        /// reached through CreateNew leave it null, so CopyTo or another assignment must supply a
        /// list before anything reads it.
        /// </summary>
        private ProcedureStatementCollection expressions;
        private ProcedureInStatement(ProcedureStatement parent)
            : base(parent)
        {
        }

        private ProcedureInStatement(View view) : base(view)
        {
        }

        public ProcedureInStatement(ProcedureStatement parent, ProcedureExpressionStatement leftExpression)
            : base(parent, ProcedureOperationType.In, leftExpression, null)
        {
            this.Expressions = new ProcedureStatementCollection(this);
        }

        public ProcedureInStatement(View view, ProcedureExpressionStatement leftExpression)
            : base(view, ProcedureOperationType.In, leftExpression, null)
        {
            this.Expressions = new ProcedureStatementCollection(this);
        }

        [DisplayName("Expressions")]
        [ModelLevel(ModelLevel.Table)]
        [Category("Persistence")]
        public ProcedureStatementCollection Expressions
        {
            get
            {
                return this.expressions;
            }
            private set
            {
                this.expressions = value;
            }
        }

        /// <summary>
        /// True if any listed expression is a search expression, and otherwise falls back to the
        /// base flag. The setter writes only the base flag, so setting false does not hide a listed
        /// search expression.
        /// </summary>
        public override bool IsSearchExpression
        {
            get
            {
                // Each item is cast to ProcedureExpressionStatement, so any other statement type
                // in the list throws InvalidCastException here.
                foreach (ProcedureExpressionStatement expression in this.Expressions)
                {
                    if (expression.IsSearchExpression)
                    {
                        return true;
                    }
                }
                return base.IsSearchExpression;
            }
            set
            {
                base.IsSearchExpression = value;
            }
        }

        /// <summary>
        /// This node's own Parameter wins, then the first listed expression that has one. With
        /// items [a, b] where only b has a parameter, b's is returned. The result is null when this
        /// is not a search expression or when no parameter is found.
        /// </summary>
        public override Parameter GetSearchExpressionParameter()
        {
            if (!this.IsSearchExpression)
            {
                return null;
            }
            if (this.Parameter != null)
            {
                return this.Parameter;
            }
            foreach (ProcedureExpressionStatement expression in this.Expressions)
            {
                if (expression.Parameter != null)
                {
                    return expression.Parameter;
                }
            }
            return null;
        }

        public override ProcedureStatement CreateNew(ProcedureStatement parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            return new ProcedureInStatement(parent);
        }

        public override ProcedureStatement CreateNew(View view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }
            return new ProcedureInStatement(view);
        }

        /// <summary>
        /// Like the if and insert copies, this clones the list with the deep value that was passed
        /// in.
        /// </summary>
        public override void CopyTo(ProcedureStatement parent, bool deep)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));
            }
            base.CopyTo(parent, deep);
            // The target must be a ProcedureInStatement; its list is replaced outright by the
            // clone, not merged.
            var providerInStatement = (ProcedureInStatement)parent;
            providerInStatement.Expressions = this.Expressions.Clone(parent, deep);
        }

        public override void Visit<T>(Action<T> action)
        {
            base.Visit<T>(action);
            // The base part is visited first, then every listed expression.
            this.Expressions.Visit<T>(action);
        }

        public override bool Visit<T>(Predicate<T> action)
        {
            if (!base.Visit<T>(action))
            {
                return false;
            }
            // Short-circuits, so the list is not visited once the base returns false.
            return this.Expressions.Visit<T>(action);
        }

        public override string GetDisplayName(int indent)
        {
            if (this.IsSearchExpression)
            {
                // Search expressions get the same text wrapped between two fixed strings from the
                // handler.
                return Handler.GetValue<string>(1241, Assembly.GetExecutingAssembly()) + this.BuildExpressionText() + Handler.GetValue<string>(3114, Assembly.GetExecutingAssembly());
            }
            return this.BuildExpressionText();
        }

        private string BuildExpressionText()
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (this.LeftExpression != null)
            {
                stringBuilder.Append(this.LeftExpression.DisplayName);
            }
            // The text is built from the left expression, a separator character, the operation's
            // enum name, an opening string, the list items and a closing character.
            stringBuilder.Append((char)Handler.GetValue<int>(775, Assembly.GetExecutingAssembly()));
            stringBuilder.Append(this.Operation.ToString());
            stringBuilder.Append(Handler.GetValue<string>(2896, Assembly.GetExecutingAssembly()));
            int num = 0;
            foreach (ProcedureStatement providerStatement in this.Expressions)
            {
                // The separator goes only before the second and later items; three items get it
                // twice and an empty list prints nothing between the brackets.
                if (num > 0)
                {
                    stringBuilder.Append(Handler.GetValue<string>(1048, Assembly.GetExecutingAssembly()));
                }
                num++;
                stringBuilder.Append(providerStatement.DisplayName);
            }
            stringBuilder.Append((char)Handler.GetValue<int>(1336, Assembly.GetExecutingAssembly()));
            return stringBuilder.ToString();
        }
    }
}
