using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.Resources;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Provides a column that contains <see cref="TextBox"/> or <see cref="Label"/> controls that display information from the data source into cells in a <see cref="DataGrid"/> control.
    /// </summary>
    public class BoundColumn : DataGridColumn
    {
        /// <summary>
        /// These are plain fields, not ViewState entries, so they last only as long as this column
        /// instance.
        /// </summary>
        private bool key;
        private string valueMappings;
        private NameValueCollectionCollection mappings;
        private string enumTypeName;
        private Type enumType;
        private bool isFlagsEnum;
        private string expression;
        private string format;

        /// <summary>
        /// Initializes a new instance of the <see cref="BoundColumn"/> class.
        /// </summary>
        public BoundColumn()
        {
        }

        /// <summary>
        /// Gets or sets the value mappings.
        /// </summary>
        /// <value>The value mappings.</value>
        [WebCategory("attributeCategoryGalreToBinding")]
        [WebDescription("attributeDescriptionValueMappings")]
        [DefaultValue("")]
        public string ValueMappings
        {
            get
            {
                return this.valueMappings;
            }

            set
            {
                this.valueMappings = value;
                // The string is parsed once, on assignment, and the parsed mappings are what data
                // binding uses.
                this.mappings = new NameValueCollectionCollection(this.valueMappings, ';', '\'', '=', true, false);

            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [key].
        /// </summary>
        /// <value><c>true</c> if [key]; otherwise, <c>false</c>.</value>
        [WebCategory("attributeCategoryGalreToBinding")]
        [WebDescription("attributeDescriptionKey")]
        [DefaultValue(false)]
        public bool Key
        {
            get
            {
                return this.key;
            }
            set
            {
                this.key = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the enum type.
        /// </summary>
        /// <value>The name of the enum type.</value>
        [WebCategory("attributeCategoryGalreToBinding")]
        [WebDescription("attributeDescriptionEnumTypeName")]
        [DefaultValue((string)null)]
        public string EnumTypeName
        {
            get
            {
                return this.enumTypeName;
            }
            set
            {
                this.enumTypeName = ConvertUtilities.Nullify(value, true);

                if (this.enumTypeName != null)
                {
                    // Passing true makes GetType throw when the type is not found. Types outside
                    // the calling assembly and mscorlib need an assembly-qualified name.
                    this.enumType = Type.GetType(this.enumTypeName, true);

                    if (!this.enumType.IsEnum)
                        throw new GalreToRuntimeException(SR.GetString("notAnEnum", this.enumTypeName));

                    this.isFlagsEnum = ConvertUtilities.IsFlagsEnum(this.enumType);
                }
            }
        }

        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        /// <value>The expression.</value>
        [WebCategory("attributeCategoryGalreToBinding")]
        [WebDescription("attributeDescriptionExpression")]
        [DefaultValue("")]
        public string Expression
        {
            get
            {
                return this.expression;
            }
            set
            {
                this.expression = ConvertUtilities.Nullify(value, true);
            }
        }

        /// <summary>
        /// Gets or sets the format.
        /// </summary>
        /// <value>The format.</value>
        [WebCategory("attributeCategoryGalreToBinding")]
        [WebDescription("attributeDescriptionFormat")]
        [DefaultValue("")]
        public string Format
        {
            get
            {
                return this.format;
            }

            set
            {
                this.format = ConvertUtilities.Nullify(value, true);
            }
        }

        /// <summary>
        /// Initializes a Web server control cell at run time and binds it to the column expression.
        /// </summary>
        /// <param name="cell">The <see cref="T:System.Web.UI.WebControls.TableCell"/> to be initialized.</param>
        /// <param name="columnIndex">The index of the column in the <see cref="T:System.Web.UI.WebControls.DataGrid"/> control. </param>
        /// <param name="itemType">The <see cref="T:System.Web.UI.WebControls.ListItemType"/> that specifies the global location of the cell in the control being initialized. Possible values are Header, Footer, Item, AlternatingItem, SelectedItem, EditItem or Separator.</param>
        public override void InitializeCell(TableCell cell, int columnIndex, ListItemType itemType)
        {
            base.InitializeCell(cell, columnIndex, itemType);

            if (this.Expression == null || this.Expression.Length == 0)
                return;

            // Only item types that carry a data item are bound. Header, footer, pager and
            // separator cells keep what the base class set.
            switch (itemType)
            {
                case ListItemType.AlternatingItem:
                case ListItemType.EditItem:
                case ListItemType.Item:
                case ListItemType.SelectedItem:
                    cell.DataBinding += new EventHandler(this.OnDataBindColumn);
                    break;
            }
        }

        private void OnDataBindColumn(object sender, EventArgs e)
        {
            Control control = (Control)sender;
            // The cell's naming container must be a DataGridItem, otherwise this cast throws.
            DataGridItem item = (DataGridItem)control.NamingContainer;
            object dataObj = item.DataItem;

            object objValue;

            // A failed evaluation, for example an unknown property, is rethrown with the
            // expression and the data item.
            try
            {
                objValue = DataBinder.Eval(dataObj, this.Expression);
            }
            catch (HttpException ex)
            {
                throw new GalreToRuntimeWebException(SR.GetString("columnDataBindError", this.Expression, dataObj, ex));
            }

            string stringValue;

            // Flags enums are formatted through FormatEnum with the mappings, and Format is
            // ignored. Non-flags enums take the general path below.
            if (this.enumType != null && this.isFlagsEnum)
            {
                stringValue = ConvertUtilities.FormatEnum(objValue, this.mappings);
            }
            else
            {
                // Format is a composite format string. For example, "{0:N2}" applied to 3.14159
                // gives "3.14" under an English culture. A null value formats its placeholder as
                // empty.
                if (this.Format != null)
                    stringValue = string.Format(this.Format, objValue);
                else if (objValue == null)
                    stringValue = string.Empty;
                else
                    stringValue = objValue.ToString();

                if (this.mappings != null)
                {
                    // The lookup uses the already formatted string, so mapping names must match
                    // the Format output, not the raw value. When an entry is found, its first
                    // value replaces the text.
                    NameValueCollection mappingValue = this.mappings[stringValue];
                    if (mappingValue != null && mappingValue.Count > 0)
                        stringValue = mappingValue[0].ToString();
                }
            }

            // Encoding runs after Format and the mappings, so mapped text is encoded too. GetKeys
            // relies on this and decodes cell Text with HtmlDecode.
            stringValue = HttpUtility.HtmlEncode(stringValue);

            if (stringValue.Length == 0)
            {
                // "&nbsp;" is set after encoding so it renders as a space and is not encoded
                // again. GetKeys decodes it to a non-breaking space character, not to an empty
                // string, so an empty key value reads back as that character.
                stringValue = "&nbsp;";
            }

            TableCell cell = control as TableCell;

            if (cell != null)
                cell.Text = stringValue;
        }

        /// <summary>
        /// Returns the information about the returned row to use to create the command.
        /// </summary>
        /// <param name="handler">The <see cref="CommandEventHandler"/> that is calling this method.</param>
        /// <param name="e">The <see cref="CommandEventArgs"/> sent to the <see cref="CommandEventHandler"/> being called.</param>
        /// <param name="localCommandList">The list of commands allowed locally (separated by commas).</param>
        /// <returns>true if the information must be the local values; otherwise false.</returns>
        public static bool IsLocalCommand(CommandEventHandler handler, CommandEventArgs e, string localCommandList)
        {
            // A missing handler, argument or command list counts as local.
            if (handler == null)
                return true;

            if (e == null)
                return true;

            if (localCommandList == null)
                return true;

            // Entries are trimmed, empty ones are skipped, and names compare case-insensitively in
            // the current culture. For example, "Edit, Delete" matches the command "delete".
            string[] commands = localCommandList.Split(',');

            foreach (string cc in commands)
            {
                string c = cc.Trim();
                if (c.Length != 0)
                    if (string.Compare(c, e.CommandName, true, CultureInfo.CurrentCulture) == 0)
                        return true;
            }

            return false;
        }

        /// <summary>
        /// Adds the key columns.
        /// </summary>
        /// <param name="grid">The <see cref="DataGrid"/>.</param>
        /// <param name="keyNameList">The key name list (separated by commas).</param>
        public static void AddKeyColumns(DataGrid grid, string keyNameList)
        {
            // Each non-empty trimmed name becomes a hidden key BoundColumn added at the end of
            // Columns. A null list, or one with only separators such as ", ,", adds nothing and
            // throws.
            if (grid == null)
                throw new ArgumentNullException("grid");

            int count = 0;

            if (keyNameList != null)
            {
                string[] keys = keyNameList.Split(',');

                foreach (string k in keys)
                {
                    string key = k.Trim();
                    if (key.Length != 0)
                    {
                        BoundColumn boundColumn = new BoundColumn();
                        boundColumn.Key = true;
                        boundColumn.Visible = false;
                        boundColumn.Expression = key;
                        grid.Columns.Add(boundColumn);
                        count++;
                    }
                }
            }

            if (count == 0)
                throw new GalreToRuntimeException(SR.GetString("invalidKeyNameList", grid.GetType().FullName, grid.ID, keyNameList));
        }

        /// <summary>
        /// Retrieves the binding value for a <see cref="BoundColumn"/> control based on a specified <see cref="DataGrid"/> row index.
        /// </summary>
        /// <param name="grid">The <see cref="DataGrid"/>.</param>
        /// <param name="index">The row index.</param>
        /// <param name="keyNameList">The key name list.</param>
        /// <returns>A <see cref="IDictionary"/> with key/value pair.</returns>
        public static IDictionary GetColumnValues(DataGrid grid, int index, string keyNameList)
        {
            if (grid == null)
                throw new ArgumentNullException("grid");

            // Column names compare case-insensitively in the current culture.
            Hashtable values = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

            // A negative index yields an empty dictionary. An index past the last item throws from
            // the Items indexer.
            if (index < 0)
                return values;

            // GetKeys runs second, so key values overwrite any values with the same name gathered
            // here.
            FormControl.GetValues(0, values, grid.Items[index], true, false);
            GetKeys(values, grid, grid.Items[index], keyNameList);

            return values;
        }

        /// <summary>
        /// Retrieves the binding value for a <see cref="BoundColumn"/> control based on a specified <see cref="DataGrid"/> row index.
        /// </summary>
        /// <param name="values">The <see cref="IDictionary"/>.</param>
        /// <param name="grid">The <see cref="DataGrid"/>.</param>
        /// <param name="itemIndex">The item index.</param>
        /// <param name="keyNameList">The key name list.</param>
        public static void GetKeys(IDictionary values, DataGrid grid, int itemIndex, string keyNameList)
        {
            GetKeys(values, grid, grid.Items[itemIndex], keyNameList);
        }

        /// <summary>
        /// Retrieves the binding value for a <see cref="BoundColumn"/> control based on a specified <see cref="DataGrid"/> row index.
        /// </summary>
        /// <param name="grid">The data grid.</param>
        /// <param name="itemIndex">The item index.</param>
        /// <param name="keyNameList">The key name list.</param>
        /// <returns>A dictionary with column values.</returns>
        public static IDictionary GetKeys(DataGrid grid, int itemIndex, string keyNameList)
        {
            Hashtable values = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
            GetKeys(values, grid, grid.Items[itemIndex], keyNameList);
            return values;
        }

        /// <summary>
        /// Retrieves the binding value for a <see cref="BoundColumn"/> control based on a specified <see cref="DataGrid"/> row index.
        /// </summary>
        /// <param name="grid">The data grid.</param>
        /// <param name="e">The <see cref="DataGridCommandEventArgs"/>.</param>
        /// <param name="keyNameList">The key name list.</param>
        /// <returns>A dictionary with column values.</returns>
        public static IDictionary GetKeys(DataGrid grid, DataGridCommandEventArgs e, string keyNameList)
        {
            Hashtable values = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
            GetKeys(values, grid, e.Item, keyNameList);
            return values;
        }

        /// <summary>
        /// Retrieves the binding value for a <see cref="BoundColumn"/> control based on a specified <see cref="DataGrid"/> row index.
        /// </summary>
        /// <param name="values">The <see cref="IDictionary"/>.</param>
        /// <param name="grid">The data grid.</param>
        /// <param name="e">The <see cref="DataGridCommandEventArgs"/>.</param>
        /// <param name="keyNameList">The key name list.</param>
        public static void GetKeys(IDictionary values, DataGrid grid, DataGridCommandEventArgs e, string keyNameList)
        {
            GetKeys(values, grid, e.Item, keyNameList);
        }

        /// <summary>
        /// Retrieves the binding value for a <see cref="BoundColumn"/> control based on a specified <see cref="DataGrid"/> row index.
        /// </summary>
        /// <param name="values">The <see cref="IDictionary"/>.</param>
        /// <param name="grid">The data grid.</param>
        /// <param name="item">The <see cref="DataGridItem"/>.</param>
        /// <param name="keyNameList">The key name list.</param>
        public static void GetKeys(IDictionary values, DataGrid grid, DataGridItem item, string keyNameList)
        {
            if (values == null)
                throw new ArgumentNullException("values");

            if (grid == null)
                throw new ArgumentNullException("grid");

            if (item == null)
                throw new ArgumentNullException("item");
            
            // columnIndex counts every column, not only BoundColumns, so it matches positions in
            // item.Cells. Skipping non-bound columns here would read the wrong cells.
            int columnIndex = -1;
            int count = 0;

            Hashtable columns = new Hashtable();
            
            foreach (DataGridColumn column in grid.Columns)
            {
                columnIndex++;

                BoundColumn boundColumn = column as BoundColumn;

                if (boundColumn == null)
                    continue;
                
                if (boundColumn.Key)
                {
                    string[] keys = keyNameList.Split(',');

                    foreach (string k in keys)
                    {
                        string key = k.Trim();
                        if (key.Length != 0)
                            if (boundColumn.Expression == key)
                            {
                                columns[key] = columnIndex;
                                count++;
                            }
                    }
                }
            }

            // At least one key column must match the list. Otherwise the method throws, even when
            // the grid has key columns under other names.
            if (count == 0)
                throw new GalreToRuntimeException(SR.GetString("invalidKeyNameList", grid.GetType().FullName, grid.ID, keyNameList));

            foreach (DictionaryEntry de in columns)
            {
                string key = (string)de.Key;
                int index = (int)de.Value;

                // Key columns with no matching cell in this item are skipped silently. HtmlDecode
                // reverses the encoding done at bind time.
                if (item.Cells.Count > index)
                    values[key] = HttpUtility.HtmlDecode(item.Cells[index].Text);
            }
        }

        /// <summary>
        /// Gets the data source from parent entity.
        /// </summary>
        /// <param name="parentEntity">The parent entity.</param>
        /// <param name="expression">The expression.</param>
        /// <param name="index">The index.</param>
        /// <param name="size">The size.</param>
        /// <param name="options">The options.</param>
        /// <returns>The value of the expression evaluated on the parent entity, or null.</returns>
        public static object GetDataSourceFromParentEntity(IGalreToEntity parentEntity, string expression, int index, int size, PageOptions options)
        {
            if (parentEntity == null)
                return null;

            if (expression == null)
                return null;

            // DataBinder.Eval throws when the expression does not resolve on the entity.
            object value = DataBinder.Eval(parentEntity, expression);
            return value;
        }

        /// <summary>
        /// Gets the parent grid item entity.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <returns>The entity of the nearest parent grid item or entity source, or null.</returns>
        public static IGalreToEntity GetParentGridItemEntity(Control control)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            // The search starts at the parent, so the control itself is never checked.
            Control c = control.Parent;

            do
            {
                // A DataGridItem whose data item is not an entity is passed over, and the search
                // continues upward. The entity source test applies only to controls that are not
                // grid items.
                DataGridItem gridItem = c as DataGridItem;
                if (gridItem != null)
                {
                    IGalreToEntity entity = gridItem.DataItem as IGalreToEntity;
                    if (entity != null)
                        return entity;
                }
                else
                {
                    IGalreToEntitySource entitySource = c as IGalreToEntitySource;
                    if (entitySource != null)
                        return entitySource.Entity;
                }

                if (c != null)
                    c = c.Parent;

            } while (c != null);

            return null;
        }
    }
}
