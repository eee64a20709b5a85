namespace GalreTo.Model.Design
{
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// Provides capabilities for a control that providing values editor for an object design property.
    /// </summary>
    /// <remarks>
    /// The interface is used by <see cref="EditorControl.Editor"/>.
    /// </remarks>
    public interface IEditorControl
    {
        /// <summary>
        /// Gets the border style if the control is hosted inside a form.
        /// </summary>
        /// <value>A <see cref="FormBorderStyle"/> value.</value>
        FormBorderStyle HostBorderStyle { get; }
        /// <summary>
        /// Gets the title if the control is hosted inside a form.
        /// </summary>
        /// <value>A title.</value>
        string HostTitle { get; }
        /// <summary>
        /// Gets the tool tip of the the control if the control is hosted inside a form.
        /// </summary>
        /// <value>A tool tip.</value>
        string HostTooltip { get; }
        /// <summary>
        /// Gets the control.
        /// </summary>
        /// <value>A <see cref="Control"/>.</value>
        Control Child { get; }
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>A value.</value>
        object Value { get; set; }
        /// <summary>
        /// Gets or sets the context.
        /// </summary>
        /// <value>A context.</value>
        ITypeDescriptorContext Context { get; set; }
        /// <summary>
        /// Commits changes if pending
        /// </summary>
        void Commit();
    }
}
