using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;
using SytaRa.License;

namespace GalreTo.Model.Persistence
{
    /// <summary>Represents a procedure statement collection.</summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    [DebuggerDisplay("{ToString(\"Item[]\", null)}")]
    public class ProcedureStatementCollection : SortableBindingList<ProcedureStatement>
    {
        /// <summary>
        /// Stays null when the collection is built from a view, so InsertItem then gives inserted
        /// statements a null parent.
        /// </summary>
        private readonly ProcedureStatement _parentStatement;
        private readonly ProcedureSelectStatement _selectStatement;
        private readonly ProcedureUpdateStatement _updateStatement;

        /// <summary>
        /// Both typed fields are cached once here because InsertItem checks them on every insert.
        /// </summary>
        internal ProcedureStatementCollection(ProcedureStatement statement)
        {
            if (statement == null)
                throw new ArgumentNullException(Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));

            _parentStatement = statement;
            _selectStatement = _parentStatement as ProcedureSelectStatement;
            _updateStatement = _parentStatement as ProcedureUpdateStatement;
        }

        internal ProcedureStatementCollection(View view)
        {
            if (view == null)
                throw new ArgumentNullException(Handler.GetValue<string>(1202, Assembly.GetExecutingAssembly()));

            // _parentStatement is never assigned in this constructor, so both casts yield null and
            // no duplicate or set-statement checks apply.
            _selectStatement = _parentStatement as ProcedureSelectStatement;
            _updateStatement = _parentStatement as ProcedureUpdateStatement;
        }

        /// <summary>Clones the current collection.</summary>
        /// <param name="parent">The parent procedure statement.</param>
        /// <param name="deep">A boolean value indicating whether the add statement must be cloned or not: true to clone the add statement, false otherwise.</param>
        /// <returns>The new procedure statement collection</returns>
        public ProcedureStatementCollection Clone(ProcedureStatement parent, bool deep)
        {
            if (parent == null)
                throw new ArgumentNullException(Handler.GetValue<string>(1867, Assembly.GetExecutingAssembly()));

            // The new collection is bound to the new parent, so every cloned statement is
            // re-parented to it rather than to this collection's owner.
            ProcedureStatementCollection result = new ProcedureStatementCollection(parent);

            foreach (ProcedureStatement sub in this)
            {
                // Each child is cloned with the same parent and depth, so a deep clone recurses
                // through the whole statement tree.
                result.Add(sub.Clone(parent, deep));
            }

            return result;
        }

        /// <summary>Visits and executes the specified action.</summary>
        /// <typeparam name="T">The procedure statement type.</typeparam>
        /// <param name="action">The action to execute.</param>
        public virtual void Visit<T>(Action<T> action) where T : ProcedureStatement
        {
            foreach (ProcedureStatement statement in this)
            {
                statement.Visit<T>(action);
            }
        }

        /// <summary>Visits and executes the specified action unless the specified action returns false.</summary>
        /// <typeparam name="T">The procedure statement type.</typeparam>
        /// <param name="action">The action to execute.</param>
        /// <returns>True unless the method must stop visiting, False otherwise.</returns>
        public virtual bool Visit<T>(Predicate<T> action) where T : ProcedureStatement
        {
            foreach (ProcedureStatement statement in this)
            {
                // Stops at the first child whose visit returns false and reports false upward, so
                // later siblings are not visited.
                if (!statement.Visit<T>(action))
                    return false;
            }

            return true;
        }

        /// <summary>Removes the row at the specified index.</summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        protected override void RemoveItem(int index)
        {
            // The parent link is cleared before removal so the detached statement no longer refers
            // to its former owner.
            ProcedureStatement statement = this[index];
            statement.Parent = null;
            base.RemoveItem(index);
        }

        /// <summary>Inserts an item into the collection at the specified index.</summary>
        /// <param name="index">The zero-based index at which item should be inserted.</param>
        /// <param name="statement">The object to insert.</param>
        protected override void InsertItem(int index, ProcedureStatement statement)
        {
            // duplicate
            if (_selectStatement != null || _updateStatement != null)
            {
                // Only statements before the first join are compared; anything from the first join
                // on is never checked as a duplicate.
                foreach (ProcedureStatement sub in this)
                {
                    if (sub is ProcedureJoinStatement)
                        break;

                    // A name that matches ignoring case drops the new statement silently, with no
                    // exception and no ListChanged event.
                    if (String.Compare(statement.DisplayName, sub.DisplayName, true, CultureInfo.CurrentCulture) == 0)
                    {
                        // Returning here also skips the set-statement check and the join
                        // validation below.
                        return;
                    }
                }
            }

            // must have left and right expression
            if (_updateStatement != null)
            {
                // In an update, a set statement with a missing side throws instead of being added.
                ProcedureSetStatement sset = statement as ProcedureSetStatement;

                if (sset != null)
                {
                    if (sset.LeftExpression == null)
                        throw new ArgumentException(null, Handler.GetValue<string>(340, Assembly.GetExecutingAssembly()));

                    if (sset.RightExpression == null)
                        throw new ArgumentException(null, Handler.GetValue<string>(340, Assembly.GetExecutingAssembly()));
                }
            }

            // Join validation runs last, after the duplicate and set checks, so a rejected
            // duplicate never reaches it.
            Validate(statement as ProcedureJoinStatement);

            // The parent is assigned before the base insert raises ListChanged, so handlers
            // already see the owner.
            statement.Parent = _parentStatement;

            base.InsertItem(index, statement);
        }

        private void Validate(ProcedureJoinStatement join)
        {
            if (join == null)
                return;

            // Joins are only validated when the owner keeps a table list; other owners accept any
            // join.
            ProcedureWithJoinsStatement parent = _parentStatement as ProcedureWithJoinsStatement;

            if (parent == null)
                return;

            // A join is accepted if either its table key or its referenced table name resolves in
            // the owner's tables.
            if (parent.Tables[join.Table.Key] == null && parent.Tables[join.ReferencedTable.Name] == null)
                throw new CodeFluentException(Strings.GetString("ProcedureJoinCannotResolveTable", Handler.GetValue<string>(1290, Assembly.GetExecutingAssembly()), join.DisplayName, parent.DisplayName));
        }

        /// <summary>Enumerates as specific statement.</summary>
        /// <typeparam name="T">The statement type.</typeparam>
        /// <returns>A enumeration of the specified statement.</returns>
        public IEnumerable<T> EnumerateAs<T>() where T : ProcedureStatement
        {
            foreach (ProcedureStatement sub in this)
            {
                // Uses the runtime type, so subclasses of T are returned too; the order follows
                // the list.
                if (typeof(T).IsAssignableFrom(sub.GetType()))
                    yield return (T)sub;
            }
        }

        /// <summary>Raises the ListChanged event.</summary>
        /// <param name="e">A ListChangedEventArgs that contains the event data.</param>
        protected override void OnListChanged(ListChangedEventArgs e)
        {
            // Any change invalidates the owner's cached display name; clearing it makes it rebuild
            // from the new contents.
            base.OnListChanged(e);

            // set the display name to null
            if (_parentStatement != null)
            {
                _parentStatement.DisplayName = null;
            }
        }
    }
}
