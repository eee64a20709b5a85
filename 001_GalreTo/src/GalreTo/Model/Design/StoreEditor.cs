using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using GalreTo.Runtime.Design;
using SytaRa.License;
using System.Reflection;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Represents a UI editor that specializes in editing store values.
    /// </summary>
    public class StoreEditor : DropDownListEditor
    {
        /// <summary>
        /// Sentinel placed last in the drop-down list; picking it opens the dialog that creates a
        /// new store instead of selecting an existing one.
        /// </summary>
        private sealed class NewStoreItem
        {
            #region Fields

            private readonly Project _project;

            #endregion Fields

            #region Constructors

            public NewStoreItem(Project project)
            {
                _project = project;
            }

            #endregion Constructors

            #region Properties

            public Project Project
            {
                get
                {
                    return _project;
                }
            }

            public string Name
            {
                get
                {
                    // The list shows items through their Name property, so this text is what the
                    // user sees for the sentinel.
                    return "<New Store...>";
                }
            }

            #endregion Properties
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="StoreEditor"/> class.
        /// </summary>
        public StoreEditor()
        {
        }

        /// <summary>
        /// Gets a value indicating whether this instance should close on select.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance should close on select; otherwise, <c>false</c>.
        /// </value>
        protected override bool CloseOnSelect
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the edited property holds a store name rather than a store.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if the edited property is of type string; otherwise, <c>false</c>.
        /// </value>
        private bool IsStoreDesignerTo
        {
            get
            {
                if (Context == null)
                {
                    return false;
                }
                // A string-typed property receives the store name, and any other type receives the
                // Store object itself.
                return Context.PropertyDescriptor.PropertyType == typeof(string);
            }
        }

        /// <summary>
        /// Converts the selection to the given value.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>Converted value</returns>
        protected override object ConvertTo(object value)
        {
            Store store;
            NewStoreItem sNew = value as NewStoreItem;
            // Any selection other than the sentinel goes through ConvertTo, with stores reduced to
            // their name when the property is a string.
            if (sNew == null)
            {
                store = value as Store;
                if (store != null && IsStoreDesignerTo)
                {
                    return store.Name;
                }
                return base.ConvertTo(value);
            }

            NewStoreForm form = new NewStoreForm(sNew.Project);
            if (EditorService.ShowDialog(form) == DialogResult.Cancel)
            {
                // Cancelling keeps the property's prior value and adds nothing to the project.
                return BaseValue;
            }

            store = new Store();
            store.Name = form.StoreName;

            // The store is added to the project found from the context, which may differ from the
            // one the sentinel carries; with no project found, the store is still returned but
            // never added.
            Project project = TypeNameEditor.GetProject(Context);
            if (project != null)
            {
                project.Stores.Add(store);
            }

            if (IsStoreDesignerTo)
            {
                return store.Name;
            }

            return store;
        }

        /// <summary>
        /// Fills the items.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="list">The list.</param>
        /// <param name="value">The value.</param>
        public static void FillItems(Project project, ListControl list, object value)
        {
            if (list == null)
            {
                // This null check runs before anything touches the list.
                throw new ArgumentNullException(Handler.GetValue<string>(534, Assembly.GetExecutingAssembly()));
            }

            list.DisplayMember = Handler.GetValue<string>(2255, Assembly.GetExecutingAssembly());
            // The items collection is fetched by reflection so that any list control with such a
            // property can be filled; a control lacking it fails here.
            IList items = (IList)list.GetType().GetProperty(Handler.GetValue<string>(1391, Assembly.GetExecutingAssembly())).GetValue(list, null);
            if (project == null)
            {
                // With no project, only the current value is listed, and no new-store entry is
                // offered.
                items.Add(value);
                return;
            }

            int index;
            foreach (Store store in project.Stores)
            {
                index = items.Add(store);
                if (value != null)
                {
                    // The current value may be a Store or a store name, so both forms are matched;
                    // if several stores match, the last one stays selected.
                    if (value.Equals(store) || store.Name.Equals(value))
                    {
                        list.SelectedIndex = index;
                    }
                }
            }

            // The new-store entry is added after all stores so it is always last.
            items.Add(new NewStoreItem(project));
        }

        /// <summary>
        /// Fills the items of the <see cref="DropDownListEditor"/> with options.
        /// </summary>
        /// <param name="listBox">list box or combo box</param>
        /// <param name="value">currently selected value</param>
        protected override void FillListBoxItems(ListBox listBox, object value)
        {
            Project project = TypeNameEditor.GetProject(Context);
            FillItems(project, listBox, value);
        }
    }
}
