using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace GalreTo.Runtime.Design
{
    /// <summary>
    /// Defines a form that edits a value for a type editor.
    /// </summary>
    public interface IEditorForm
    {
        /// <summary>Gets or sets the type descriptor context.</summary>
        ITypeDescriptorContext Context { get; set; }

        /// <summary>Gets or sets the service provider.</summary>
        IServiceProvider Provider { get; set; }

        /// <summary>Gets or sets the edited value.</summary>
        object Value { get; set; }

        /// <summary>Prepares the form once its context, provider and value are set.</summary>
        void Initialize();
    }

    /// <summary>
    /// Defines an object that has a display name.
    /// </summary>
    public interface IDisplayable
    {
        /// <summary>Gets the display name.</summary>
        string DisplayName { get; }
    }

    /// <summary>
    /// Defines an object that wraps a component.
    /// </summary>
    public interface IComponentWrapper
    {
        /// <summary>Gets the wrapped component.</summary>
        object Component { get; }
    }

    /// <summary>
    /// Shows the items of a collection in a read-only list.
    /// </summary>
    public class ReadOnlyCollectionEditor : UITypeEditor
    {
        /// <inheritdoc/>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <inheritdoc/>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService service = provider != null ? (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService)) : null;
            IEnumerable items = value as IEnumerable;
            if (service == null || items == null)
                return value;

            using (Form form = new Form())
            {
                form.Text = context != null && context.PropertyDescriptor != null ? context.PropertyDescriptor.DisplayName : string.Empty;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                ListBox list = new ListBox { Dock = DockStyle.Fill };
                foreach (object item in items)
                {
                    list.Items.Add(item);
                }
                form.Controls.Add(list);
                service.ShowDialog(form);
            }
            return value;
        }
    }

    /// <summary>
    /// Represents an object whose properties are kept in a bag and raise <see cref="PropertyChanged"/>.
    /// </summary>
    public abstract class AutoObject : INotifyPropertyChanged
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.Ordinal);
        private readonly List<string> _names = new List<string>();

        /// <summary>Occurs when a property value changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Gets the properties that have a value, in the order they were set.</summary>
        public IEnumerable<KeyValuePair<string, object>> Properties
        {
            get
            {
                foreach (string name in _names)
                {
                    yield return new KeyValuePair<string, object>(name, _values[name]);
                }
            }
        }

        /// <summary>Gets a property value, or the default of its type.</summary>
        protected T GetProperty<T>([CallerMemberName] string name = null)
        {
            object value;
            if (name != null && _values.TryGetValue(name, out value) && value is T)
                return (T)value;

            return default(T);
        }

        /// <summary>Gets the type of a property of this object, or null.</summary>
        protected Type GetPropertyType(string name)
        {
            PropertyDescriptor pd = TypeDescriptor.GetProperties(this)[name];
            return pd != null ? pd.PropertyType : null;
        }

        /// <summary>Sets a property value; returns true when it changed.</summary>
        protected bool SetProperty<T>(T value, [CallerMemberName] string name = null)
        {
            return SetProperty(name, value);
        }

        /// <summary>Sets a property value; returns true when it changed.</summary>
        protected bool SetProperty(string name, object value)
        {
            return SetProperty(name, value, true, false, true);
        }

        /// <summary>
        /// Sets a property value; returns true when it changed. The event is raised when the value changed and <paramref name="setChanged"/> is set,
        /// or always with <paramref name="forceRaise"/>; without <paramref name="trackChanged"/> the value is stored but not compared.
        /// </summary>
        protected virtual bool SetProperty(string name, object value, bool setChanged, bool forceRaise, bool trackChanged)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            object old;
            bool exists = _values.TryGetValue(name, out old);
            bool changed = !trackChanged || !exists || !Equals(old, value);
            _values[name] = value;
            if (!exists)
            {
                _names.Add(name);
            }

            if ((changed && setChanged) || forceRaise)
            {
                OnPropertyChanged(this, new PropertyChangedEventArgs(name));
            }
            return changed;
        }

        /// <summary>Raises the <see cref="PropertyChanged"/> event.</summary>
        protected virtual void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }

    /// <summary>
    /// Represents a property grid that can check its selected object.
    /// </summary>
    public class DesignPropertyGrid : PropertyGrid
    {
        /// <summary>
        /// Checks the selected object through <see cref="IDataErrorInfo"/>: shows the first error and returns false, or returns true.
        /// </summary>
        public virtual bool ValidateSelectedObject()
        {
            IDataErrorInfo info = SelectedObject as IDataErrorInfo;
            if (info == null)
                return true;

            string error = info.Error;
            if (string.IsNullOrEmpty(error))
            {
                foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(SelectedObject))
                {
                    error = info[pd.Name];
                    if (!string.IsNullOrEmpty(error))
                        break;
                }
            }

            if (string.IsNullOrEmpty(error))
                return true;

            MessageBox.Show(this, error, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }
    }
}
