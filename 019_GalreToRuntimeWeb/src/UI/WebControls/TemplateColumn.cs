/*
 * A DataGrid template column that, when an item, alternating, selected or edit cell binds, pushes
 * values from that row's data item into the cell's controls through FormControl.SetValues. Two
 * string settings shape that call: EnumTypeName, resolved to a Type and a flags marker, and
 * ValueMappings, parsed into a mapping collection. Both live in ViewState, are parsed lazily on
 * first use and cached, and each setter forces an immediate reparse. A static helper picks the
 * header HTML that matches the grid's current sort field and direction.
 */
using System;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Defines the template column used with the GalreTo entity grid.
    /// </summary>
    public class TemplateColumn : System.Web.UI.WebControls.TemplateColumn
    {
        /// <summary>
        /// Parsed form of ValueMappings. The _loaded flags say whether the cached values are
        /// current, so a string restored from view state is still parsed on first access.
        /// </summary>
        private NameValueCollectionCollection _mappings;
        private Type _enumType;
        private bool _isFlagsEnum;
        private bool _loadedEnumType;
        private bool _loadedMappings;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateColumn"/> class.
        /// </summary>
        public TemplateColumn()
            : base()
        {
        }

        /// <summary>
        /// Gets the mappings.
        /// </summary>
        /// <value>The mappings.</value>
        private NameValueCollectionCollection Mappings
        {
            get
            {
                // Parses at most once, until a setter forces a reload.
                LoadMappings(false);
                return _mappings;
            }
        }

        private void LoadMappings(bool reload)
        {
            if (_loadedMappings && !reload)
            {
                return;
            }
            // The whole current string is reparsed and replaces the previous collection, with the
            // character and flag arguments passed as they stand.
            _mappings = new NameValueCollectionCollection(ValueMappings, ';', '\'', '=', true, false, true, false);
            _loadedMappings = true;
        }

        /// <summary>Gets or sets the mapping values.</summary>
        /// <value>The mapping values.</value>
        [GalreTo.Runtime.Web.WebDescription("attributeDescriptionValueMappings"), GalreTo.Runtime.Web.WebCategory("attributeCategoryGalreToBinding"), DefaultValue("")]
        public string ValueMappings
        {
            get
            {
                string obj = (string)ViewState["ValueMappings"];
                if (obj == null)
                {
                    return string.Empty;
                }
                return obj;
            }
            set
            {
                ViewState["ValueMappings"] = ConvertUtilities.Nullify(value, true);
                // Reloading here keeps the cached collection in step with the stored string.
                LoadMappings(true);
            }
        }

        private void LoadEnumType(bool reload)
        {
            if (_loadedEnumType && !reload)
            {
                return;
            }
            // With an empty name no type is resolved, but the loaded flag is still set, so the
            // check is not repeated on every access.
            if (EnumTypeName != null && EnumTypeName.Length > 0)
            {
                // An unknown type name throws here instead of returning null. A type that is not
                // an enum throws GalreToRuntimeException.
                _enumType = Type.GetType(EnumTypeName, true, false);
                if (!_enumType.IsEnum)
                {
                    throw new GalreToRuntimeException(Resources.SR.GetString("notAnEnum", EnumTypeName));
                }
                // The flags marker is cached together with the type, so both come from the same
                // lookup.
                _isFlagsEnum = ConvertUtilities.IsFlagsEnum(_enumType);
            }
            _loadedEnumType = true;
        }

        private Type EnumType
        {
            get
            {
                LoadEnumType(false);
                return _enumType;
            }
        }

        private bool IsFlagsEnum
        {
            get
            {
                LoadEnumType(false);
                return _isFlagsEnum;
            }
        }

        /// <summary>
        /// Gets or sets the name of the enum type.
        /// </summary>
        /// <value>The name of the enum type.</value>
        [GalreTo.Runtime.Web.WebDescription("attributeDescriptionEnumTypeName"), GalreTo.Runtime.Web.WebCategory("attributeCategoryGalreToBinding"), DefaultValue(null)]
        public virtual string EnumTypeName
        {
            get
            {
                string obj = (string)ViewState["EnumTypeName"];
                if (obj == null)
                {
                    return string.Empty;
                }
                return obj;
            }
            set
            {
                ViewState["EnumTypeName"] = ConvertUtilities.Nullify(value, true);
                // Resolving at once means an unknown or non-enum name throws from this setter
                // rather than later during binding.
                LoadEnumType(true);
            }
        }

        /// <summary>
        /// Initializes the specified cell.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <param name="columnIndex">Index of the column.</param>
        /// <param name="itemType">Type of the item.</param>
        public override void InitializeCell(TableCell cell, int columnIndex, ListItemType itemType)
        {
            // The base builds the template content first; the handlers are attached afterwards so
            // they run when the cell binds.
            base.InitializeCell(cell, columnIndex, itemType);
            // Item, alternating, selected and edit cells get a handler that ends in the same
            // OnDataBindColumn; header, footer, pager and separator cells get none.
            if (itemType == ListItemType.AlternatingItem || itemType == ListItemType.Item || itemType == ListItemType.SelectedItem)
            {
                cell.DataBinding += OnDataBindColumnRead;
            }
            if (itemType == ListItemType.EditItem)
            {
                cell.DataBinding += OnDataBindColumnEdit;
            }
        }

        private void OnDataBindColumnEdit(object sender, EventArgs e)
        {
            OnDataBindColumn(sender);
        }

        private void OnDataBindColumnRead(object sender, EventArgs e)
        {
            OnDataBindColumn(sender);
        }

        private void OnDataBindColumn(object sender)
        {
            TableCell cell = (TableCell)sender;
            // The cell's naming container is cast directly to DataGridItem, so any other container
            // throws an InvalidCastException here.
            DataGridItem item = (DataGridItem)cell.NamingContainer;
            // Reading EnumType, IsFlagsEnum and Mappings triggers the lazy loads, so both settings
            // are parsed by the first bound cell at the latest.
            FormControl.SetValues(item.DataItem, cell, true, EnumType, IsFlagsEnum, Mappings);
        }

        /// <summary>
        /// Gets the HTML for sorting.
        /// </summary>
        /// <param name="container">The container.</param>
        /// <param name="sortExpression">The sort expression.</param>
        /// <param name="sortExpressionExpression">The sort expression expression.</param>
        /// <param name="sortDirectionExpression">The sort direction expression.</param>
        /// <param name="ascendingHtml">The ascending HTML.</param>
        /// <param name="descendingHtml">The descending HTML.</param>
        /// <param name="noSortHtml">The no sort HTML.</param>
        /// <returns></returns>
        public static string GetSortHtml(object container, string sortExpression, string sortExpressionExpression, string sortDirectionExpression, string ascendingHtml, string descendingHtml, string noSortHtml)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }
            if (sortExpression == null)
            {
                throw new ArgumentNullException("sortExpression");
            }
            if (sortExpressionExpression == null)
            {
                throw new ArgumentNullException("sortExpressionExpression");
            }
            if (sortDirectionExpression == null)
            {
                throw new ArgumentNullException("sortDirectionExpression");
            }

            // The sort field is evaluated against the container with DataBinder.Eval. If it is
            // null or differs from sortExpression, ignoring case, this is not the sorted column:
            // "name" against "Name" matches, while "Date" against "Name" returns noSortHtml.
            object obj = DataBinder.Eval(container, sortExpressionExpression);
            if (obj == null)
            {
                return noSortHtml;
            }
            if (string.Compare(obj.ToString(), sortExpression, true, System.Globalization.CultureInfo.CurrentCulture) != 0)
            {
                return noSortHtml;
            }
            // A null direction counts as ascending. ToEnum is given Ascending as its default, and
            // only a value that converts to Descending returns descendingHtml.
            obj = DataBinder.Eval(container, sortDirectionExpression);
            if (obj == null)
            {
                return ascendingHtml;
            }
            ListSortDirection direction = ConvertUtilities.ToEnum<ListSortDirection>(obj.ToString(), ListSortDirection.Ascending);
            if (direction == ListSortDirection.Ascending)
            {
                return ascendingHtml;
            }
            return descendingHtml;
        }
    }
}
