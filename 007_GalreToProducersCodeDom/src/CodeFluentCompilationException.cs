/*
 * Exception for compilation failures. Since it derives from CodeFluentCodeDomProducerException, a
 * handler for that type also catches this one, and the parameterless constructor reads its message
 * from resources.
 */
using System;
using System.Text;
using GalreTo.Producers.CodeDom.Resources;
using GalreTo.Model;
using System.Runtime.Serialization;

namespace GalreTo.Producers.CodeDom
{
	[Serializable]
	public class CodeFluentCompilationException : CodeFluentCodeDomProducerException
	{
		public CodeFluentCompilationException() : base(SR.GetString("codeFluentCompilationException")) { }

		public CodeFluentCompilationException(string message) : base(message) { }

		public CodeFluentCompilationException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Lets the serializable exception be rebuilt on deserialization.
        /// </summary>
        protected CodeFluentCompilationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
	}
}
