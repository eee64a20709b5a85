/*
 * Exception for failures while producing CodeDom, such as an enum whose underlying type has no
 * known bit width in GetFlagsEnumValueExpression. Its parameterless constructor takes the message
 * from resources, and CodeFluentCompilationException derives from it.
 */
using System;
using GalreTo.Model;
using GalreTo.Runtime;
using GalreTo.Producers.CodeDom.Resources;
using GalreTo.Runtime.Utilities;
using System.Runtime.Serialization;

namespace GalreTo.Producers.CodeDom
{
	[Serializable]
	public class CodeFluentCodeDomProducerException : GalreTo.Model.Common.CodeFluentException
	{
		public CodeFluentCodeDomProducerException() : base(SR.GetString("codeFluentCodeDomProducerException")) { }

		public CodeFluentCodeDomProducerException(string message) : base(message) { }

		public CodeFluentCodeDomProducerException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Needed with [Serializable] so the exception can be rebuilt when deserialized.
        /// </summary>
        protected CodeFluentCodeDomProducerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
	}
}
