/*
 * Exception for the trace producer. It derives straight from CodeFluentException, so handlers for
 * CodeFluentCodeDomProducerException do not catch it, and the parameterless constructor reads its
 * message from resources.
 */
using System;
using GalreTo.Model;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers.CodeDom.Resources;
using System.Runtime.Serialization;

namespace GalreTo.Producers.CodeDom
{
	[Serializable]
	public class CodeFluentTraceProducerException : GalreTo.Model.Common.CodeFluentException
	{
		public CodeFluentTraceProducerException() : base(SR.GetString("codeFluentTraceProducerException")) { }

		public CodeFluentTraceProducerException(string message) : base(message) { }

		public CodeFluentTraceProducerException(string message, Exception innerException) : base(message, innerException) { }

        protected CodeFluentTraceProducerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
	}
}
