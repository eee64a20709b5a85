/*
 * Defines the grid's column type and the type-descriptor context passed to converters and editors.
 * Each PropertyGridColumn wraps one PropertyDescriptor of the bound items, uses a CELL as its
 * template, and works out at construction which UITypeEditor and edit style apply; the grid reads
 * these to show its drop-down or dialog button. DataGridViewCellContext ties a cell to a service
 * provider, the grid in every shown use, so converters and editors see the cell's value, its
 * descriptor and the grid's services, including IWindowsFormsEditorService.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Text;
using System.Windows.Forms;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Design
{
    public partial class PropertyGridView : DataGridView
    {

        /// <summary>
        /// Represents a column bound to a property of the displayed objects.
        /// </summary>
        public class PropertyGridColumn : DataGridViewColumn
        {
            private IComparer _sorter;
            private TextDataFormat _textDataFormat;
            private UITypeEditor _editor;
            private UITypeEditorEditStyle _editStyle;
            private PropertyDescriptor _descriptor;

            /// <summary>
            /// Initializes a new instance of the <see cref="PropertyGridView.PropertyGridColumn"/> class.
            /// </summary>
            /// <param name="descriptor">The descriptor.</param>
            public PropertyGridColumn(PropertyDescriptor descriptor)
                : base(new CELL())
            {
                // Set first because the name, edit style and editor lookups below read it.
                Descriptor = descriptor;

                // Name is the unique identifier of each column
                Name = ConvertUtilities.Nullify(descriptor.DisplayName, true); // DisplayName could be null but not Name
                // Falls back to the property's own name when the display name yields null or
                // empty.
                if (string.IsNullOrEmpty(Name))
                    Name = descriptor.Name;

                // GetEditStyle repeats the editor lookup with its own editor instance; a property
                // with no editor gets None, so the grid shows no button for it.
                EditStyle = GetEditStyle(Descriptor);
                // An editor declared on the property wins over the built-in choice.
                Editor = (UITypeEditor)Descriptor.GetEditor(typeof(UITypeEditor)) ?? GetStandardEditor(Descriptor.PropertyType);

                TextDataFormat = TextDataFormat.Text;

                PropertyGridViewAttribute attribute = AssemblyUtilities.GetAttribute<PropertyGridViewAttribute>(descriptor);
                // The attribute's width is used only when positive; otherwise the column is 100
                // pixels wide.
                if (attribute != null && attribute.InitialColumnWidth > 0)
                {
                    Width = attribute.InitialColumnWidth;
                }
                else
                {
                    Width = 100;
                }
            }

            private static UITypeEditorEditStyle GetEditStyle(PropertyDescriptor descriptor)
            {
                UITypeEditor edit = (UITypeEditor)descriptor.GetEditor(typeof(UITypeEditor));
                if (edit == null)
                {
                    edit = GetStandardEditor(descriptor.PropertyType);
                    if (edit == null)
                        return UITypeEditorEditStyle.None;
                }
                return edit.GetEditStyle();
            }

            /// <summary>
            /// bool is tested before IsEnum and mapped onto the BooleanEnum editor; any other type
            /// gets null, meaning no editor.
            /// </summary>
            private static UITypeEditor GetStandardEditor(Type vType)
            {
                if (vType == typeof(bool))
                {
                    return new EnumEditor(typeof(BooleanEnum));
                }
                if (vType == typeof(Encoding))
                {
                    return new EncodingEditor();
                }
                if (vType == typeof(CultureInfo))
                {
                    return new CultureEditor();
                }
                if (vType == typeof(Guid))
                {
                    return new GuidEditor();
                }
                if (vType.IsEnum)
                {
                    return new EnumEditor(vType);
                }
                return null;
            }

            /// <summary>
            /// Gets or sets the comparer.
            /// </summary>
            /// <value>The comparer.</value>
            public IComparer Comparer
            {
                get { return _sorter; }
                set { _sorter = value; }
            }

            /// <summary>
            /// Gets or sets the text data format.
            /// </summary>
            /// <value>The text data format.</value>
            public TextDataFormat TextDataFormat
            {
                // Format the grid passes to Clipboard.GetText when pasting into a cell of this
                // column; the constructor sets Text.
                get { return _textDataFormat; }
                set { _textDataFormat = value; }
            }

            /// <summary>
            /// Gets the editor.
            /// </summary>
            /// <value>The editor.</value>
            public UITypeEditor Editor
            {
                get { return _editor; }
                private set
                {
                    _editor = value;
                }
            }

            /// <summary>
            /// Gets the style of this editor.
            /// </summary>
            public UITypeEditorEditStyle EditStyle
            {
                get { return _editStyle; }
                private set
                {
                    _editStyle = value;
                }
            }

            /// <summary>
            /// Gets the descriptor.
            /// </summary>
            /// <value>The descriptor.</value>
            public PropertyDescriptor Descriptor
            {
                get { return _descriptor; }
                private set { _descriptor = value; }
            }

            /// <summary>
            /// Gets a value indicating whether the cell is read-only.
            /// </summary>
            /// <value>true if the cell is read-only; otherwise, false.</value>
            public override bool ReadOnly
            {
                get
                {
                    // Read-only state follows the descriptor, and CELL.ReadOnly returns this
                    // value.
                    return Descriptor.IsReadOnly;
                }
            }
        }

        /// <summary>
        /// Lets TypeConverter and UITypeEditor calls reach the cell being edited and the grid's
        /// services.
        /// </summary>
        private sealed class DataGridViewCellContext : ITypeDescriptorContext
        {
            private readonly IServiceProvider _context;
            private readonly PropertyGridView.CELL _cell;

            public DataGridViewCellContext(IServiceProvider context, PropertyGridView.CELL cell)
            {
                _context = context;
                _cell = cell;
            }

            public IContainer Container
            {
                get
                {
                    // A provider that is a Container instance is returned directly; otherwise the
                    // container of its site, or null if it is not a sited component.
                    IContainer container = _context as System.ComponentModel.Container;
                    if (container != null)
                        return container;
                    IComponent component = _context as IComponent;
                    if (component != null && component.Site != null)
                        return component.Site.Container;
                    return null;
                }
            }

            public object Instance
            {
                get
                {
                    // The cell's current value, not the object that owns the property.
                    return _cell.Value;
                }
            }

            public void OnComponentChanged()
            {
            }

            public bool OnComponentChanging()
            {
                // Always allows the change; OnComponentChanged does nothing.
                return true;
            }

            public PropertyDescriptor PropertyDescriptor
            {
                get { return this._cell.PGCOLUMN.Descriptor; }
            }

            public object GetService(Type service)
            {
                // Forwards to the provider; the grid answers IWindowsFormsEditorService with
                // itself, which is how an editor reaches DropDownControl and ShowDialog.
                return _context.GetService(service);
            }
        }
    }
}
