/*
 * Exception for template errors, with the usual constructors including the serialization one. Code
 * in this assembly can attach an extra SourceCodeErrorHighlight string.
 */
using System;
using System.Runtime.Serialization;
namespace GalreTo.Runtime.TemplateEngine
{
    [Serializable]
    public class TemplateException : Exception
    {
        public TemplateException() : base ("Template Exception")
        {
        }
        public TemplateException(String message) : base(message)
        {
        }
        public TemplateException(Exception innerException) : base(null, innerException)
        {
        }
        public TemplateException(String message, Exception innerException)
            : base(message, innerException)
        {
        }
        protected TemplateException(
            SerializationInfo info,
            StreamingContext context)
            : base(info, context)
        {
        }
        public String SourceCodeErrorHighlight { get; internal set; }
    }
}
