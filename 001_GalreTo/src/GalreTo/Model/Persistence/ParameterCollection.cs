/*
 * Holds a sortable, keyed collection of Parameter objects that belong to a Procedure, and answers
 * lookups by column, table and method parameter. Inserting an item stamps it with the owning
 * procedure. When indexing is on, insertion also files the item into a sub-collection for its
 * method parameter's name. Sub-collections and empty copies are built with no procedure and no
 * index, so adding to them never reassigns a parameter's owner.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using GalreTo.Runtime;
using System.Xml.Serialization;
using GalreTo.Runtime.Design;
using System.ComponentModel;
using GalreTo.Runtime.Utilities;
using System.Diagnostics;
using GalreTo.Model.Code;

namespace GalreTo.Model.Persistence
{
    [DebuggerDisplay("{ToString(\"Item[]\", null)}")]
    [TypeConverter( typeof(CollectionTypeConverter) )]
    public class ParameterCollection : SortableBindingCollection<Parameter, string>, INameSet
    {
        private readonly Procedure _procedure;
        /// <summary>
        /// Maps a method parameter name to the parameters bound to it. It is null when indexing is
        /// disabled, and GetParameters then always returns an empty collection.
        /// </summary>
        private readonly Dictionary<string, ParameterCollection> _parametersByMethodParameter;

        internal ParameterCollection(Procedure procedure)
            : this(procedure, true)
        {
        }

        internal ParameterCollection(Procedure procedure, bool indexByMethodParameter)
        {
            this._procedure = procedure;
            if (indexByMethodParameter)
            {
                // Keys compare case-insensitively under the current culture, so parameters for
                // "Id" and "ID" land in one bucket.
                this._parametersByMethodParameter = new Dictionary<string, ParameterCollection>(StringComparer.CurrentCultureIgnoreCase);
            }
        }

        protected override SortableBindingCollection<Parameter, string> CloneEmptyCollection()
        {
            // Passing a null procedure keeps items added to this copy from having their Procedure
            // changed, and false skips building an index.
            return new ParameterCollection(null, false);
        }

        public ParameterCollection GetParameters(MethodParameter methodParameter)
        {
            if (methodParameter == null)
            {
                throw new ArgumentNullException("methodParameter");
            }
            ParameterCollection collection;
            if ((this._parametersByMethodParameter != null) && this._parametersByMethodParameter.TryGetValue(methodParameter.Name, out collection))
            {
                return collection;
            }
            // A fresh, unstored empty collection, so adding to the result does not affect this
            // collection or its index.
            return new ParameterCollection(null, false);
        }

        /// <summary>
        /// Matches by table name rather than reference, so two distinct Table objects with the same
        /// name count as the same table.
        /// </summary>
        public bool HasTable(Table table)
        {
            if (table == null)
            {
                throw new ArgumentNullException();
            }
            using (IEnumerator<Parameter> enumerator = base.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    if (enumerator.Current.Column.Table.Name == table.Name)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        protected override void InsertItem(int index, Parameter parameter)
        {
            base.InsertItem(index, parameter);
            // Only an owned collection sets the procedure; sub-collections and copies leave the
            // parameter's owner untouched.
            if (this._procedure != null)
            {
                parameter.Procedure = this._procedure;
            }
            if ((parameter.MethodParameter != null) && (this._parametersByMethodParameter != null))
            {
                ParameterCollection parameters;
                // The first parameter seen for a given method parameter name creates that name's
                // bucket; later ones join it.
                if (!this._parametersByMethodParameter.TryGetValue(parameter.MethodParameter.Name, out parameters))
                {
                    parameters = new ParameterCollection(null, false);
                    this._parametersByMethodParameter.Add(parameter.MethodParameter.Name, parameters);
                }
                parameters.Add(parameter);
            }
        }

        /// <summary>
        /// Searches in two passes. The first pass needs both the column's property and its key
        /// property to be equivalent. The second falls back to the key property alone. For example,
        /// a parameter with an equivalent key property but a different property is returned only if
        /// no parameter matched in the first pass.
        /// </summary>
        public Parameter GetKeyParameter(Column column, bool searchRelations)
        {
            if (column == null)
            {
                throw new ArgumentNullException();
            }
            using (IEnumerator<Parameter> enumerator = base.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Parameter current = enumerator.Current;
                    if (((current.Column != null) && (current.Column.Property != null)) && (current.Column.Property.IsEquivalent(column.Property) && Property.IsEquivalent(current.Column.KeyProperty, column.KeyProperty)))
                    {
                        return current;
                    }
                }
            }
            using (IEnumerator<Parameter> enumerator = base.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Parameter parameter2 = enumerator.Current;
                    if ((parameter2.Column != null) && ((parameter2.Column.KeyProperty != null) && parameter2.Column.KeyProperty.IsEquivalent(column.KeyProperty)))
                    {
                        return parameter2;
                    }
                }
            }
            return null;
        }

        public Parameter GetParameter(Column column)
        {
            return this.GetParameter(column, false);
        }

        public Parameter GetParameter(Column column, bool checkRelations)
        {
            if (column == null)
            {
                throw new ArgumentNullException();
            }
            using (IEnumerator<Parameter> enumerator = base.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    Parameter parameter = enumerator.Current;
                    if (parameter.Column != null)
                    {
                        if (parameter.Column == column)
                        {
                            return parameter;
                        }
                        // With checkRelations, a parameter on a different column object also
                        // matches if it has the same key property and its relations are a subset
                        // of the requested column's relations.
                        if ((checkRelations && (parameter.Column.KeyProperty == column.KeyProperty)) && parameter.Column.Relations.IsSubsetOf(column.Relations))
                        {
                            return parameter;
                        }
                    }
                }
            }
            // Falls back to the root column when nothing matched. The self-check stops a column
            // that is its own root from recursing forever.
            if ((column.RootColumn != null) && (column.RootColumn != column))
            {
                return this.GetParameter(column.RootColumn, checkRelations);
            }
            return null;
        }

        bool INameSet.Contains(string name)
        {
            // A non-null indexer result for the name means a parameter with that key is present.
            return (this[name] != null);
        }

        public ParameterCollection Clone()
        {
            return (ParameterCollection) base.Clone();
        }

        public override void Remove(Parameter parameter)
        {
            base.Remove(parameter);
            // Mirrors InsertItem: only an owning collection clears the removed parameter's
            // procedure.
            if (this._procedure != null)
            {
                parameter.Procedure = null;
            }
        }
    }
}
