/*
 * A drop-down property-grid editor that lets the user pick one model instance for a property bound
 * to a single entity, or check several for a property bound to a set. EditValue finds the model
 * property from the descriptor context and fills a ListBox or CheckedListBox with the instances of
 * the entity and all its descendants, marking the ones whose key matches the current value. It
 * then shows the list through the editor service. The event handlers close the drop-down on
 * Return, Escape or an item click. Escape also sets _cancelled, which EditValue reads and resets
 * once the drop-down returns, so the original value is kept.
 */
using System;
using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Forms.Design;
using System.Collections;
using GalreTo.Model.Common;
using System.Collections.Generic;
using GalreTo.Model.Common.Naming;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Model.Common.Design;
using System.Reflection;
using GalreTo.Runtime.Diagnostics;

namespace GalreTo.Model.Design
{
	/// <summary>
	/// Represents the class that provides an editor from a <see cref="Entity"/> within a designer.
	/// </summary>
	public class ProjectEntityEditor : UITypeEditor
    {
        /// <summary>
        /// Pairs the text shown in the list, through DisplayMember "Name", with the instance it
        /// stands for. CompareTo orders items by Name with the culture-sensitive string comparison
        /// and throws when the other item is null, which includes the non-generic overload
        /// receiving an object that is not an InstanceItem.
        /// </summary>
        private class InstanceItem : IComparable<InstanceItem>, IComparable
        {
            private string _name;
            private Instance _value;

            public InstanceItem(string name, Instance value)
            {
                Name = name;
                Value = value;
            }

            public string Name
            {
                get
                {
                    return _name;
                }
                private set
                {
                    _name = value;
                }
            }

            public Instance Value
            {
                get
                {
                    return _value;
                }
                private set
                {
                    _value = value;
                }
            }

            int IComparable.CompareTo(object obj)
            {
                return CompareTo(obj as InstanceItem);
            }

            public int CompareTo(InstanceItem other)
            {
                if (other == null)
                    throw new ArgumentNullException("other");

                return Name.CompareTo(other.Name);
            }
        }

        /// <summary>
        /// Set by the Escape handler while the drop-down is open. EditValue reads and clears it
        /// after DropDownControl returns, so one cancel never carries over into the next edit.
        /// </summary>
        private bool _cancelled;
        /// <summary>
        /// Kept in a field so the event handlers can close the drop-down. It is replaced at the
        /// start of every EditValue call.
        /// </summary>
        private IWindowsFormsEditorService _editorService;


		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectEntityEditor"/> class.
		/// </summary>
        public ProjectEntityEditor()
        {
        }

        /// <summary>
        /// Gets the editor style used by the <see cref="EditValue"/> method.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that can be used to gain additional context information.</param>
        /// <returns>The user interface editor style.</returns>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // DropDown makes the grid show an arrow button that calls EditValue and hosts the
            // returned control under the property.
            return UITypeEditorEditStyle.DropDown;
        }

        /// <summary>
        /// Appends each instance of the entity and selects the item whose key equals selectedKey.
        /// When several instances match, the last one stays selected because SelectedIndex is
        /// overwritten each time.
        /// </summary>
        private void AddInstances(ListBox listBox, Entity entity, string selectedKey)
        {
            int i;
            foreach (Instance instance in entity.Instances)
            {
                i = listBox.Items.Add(new InstanceItem(instance.Name, instance));

                if (ProjectEntityTypeConverter.GetKey(instance) == selectedKey)
                {
                    listBox.SelectedIndex = i;
                }
            }
        }

        /// <summary>
        /// Adds each instance checked when its key appears in checkedKeys, found by a linear scan.
        /// A null checkedKeys leaves every item unchecked.
        /// </summary>
        private void AddCheckedInstances(CheckedListBox listBox, Entity entity, IEnumerable<string> checkedKeys)
        {
            bool found;

            foreach (Instance instance in entity.Instances)
            {
                found = false;

                if (checkedKeys != null)
                {
                    foreach (string name in checkedKeys)
                    {
                        if (ProjectEntityTypeConverter.GetKey(instance) == name)
                        {
                            found = true;
                            break;
                        }
                    }
                }

                listBox.Items.Add(new InstanceItem(instance.Name, instance), found);
            }
        }

