/*
 * Models a view column built either from an entity column or from a procedure expression. When its
 * own relations, root column, key property or property are unset, it falls back to the entity
 * column's values. Each internal constructor sets Table to the owning view, which the View
 * property reads back by casting. The display name states whether the column comes from an
 * expression or an entity column.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace GalreTo.Model.Persistence {
    using GalreTo.Model.Common.Design;
    using GalreTo.Runtime.Utilities;

    /// <summary>
    /// Represents a column in a <see cref="View"/>.
    /// </summary>
    public class ViewColumn : Column
    {
        private RelationCollection _relations;
        private ViewProperty _viewProperty;
        private ProcedureExpressionStatement _expression;
        private Column _entityColumn;

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewColumn"/> class.
        /// </summary>
        public ViewColumn()
        {
        }

        internal ViewColumn(View view, ViewProperty viewProperty, Column entityColumn)
            : this(view, viewProperty, entityColumn, entityColumn.Name)
        {
        }

        /// <summary>
        /// A null persistenceName falls back to the entity column's name. The chained constructor
        /// sets IsSortable from the entity column, and this body then overwrites it with the view
        /// property's value, so the view property decides sortability.
        /// </summary>
        internal ViewColumn(View view, ViewProperty viewProperty, Column entityColumn, string persistenceName)
            : this(view, entityColumn, persistenceName == null ? entityColumn.Name : persistenceName)
        {
            this.EntityColumn = entityColumn;
            this.ViewProperty = viewProperty;
            this.IsSortable = viewProperty.IsSortable;
            this.Table = view;
        }

        /// <summary>
        /// Passes the view property's PersistenceName as the explicit name, so GetColumnName falls
        /// back to the referenced column's name only when that is null.
        /// </summary>
        internal ViewColumn(View view, ViewProperty viewProperty, ProcedureExpressionStatement expression)
            : this(view, viewProperty, expression, viewProperty.PersistenceName)
        {
        }

        internal ViewColumn(View view, ViewProperty viewProperty, ProcedureExpressionStatement expression,
            string columnName)
            : base(view, null, null, GetColumnName(viewProperty, expression, columnName), false, false, viewProperty.MaxLength, viewProperty.DbType, viewProperty.DefaultValue)
        {
            this.Expression = expression;

            // The type from the view property, given to the base constructor, is replaced by the
            // referenced column's type when the expression points at a column.
            if (expression.RefColumn != null)
            {
                DbType = expression.RefColumn.Column.DbType;
            }

            this.ViewProperty = viewProperty;
            IsSortable = viewProperty.IsSortable;
            Table = view;
        }
        
        internal ViewColumn(View view, Column entityColumn) : this(view, entityColumn, entityColumn.Name)
        {
        }

        /// <summary>
        /// The expression-based constructors pass false where this one passes
        /// entityColumn.IsNullable.
        /// </summary>
        internal ViewColumn(View view, Column entityColumn, string persistenceName)
            : base(view, null, null, persistenceName == null ? entityColumn.Name : persistenceName, false, entityColumn.IsNullable, entityColumn.Size, entityColumn.DbType, entityColumn.DefaultValue)
        {
            this.EntityColumn = entityColumn;
            IsSortable = entityColumn.IsSortable;
            Table = view;
        }

        /// <summary>
        /// Sets neither ViewProperty nor EntityColumn, so the fallback properties return only the
        /// base values, and IsSortable is left as the base constructor set it.
        /// </summary>
        internal ViewColumn(View view, string name, int size, DbType dbType, string defaultValue, ProcedureExpressionStatement expression)
            : base(view, null, null, name, false, false, size, dbType, defaultValue)
        {
            Expression = expression;
            Table = view;
        }

        /// <summary>
        /// Picks the first available name: the explicit columnName, then the name of the column the
        /// expression references, then the view property's PersistenceName. For example, with
        /// columnName null and an expression referencing column "Total", the result is "Total".
        /// </summary>
        private static string GetColumnName(ViewProperty viewProperty, ProcedureExpressionStatement expression, string columnName)
        {
            if (columnName != null)
            {
                return columnName;
            }

            if (expression.RefColumn != null)
            {
                return expression.RefColumn.Column.Name;
            }

            return viewProperty.PersistenceName;
        }

        public override RelationCollection Relations
        {
            get
            {
                // The collection is built once, on first read, by copying the entity column's
                // relations at that moment. Later changes to the entity column's collection are
                // not reflected in this cached copy.
                if (_relations == null)
                {
                    _relations = new RelationCollection();

                    if (EntityColumn != null)
                    {
                        _relations.AddRange(EntityColumn.Relations);
                    }
                }

                return _relations;
            }
        }

        public override Column RootColumn
        {
            get
            {
                // The column's own value wins; the entity column's root column is used only when
                // the base one is null.
                if (base.RootColumn == null && EntityColumn != null)
                {
                    return EntityColumn.RootColumn;
                }

                return base.RootColumn;
            }
        }

        public override Property KeyProperty
        {
            get
            {
                if (base.KeyProperty == null && EntityColumn != null)
                {
                    return EntityColumn.KeyProperty;
                }

                return base.KeyProperty;
            }
            // The setter writes only the column's own value, so setting null restores the fallback
            // to the entity column's key property.
            set
            {
                base.KeyProperty = value;
            }
        }

		[DisplayName("View Property")]
		[ModelLevel(ModelLevel.Custom)]
		[Category("Persistence")]
        public ViewProperty ViewProperty
        {
            get
            {
                return _viewProperty;
            }
            set
            {
                _viewProperty = value;
            }
        }

        public override Property Property
        {
            get
            {
                if (base.Property == null && EntityColumn != null)
                {
                    return EntityColumn.Property;
                }

                return base.Property;
            }
            set
            {
                base.Property = value;
            }
        }

		[ModelLevel(ModelLevel.Custom)]
		[DisplayName("View")]
		[Category("Persistence")]
        public View View
        {
            get
            {
                return (View)Table;
            }
        }

        [DisplayName("Expression")]
		[Category("Persistence")]
		[ModelLevel(ModelLevel.Custom)]
		public ProcedureExpressionStatement Expression
        {
            get
            {
                return _expression;
            }
            private set
            {
                _expression = value;
            }
        }

        /// <summary>
        /// Gets the <see cref="Column"/> from the entity this view column is based on.
        /// </summary>
        /// <value>The entity column this view column is based on.</value>
		[DisplayName("Entity Column")]
		[Category("Persistence")]
		[ModelLevel(ModelLevel.Custom)]
		public Column EntityColumn
        {
            get
            {
                return _entityColumn;
            }
            private set
            {
                _entityColumn = value;
            }
        }

        public override string DisplayName
        {
            get
            {
                // The expression takes precedence over the entity column. For example, a column
                // built from an entity column shows as "entity column: <entity display name>;
                // column: <own display name>".
                if (Expression != null)
                {
                    return "expression: " + Expression.GetDisplayName(0) + "; column: " + base.DisplayName;
                }
                else if (EntityColumn != null)
                {
                    return "entity column: " + EntityColumn.DisplayName + "; column: " + base.DisplayName;
                }
                else
                {
                    return base.DisplayName;
                }
            }
        }
    }
}
