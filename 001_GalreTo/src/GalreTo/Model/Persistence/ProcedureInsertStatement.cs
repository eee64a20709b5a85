/*
 * Models an insert into a table within a procedure statement tree, with its column and value pairs
 * held as a collection of set statements owned by this node. It reports itself as setting both the
 * error state and the row count, and only parent-based construction is supported. Copying,
 * visiting and display text each combine the base's handling with the Set list. The display text
 * prints the left sides of the pairs as the column list and then the right sides as the values, in
 * the same order.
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
    public class ProcedureInsertStatement : ProcedureStatement
    {
        private Table table;
        /// <summary>
        /// Created by the private constructor that every construction path goes through, so it is
        /// non-null from the start; CopyTo later replaces it with a clone.
        /// </summary>
        private ProcedureStatementCollection set;
        private ProcedureInsertStatement(ProcedureStatement parent)
            : base(parent)
        {
            this.Set = new ProcedureStatementCollection(this);
        }

        public ProcedureInsertStatement(ProcedureStatement parent, Table table)
            : this(parent)
        {
            this.Table = table;
        }

        /// <summary>
        /// Both flags are fixed at true for every insert, whatever the table or the Set contents.
        /// </summary>
        public override bool IsErrorSetter
        {
            get
            {
                return true;
            }
        }

        public override bool IsRowCountSetter
        {
            get
            {
                return true;
            }
        }

        public override ProcedureStatement CreateNew(ProcedureStatement parent)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            return new ProcedureInsertStatement(parent);
        }

        /// <summary>
        /// View-based inserts are not supported: after the null check this always throws
        /// NotSupportedException, so callers must use the parent overload.
        /// </summary>
        public override ProcedureStatement CreateNew(View view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }
            throw new NotSupportedException();
        }

        public override void CopyTo(ProcedureStatement parent, bool deep)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));
            }
            base.CopyTo(parent, deep);
            // The target must be a ProcedureInsertStatement. Table is assigned directly rather
            // than cloned, while the Set list is cloned with the given deep flag.
            var providerInsertStatement = (ProcedureInsertStatement)parent;
            providerInsertStatement.Table = this.Table;
            providerInsertStatement.Set = this.Set.Clone(parent, deep);
        }

        public override void Visit<T>(Action<T> action)
        {
            base.Visit<T>(action);
            // Set items are visited after the base; the Table is not visited.
            this.Set.Visit<T>(action);
        }

        public override bool Visit<T>(Predicate<T> action)
        {
            if (!base.Visit<T>(action))
            {
                return false;
            }
            // Short-circuits, so Set is skipped once the base returns false.
            return this.Set.Visit<T>(action);
        }

        [Category("Persistence")]
        [ModelLevel(ModelLevel.Table)]
        [DisplayName("Table")]
        public Table Table
        {
            get
            {
                return this.table;
            }
            set
            {
                this.table = value;
            }
        }

        public ProcedureStatementCollection Set
        {
            get
            {
                return this.set;
            }
            private set
            {
                this.set = value;
            }
        }

        public override string GetDisplayName(int indent)
        {
            string value = new string((char)Handler.GetValue<int>(775, Assembly.GetExecutingAssembly()), indent);
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(value);
            stringBuilder.Append(Handler.GetValue<string>(2931, Assembly.GetExecutingAssembly()));
            // Table must be set by this point, because the CreateNew path leaves it null until
            // CopyTo assigns it.
            stringBuilder.Append(this.Table.Name);
            stringBuilder.Append(Handler.GetValue<string>(3212, Assembly.GetExecutingAssembly()));
            stringBuilder.Append(Environment.NewLine);
            int num = 0;
            // Each item is cast to ProcedureSetStatement, so any other statement type in Set
            // throws InvalidCastException. This loop prints the left sides; with pairs x=1 and y=2
            // it emits x, then the separator and a line break, then y.
            foreach (ProcedureSetStatement providerSetStatement in this.Set)
            {
                if (num > 0)
                {
                    stringBuilder.Append(Handler.GetValue<string>(1597, Assembly.GetExecutingAssembly()));
                    stringBuilder.Append(Environment.NewLine);
                }
                num++;
                stringBuilder.Append(value);
                stringBuilder.Append(" ");
                stringBuilder.Append(providerSetStatement.LeftExpression.GetDisplayName(0));
            }
            stringBuilder.Append(Handler.GetValue<string>(3114, Assembly.GetExecutingAssembly()));
            stringBuilder.Append(Environment.NewLine);
            stringBuilder.Append(value);
            stringBuilder.Append(Handler.GetValue<string>(2448, Assembly.GetExecutingAssembly()));
            stringBuilder.Append(Environment.NewLine);
            num = 0;
            // The second pass walks the same list for the right sides, so each value lines up by
            // position with its column above.
            foreach (ProcedureSetStatement providerSetStatement2 in this.Set)
            {
                if (num > 0)
                {
                    stringBuilder.Append(Handler.GetValue<string>(1597, Assembly.GetExecutingAssembly()));
                    stringBuilder.Append(Environment.NewLine);
                }
                num++;
                stringBuilder.Append(value);
                stringBuilder.Append(" ");
                stringBuilder.Append(providerSetStatement2.RightExpression.GetDisplayName(0));
            }
            stringBuilder.Append(Handler.GetValue<string>(3114, Assembly.GetExecutingAssembly()));
            stringBuilder.Append(Environment.NewLine);
            return stringBuilder.ToString();
        }
    }
}