        /// <summary>
        /// Edits the specified value using the editor style indicated by the <see cref="GetEditStyle"/> method.
        /// </summary>
        /// <param name="context">An <see cref="ITypeDescriptorContext"/> that can be used to gain additional context information.</param>
        /// <param name="provider">An <see cref="IServiceProvider"/> that this editor can use to obtain services.</param>
        /// <param name="value">The object to edit.</param>
        /// <returns>The new value of the object.</returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            try
            {
                // Each early return in this method hands back the incoming value unchanged, so the
                // property is not modified.
                if (provider == null || context == null)
                    return value;

                _editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (_editorService == null)
                    return value;

                Property internalProperty = GalreTo.Model.Common.PropertyAttribute.FindProperty(context);
                if (internalProperty == null)
                    return value;

                // A single-entity binding wins over a set binding. When neither is present, the
                // value is returned unchanged at the end.
                if (internalProperty.ProjectEntity != null)
                {
                    ListBox uiDataBinding = new ListBox();
                    uiDataBinding.BorderStyle = BorderStyle.None;
                    uiDataBinding.IntegralHeight = true;
                    uiDataBinding.SelectionMode =  SelectionMode.One;
                    uiDataBinding.DisplayMember = "Name";

                    // Only the single-choice list closes on a click. The checked list stays open
                    // so that several boxes can be toggled with CheckOnClick.
                    uiDataBinding.MouseClick += OnCodeFluentDataBindingClick;
                    uiDataBinding.KeyDown    += OnCodeFluentDataBindingKeyDown;
                    uiDataBinding.PreviewKeyDown += OnCodeFluentDataBindingPreviewKeyDown;

                    // The current value may be a key string, an Instance, or a raw key value; all
                    // three become one key string for comparison.
                    string key = ProjectEntityTypeConverter.GetKey(value);
                    AddInstances(uiDataBinding, internalProperty.ProjectEntity, key);

                    // The root entity's instances come first, followed by those of each descendant
                    // in the order AllDescendants yields them.
                    foreach (Entity entity in internalProperty.ProjectEntity.AllDescendants)
                        AddInstances(uiDataBinding, entity, key);

                    // Blocks until one of the handlers calls CloseDropDown.
                    _editorService.DropDownControl(uiDataBinding);

                    if (_cancelled)
                    {
                        _cancelled = false;
                        return value;
                    }

                    if (uiDataBinding.SelectedItem == null)
                        return value;

                    InstanceItem item = (InstanceItem)uiDataBinding.SelectedItem;

                    return item.Value;
                }
                else if (internalProperty.ProjectSet != null)
                {
                    CheckedListBox uiDataBinding = new CheckedListBox();
                    uiDataBinding.IntegralHeight = false;
                    uiDataBinding.CheckOnClick = true;
                    uiDataBinding.DisplayMember = "Name";

                    uiDataBinding.KeyDown += OnCodeFluentDataBindingKeyDown;
                    uiDataBinding.PreviewKeyDown += OnCodeFluentDataBindingPreviewKeyDown;

                    List<string> keys = new List<string>();

                    // A string value is a stored key list, expanded here into an
                    // InstanceCollection. Any other enumerable is read as it is. Anything else
                    // leaves every box unchecked.
                    string sentityKey = value as string;
                    IEnumerable enumerable = value as IEnumerable;

                    if (sentityKey != null)
                        enumerable = new InstanceCollection(internalProperty, internalProperty.ProjectSet.ItemEntity, sentityKey);

                    if (enumerable != null)
                    {
                        foreach (object o in enumerable)
                        {
                            string key = ProjectEntityTypeConverter.GetKey(o);
                            // Objects that yield a null or empty key are skipped and cannot match
                            // an instance.
                            if (!String.IsNullOrEmpty(key))
                                keys.Add(key);
                        }
                    }

                    AddCheckedInstances(uiDataBinding, internalProperty.ProjectSet.ItemEntity, keys);

                    foreach (Entity entity in internalProperty.ProjectSet.ItemEntity.AllDescendants)
                        AddCheckedInstances(uiDataBinding, entity, keys);

                    _editorService.DropDownControl(uiDataBinding);

                    if (_cancelled)
                    {
                        _cancelled = false;
                        return value;
                    }

                    // A new collection is built only when some row has been selected; otherwise
                    // the old value is returned as it stands.
                    if (uiDataBinding.SelectedIndices.Count == 0)
                        return value;

                    // The result holds exactly the checked items, in list order. If a row was
                    // selected but every box was cleared, the result is an empty collection.
                    InstanceCollection instances = new InstanceCollection(internalProperty, internalProperty.ProjectSet.ItemEntity, null);
                    foreach (InstanceItem key in uiDataBinding.CheckedItems)
                        instances.Add(key.Value);

                    return instances;
                }

                return value;
            }
            catch (Exception e)
            {
                // Any failure is reported and the original value is returned, so the grid keeps
                // its current value.
                ExceptionHandler.Current.Report(e);
                return value;
            }
        }

        /// <summary>
        /// Escape sets the flag before closing, so EditValue discards the selection once
        /// DropDownControl returns.
        /// </summary>
        private void OnCodeFluentDataBindingPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                _cancelled = true;
                _editorService.CloseDropDown();
            }
        }

        private void OnCodeFluentDataBindingClick(object sender, MouseEventArgs e)
        {
            // IndexFromPoint returns -1 over blank space below the items, so clicking there keeps
            // the drop-down open.
            int i = ((ListBox)sender).IndexFromPoint(e.Location);
            if (i >= 0)
                _editorService.CloseDropDown();
        }

        private void OnCodeFluentDataBindingKeyDown(object sender, KeyEventArgs e)
        {
            // Return closes the drop-down and commits the current selection, or the current checks
            // in the checked list.
            if (e.KeyCode == Keys.Return)
                _editorService.CloseDropDown();
        }
    }
}
