namespace GalreTo.Producers.UI
{
    using System;
    using GalreTo.Runtime.UI;

    /// <summary>
    /// Holds the options templates write with: the form mode, and the renderer type it selects
    /// unless one is set.
    /// </summary>
    public class WriterOptions
    {
        private RendererType? _rendererType;

        /// <summary>
        /// Initializes a new instance of the <see cref="WriterOptions"/> class.
        /// </summary>
        /// <param name="template">The template that created the options.</param>
        public WriterOptions(BaseTemplate template)
        {
            if (template == null)
            {
                throw new ArgumentNullException("template");
            }
            this.Template = template;
            this.Mode = FormMode.ReadOnly;
        }

        /// <summary>
        /// Gets the template that created the options.
        /// </summary>
        public BaseTemplate Template
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the form mode.
        /// </summary>
        public FormMode Mode
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the renderer type. Unless set, it follows the mode: read renderers in read
        /// only mode, edit renderers in edit mode and insert renderers in insert mode.
        /// </summary>
        public RendererType RendererType
        {
            get
            {
                if (_rendererType.HasValue)
                {
                    return _rendererType.Value;
                }

                switch (this.Mode)
                {
                    case FormMode.Edit:
                        return RendererType.Edit;

                    case FormMode.Insert:
                        return RendererType.Insert;

                    default:
                        return RendererType.Read;
                }
            }
            set
            {
                _rendererType = value;
            }
        }
    }
}
