using System;
using System.Text;
using GalreTo.Model.Common.Resources;
using GalreTo.Runtime.Utilities;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace GalreTo.Model.Common.Templating
{
    /// <summary>
    /// Provides information about an exception that occurs during runtime while CodeFluent Templating engine processes templates.
    /// </summary>
    [SerializableAttribute()]
    public class CodeFluentTemplateRuntimeException : CodeFluentTemplateException
    {
        #region Constructors

        /// <overloads>
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentTemplateRuntimeException" /> class.
        /// </summary>
        /// </overloads>
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentTemplateRuntimeException" /> class with the default properties.
        /// </summary>
        public CodeFluentTemplateRuntimeException()
            : base(SR.GetString("CodeFluentTemplateRuntimeException"))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentTemplateRuntimeException" /> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public CodeFluentTemplateRuntimeException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentTemplateRuntimeException" /> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public CodeFluentTemplateRuntimeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentTemplateRuntimeException" /> class with a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public CodeFluentTemplateRuntimeException(Exception innerException)
            : base(null, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentTemplateRuntimeException" /> class with a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="template">Object that defines a template to be transformed.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public CodeFluentTemplateRuntimeException(Template template, Exception innerException)
            : base(GetMessage(template), innerException)
        {
            // Kept so handlers can tell which template failed; null if the caller passed null.
            Template = template;
        }

        /// <summary>
        /// Falls back to the generic message when there is no template or it has no file path.
        /// </summary>
        private static string GetMessage(Template template)
        {
            if (template != null && template.FilePath != null)
                return SR.GetString("CodeFluentTemplateRuntimeException2", template.FilePath);

            return SR.GetString("CodeFluentTemplateRuntimeException");
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentTemplateRuntimeException" /> class from serialization information.
        /// </summary>
        /// <param name="info">A System.Runtime.Serialization.SerializationInfo that contains serialized object data about the exception being thrown.</param>
        /// <param name="context">A System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        protected CodeFluentTemplateRuntimeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a <see cref="Template" /> object that defines a CodeFluent Templating template for processing.
        /// </summary>
        public Template Template
        {
            get;
            private set;
        }

        #endregion
    }
}
