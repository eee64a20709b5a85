/*
 * Edits a node's Message objects in a grid and writes the edits back. Constructor flags pick one
 * of three modes: message set, with an EditorClass column plus one string column per culture; enum
 * or entity, where an EditorName column goes first and duplicate rows are rejected; or plain.
 * Descriptors builds the columns once. AddNewFromSource gives each new row those same columns, and
 * ValidateCell checks each cell against the rows above it. Commit maps the edited rows onto
 * Message objects, adds newly created ones to the node, and removes the messages of rows that are
 * no longer in the list.
 */
using System;
using System.Windows.Forms;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Design;
using System.Collections.Generic;
using System.Globalization;
using System.ComponentModel;
using GalreTo.Model.Common.Design;
using GalreTo.Model;

namespace GalreTo.Model.Common.View
{
    internal class MessageGridView : ModelPropertyGrid
    {
        /// <summary>
        /// Message-set mode; it takes precedence over the other flags in ValidateCell, Commit and
        /// Descriptors.
        /// </summary>
        private bool _isMessageSet;
        private bool _isEdit;
        /// <summary>
        /// Read only by Descriptors: when set (and not in message-set mode), Logical-level
        /// properties are added to the Conceptual ones.
        /// </summary>
        private bool _isLocal;
        private bool _isEnums;
        /// <summary>
        /// One grid column per culture in message-set mode; Commit walks the same list to match
        /// each column to a Message.
        /// </summary>
        private List<CultureInfo> _cultures;
        /// <summary>
        /// Built lazily on the first Descriptors read and then reused, so later changes to the
        /// flags or cultures do not alter the columns.
        /// </summary>
        private List<DynamicObjectProperty> _descriptors;

        // names of the Message properties shown as columns
        private const string ColumnType = "EditorClass";
        /// <summary>
        /// ColumnName and ColumnDefaultValue hold the same text, so checks against either constant
        /// match the same EditorName column.
        /// </summary>
        private const string ColumnName = "EditorName";
        private const string ColumnDefaultValue = "EditorName";
        private const string ColumnValue = "Value";

        /// <summary>
        /// The control argument sets _isEnums, entity sets _isEdit, and isEdit sets _isLocal, so
        /// callers must pass them in exactly that order.
        /// </summary>
        public MessageGridView(ITypeDescriptorContext context, List<CultureInfo> cultures, bool control, bool entity, bool isMessageSet, bool isEdit)
            : base(context, typeof(Message))
        {
            this.ColumnSortMode = DataGridViewColumnSortMode.Automatic;
            this._cultures = cultures;
            this._isEnums = control;
            this._isEdit = entity;
            this._isMessageSet = isMessageSet;
            this._isLocal = isEdit;
            this.AllowUserToMoveRows = false;
        }

        /// <summary>
        /// Prefixes the node text in brackets, so a node shown as Customer gives " [Customer]"
        /// followed by the entity resource text. With no node the prefix is null and only the
        /// resource text remains, and the enum title never takes a prefix.
        /// </summary>
        public override string Title
        {
            get
            {
                string nodeName;

                Node node = TypeNameEditor.GetNode(this.Context);
                if (node != null)
                {
                    nodeName = " [" + Node.GetNodeText(node) + "]";
                }
                else
                {
                    nodeName = null;
                }

                if (this._isEnums)
                {
                    return DesignResources.EnumResources;
                }
                if (this._isEdit)
                {
                    return nodeName + DesignResources.EntityResources;
                }
                return nodeName + DesignResources.ErrorMessageResources;
            }
        }

        protected override ImageLibraryIndex IconLibraryIndex
        {
            get { return ImageLibraryIndex.CodeFluentMessage; }
        }

