using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using SytaRa.License;
using System.Xml;
using System.ComponentModel;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// A custom editor that allow to edit an object with a type and a value.
    /// </summary>
    public class ObjectTypeEditor : UITypeEditor
    {
        private IWindowsFormsEditorService m_service;
        /// <summary>
        /// Fixed at construction; the public constructor passes false and ObjectTypedValueEditor
        /// passes true.
        /// </summary>
        private readonly bool m_useTypedValue;

        #region Constructors

        /// <summary>
        /// Create a new instance of <see cref="ObjectTypeEditor"/>.
        /// </summary>
        public ObjectTypeEditor() 
            : this(false)
        {
        }

        /// <summary>
        /// Create a new instance of <see cref="ObjectTypeEditor"/>.
        /// </summary>
        /// <param name="useTypedValue">if set to <c>true</c> use typed value.</param>
        protected ObjectTypeEditor(bool useTypedValue) : base()
        {
            m_useTypedValue = useTypedValue;
        }

        #endregion

        #region Overridden

        /// <summary>
        /// Gets the edit style.
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId = "context")]
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal means the property grid shows a button that opens the dialog, not a drop-down.
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Displays the UI for value selection.
        /// </summary>
        /// <param name="context">The context in which the editor is used.</param>
        /// <param name="provider">The runtime service via which an editor can determine what resources are available for it to use if needed.</param>
        /// <param name="value">The object to edit.</param>
        /// <returns>The value of the edited object.</returns>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without a provider or editor service no dialog can be shown, so the base behavior
            // decides the result.
            if (provider == null)
            {
                return base.EditValue(context, provider, value);
            }

            try
            {
                // Kept in a field and overwritten on every edit, so one instance should not serve
                // overlapping edits.
                m_service = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                if (m_service == null)
                {
                    return base.EditValue(context, provider, value);
                }

                ObjectTypeEditorForm form = new ObjectTypeEditorForm(m_useTypedValue);
                // The incoming value is handed to the form so the dialog opens showing the current
                // value.
                form.TypedValue = value;
                if (m_service.ShowDialog(form) == System.Windows.Forms.DialogResult.OK)
                {
                    return form.TypedValue;
                }

                // Cancel or any non-OK result falls back to the base result instead of the form's
                // value.
                return base.EditValue(context, provider, value);
            }
            catch (Exception e)
            {
                // Any failure is reported and then treated like a cancel, so the property grid
                // never sees the exception.
                ExceptionHandler.Current.Report(e);
                return base.EditValue(context, provider, value);
            }
        }

        #endregion

        #region Typed Value

        /// <summary>
        /// Use in the <see cref="ObjectTypedValueEditor"/> to store edited value, or <see cref="String"/>.
        /// </summary>
        [Editor(typeof(ObjectTypedValueEditor), typeof(UITypeEditor))]
        public sealed class TypedValue
        {
            /// <summary>
            /// Literal holds the value text; it is the only field that Write requires.
            /// </summary>
            private string m_literal;
            private string m_cultureName;
            private string m_typeName;
            private bool m_isArray;

            /// <summary>
            /// Create a new instance of <see cref="TypedValue"/>.
            /// </summary>
            public TypedValue()
            {
            }

            /// <summary>
            /// Gets or sets the literal.
            /// </summary>
            /// <value>The literal.</value>
            public string Literal
            {
                get { return m_literal; }
                set { m_literal = value; }
            }

            /// <summary>
            /// Gets or sets the name of the culture.
            /// </summary>
            /// <value>The name of the culture.</value>
            public string CultureName
            {
                get { return m_cultureName; }
                set { m_cultureName = value; }
            }

            /// <summary>
            /// Gets or sets the name of the type.
            /// </summary>
            /// <value>The name of the type.</value>
            public string TypeName
            {
                get { return m_typeName; }
                set { m_typeName = value; }
            }

            /// <summary>
            /// Gets or sets a value indicating whether this instance is array.
            /// </summary>
            /// <value><c>true</c> if this instance is array; otherwise, <c>false</c>.</value>
            public bool IsArray
            {
                get { return m_isArray; }
                set { m_isArray = value; }
            }

            /// <summary>
            /// See <see cref="Object.ToString"/>.
            /// </summary>
            /// <returns>A string describing the literal, the type name and the culture.</returns>
            public override string ToString()
            {
                // Nulls print as empty text, for example Literal="" TypeName="" Culture="".
                return "Literal=\"" + this.Literal + "\" TypeName=\"" + this.TypeName + "\" Culture=\"" + this.CultureName + "\"";
            }

            /// <summary>
            /// Read the typed value from a XML element.
            /// </summary>
            /// <param name="element">The element.</param>
            /// <param name="name">The name.</param>
            /// <returns>The typed value instance.</returns>
            public static TypedValue Read(XmlElement element, string name)
            {
                if (element == null)
                {
                    throw new ArgumentNullException(DesignConstants.element);
                }

                TypedValue value = new TypedValue();
                // Attribute names derive from name: for "Default" the culture, type and array
                // flags sit in "Default" plus the Culture, Type and IsArray suffixes.
                value.Literal = XmlUtilities.GetAttribute<string>(element, name, null);
                value.CultureName = XmlUtilities.GetAttribute<string>(element, name + DesignConstants.Culture, null);
                value.TypeName = XmlUtilities.GetAttribute<string>(element, name + DesignConstants.Type, null);
                // A missing array attribute reads as false, matching Write, which omits it when
                // false.
                value.IsArray = XmlUtilities.GetAttribute(element, name + DesignConstants.IsArray, false);
                return value;
            }

            /// <summary>
            /// Write the typed value to a XML element.
            /// </summary>
            /// <param name="element">The element.</param>
            /// <param name="name">The name.</param>
            public void Write(XmlElement element, string name)
            {
                if (element == null)
                {
                    throw new ArgumentNullException(DesignConstants.element);
                }

                // Write throws if Literal is null, so a value read from an element without the
                // main attribute cannot be written back unchanged.
                if (this.Literal == null)
                {
                    throw new InvalidOperationException();
                }

                XmlUtilities.SetAttribute(element, name, this.Literal);
                // Empty culture or type names are left out rather than written as empty
                // attributes, and Read turns a missing one into null.
                if (!string.IsNullOrEmpty(this.CultureName))
                {
                    XmlUtilities.SetAttribute(element, name + DesignConstants.Culture, this.CultureName);
                }
                if (!string.IsNullOrEmpty(this.TypeName))
                {
                    XmlUtilities.SetAttribute(element, name + DesignConstants.Type, this.TypeName);
                }
                if (this.IsArray)
                {
                    // Written as lower-case "true" to match XML boolean text.
                    XmlUtilities.SetAttribute(element, name + DesignConstants.IsArray, this.IsArray.ToString().ToLowerInvariant());
                }
            }
        }

        #endregion
    }
}