        /// <summary>
        /// Returns an error text for the cell, or null when the cell is accepted. Each check scans
        /// only the rows above the cell, so among rows whose EditorName reads "A", "B", "A", only
        /// the third row is flagged and the first stays valid.
        /// </summary>
        protected override string ValidateCell(DataGridViewCell cell)
        {
            if (this._isMessageSet)
            {
                if (!this._isEnums && !this._isEdit) // ErrorMessages
                {
                    if (cell.RowIndex >= 0 && cell.RowIndex < this.BindingSource.Count)
                    {
                        if (cell.OwningColumn.Name == ColumnName)
                        {
                            string messageSet = ((DynamicMessage)this.BindingSource[cell.RowIndex]).EditorName;
                            for (int i = cell.RowIndex - 1; i >= 0; i--)
                            {
                                if (messageSet == ((DynamicMessage)this.BindingSource[i]).EditorName)
                                {
                                    return DesignResources.MessageSetError_WithSameNameAlreadyExists;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The enum and entity variants of message-set mode run the same EditorName
                    // scan, but they report the duplicate-value message.
                    if (cell.RowIndex >= 0 && cell.RowIndex < this.BindingSource.Count)
                    {
                        if (cell.OwningColumn.Name == ColumnDefaultValue)
                        {
                            string def = ((DynamicMessage)this.BindingSource[cell.RowIndex]).EditorName;
                            for (int i = cell.RowIndex - 1; i >= 0; i--)
                            {
                                if (def == ((DynamicMessage)this.BindingSource[i]).EditorName)
                                {
                                    return DesignResources.EnumValueError_WithSameValueAlreadyExists;
                                }
                            }
                        }
                    }
                }
            }
            else if (this._isEnums || this._isEdit)
            {
                // Outside message-set mode, the whole row is compared with DynamicMessage.Equals,
                // so the same test runs whichever of these columns the cell is in.
                if (cell.RowIndex >= 0 && cell.RowIndex < this.BindingSource.Count)
                {
                    if (cell.OwningColumn.Name == ColumnDefaultValue ||
                        cell.OwningColumn.Name == ColumnName ||
                        cell.OwningColumn.Name == ColumnValue)
                    {
                        DynamicMessage messageError = (DynamicMessage)this.BindingSource[cell.RowIndex];
                        for (int i = cell.RowIndex - 1; i >= 0; i--)
                        {
                            // What counts as a duplicate here is decided entirely by
                            // DynamicMessage.Equals, and only the text of the returned error
                            // depends on _isEnums.
                            if (messageError.Equals((DynamicMessage)this.BindingSource[i]))
                            {
                                if (this._isEnums)
                                {
                                    return DesignResources.EnumValueError_WithSameDefaultValueOrNameAlreadyExistsForSameCulture;
                                }
                                return DesignResources.EntityParameterError_WithSameNameOrLabelAlreadyExistsForSameCulture;
                            }
                        }
                    }
                }
            }

            return null;
        }

        protected override void OnCellValueChanged(DataGridViewCellEventArgs e)
        {
            base.OnCellValueChanged(e);
            // hack to re-validate all column in entity param editor
            if (!this._isMessageSet)
            {
                // The duplicate test in ValidateCell compares whole rows, so editing one column
                // can change the outcome for the row's other cells. Those cells are invalidated so
                // they redraw with the current state.
                if (this._isEnums || this._isEdit)
                {
                    for (int i = 0; i < this.Columns.Count; i++)
                    {
                        if (i != e.ColumnIndex)
                        {
                            this.InvalidateCell(i, e.RowIndex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The second DynamicMessage argument is true only in message-set mode, so the row is built
        /// for per-culture editing there. Every descriptor is added so the new row carries the same
        /// columns as the grid, and the row goes into the BindingSource before it is returned.
        /// </summary>
        protected override object AddNewFromSource()
        {
            DynamicMessage m;
            if (this._isMessageSet)
            {
                m = new DynamicMessage(TypeNameEditor.GetProject(this.Context), true/*local*/, null, this._isEnums, this._isEdit);
            }
            else
            {
                m = new DynamicMessage(TypeNameEditor.GetProject(this.Context), false, null, this._isEnums, this._isEdit);
            }

            foreach (DynamicObjectProperty descriptor in this.Descriptors)
            {
                m.Properties.Add(descriptor);
            }

            this.BindingSource.Add(m);

            return m;
        }
        
        /// <summary>
        /// Rows in list are the grid's current rows, and original is the set of rows loaded at the
        /// start. Each row is written back and then removed from original, so whatever remains in
        /// original afterwards is a row the user deleted.
        /// </summary>
        public override void Commit(IWin32Window owner, GalreTo.Runtime.Utilities.SortableBindingList<object> list, GalreTo.Runtime.Utilities.SortableBindingList<object> original, System.Collections.IList collection)
        {
            Node node = TypeNameEditor.GetNode(this.Context);
            foreach (DynamicMessage o in list)
            {
                // Per-culture rows fan out into one Message per culture that has a value. An
                // existing Message with an equal Culture is updated in place, and a new one is
                // created and added to the node only when none matches.
                if (o.IsProjectEdit)
                {
                    foreach (CultureInfo culture in this._cultures)
                    {
                        object tmpValue;
                        if (o.TryGetPropertyValue(culture.Name, out tmpValue))
                        {
                            Message message = null;
                            foreach (Message message2 in o.Messages)
                            {
                                if (message2.Culture.Equals(culture))
                                {
                                    message = message2;
                                    break;
                                }
                            }

                            // The flag is captured before message is replaced, so only Messages
                            // created here are added to node.Messages further down.
                            bool add = message == null;
                            if (message == null)
                            {
                                message = new Message();
                                message.EditorCulture = culture;
                            }

                            object columnValue;
                            if (o.TryGetPropertyValue(ColumnType, out columnValue))
                            {
                                message.EditorClass = ConvertUtilities.ChangeType<string>(columnValue);
                            }

                            message.Value = ConvertUtilities.ChangeType<string>(tmpValue);

                            if (this._isEnums || this._isEdit)
                            {
                                if (o.TryGetPropertyValue(ColumnDefaultValue, out columnValue))
                                {
                                    message.EditorName = ConvertUtilities.ChangeType<string>(columnValue);
                                }
                            }

                            if (add)
                            {
                                node.Messages.Add(message);
                            }
                        }
                    }
                }
                else
                {
                    // A single-message row copies each of its properties onto the Message by
                    // reflection, matching descriptor names to Message property names after
                    // converting each value to the descriptor's type.
                    Message message = o.Message;
                    if (message == null) { message = new Message(); }

                    Type type = message.GetType();
                    foreach (PropertyDescriptor descriptor in o.Properties)
                    {
                        object tmpValue;

                        if (o.TryGetPropertyValue(descriptor.Name, out tmpValue))
                        {
                            tmpValue = ConvertUtilities.ChangeType(tmpValue, descriptor.PropertyType);
                            type.GetProperty(descriptor.Name).SetValue(message, tmpValue, null);
                        }
                    }

                    if (this._isEnums || this._isEdit)
                    {
                        // get value for DefaultValue
                        object tmpValue;
                        if (o.TryGetPropertyValue(ColumnDefaultValue, out tmpValue))
                        {
                            message.EditorName = ConvertUtilities.ChangeType<string>(tmpValue);
                        }
                    }

                    // A row with no backing Message got a fresh one above, and only that new
                    // Message is attached to the node.
                    if (o.Message == null)
                    {
                        node.Messages.Add(message);
                    }

                }
                original.Remove(o);
            }

            // Deleted rows take their Messages out of the passed collection: every Message for a
            // per-culture row, or the single Message when the row has one.
            foreach (DynamicMessage o in original)
            {
                if (o.IsProjectEdit)
                {
                    foreach (Message message in o.Messages)
                    {
                        collection.Remove(message);
                    }
                }
                else
                {
                    if (o.Message != null)
                    {
                        collection.Remove(o.Message);
                    }
                }
            }
        }

        /// <summary>
        /// In message-set mode the columns are EditorClass followed by one string column per
        /// culture, named by DynamicMessage.GetCultureName, with a multiline editor and
        /// PropertyGridViewAttribute(300). The other modes take the Message properties at the
        /// Conceptual level, adding the Logical level when _isLocal is set.
        /// </summary>
        public override List<DynamicObjectProperty> Descriptors
        {
            get
            {
                if (this._descriptors == null)
                {
                    if (this._isMessageSet)
                    {
                        this._descriptors = new List<DynamicObjectProperty>();
                        this._descriptors.Add(new DynamicObjectProperty(TypeDescriptor.GetProperties(typeof(Message))[ColumnType]));
                        foreach (CultureInfo culture in this._cultures)
                        {
                            string propertyName = DynamicMessage.GetCultureName(culture);
                            Type propertyType = typeof(string);
                            System.Attribute[] attributes = new System.Attribute[] {
                            new EditorAttribute(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))
                            , new PropertyGridViewAttribute(300)
                        };
                            DynamicObjectProperty descriptor = new DynamicObjectProperty(propertyName, propertyType, attributes);
                            this._descriptors.Add(descriptor);
                        }
                    }
                    else if (this._isLocal)
                    {
                        this._descriptors = this.GetDescriptors(ModelLevel.Conceptual, ModelLevel.Logical);
                    }
                    else
                    {
                        this._descriptors = this.GetDescriptors(ModelLevel.Conceptual);
                    }

                    // Enum and entity grids get the EditorName column inserted at index 0, so it
                    // comes first in every mode.
                    if (this._isEnums || this._isEdit)
                    {
                        this._descriptors.Insert(0, new DynamicObjectProperty(TypeDescriptor.GetProperties(typeof(Message))[ColumnDefaultValue]));
                    }
                }

                return this._descriptors;
            }
        }
    }
}
