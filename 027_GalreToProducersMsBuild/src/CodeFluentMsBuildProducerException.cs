using System;
using System.Text;
using System.Runtime.Serialization;
using System.CodeDom.Compiler;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Templating;
using GalreTo.Model.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers.CodeDom;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom;
using GalreTo.Producers.MsBuild.Resources;
using Microsoft.Build.BuildEngine;
using MsProject = Microsoft.Build.BuildEngine.Project;
using Microsoft.Build.Framework;
using System.Drawing.Design;

namespace GalreTo.Producers.MsBuild
{
/// <summary>
/// Exception class for MsBuild Producer.
/// </summary>
    [Serializable]
	public class CodeFluentMsBuildProducerException : CodeFluentException
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentMsBuildProducerException"/> class.
		/// </summary>
		public CodeFluentMsBuildProducerException()
            : base(SR.GetString("codeFluentMsBuildProducerException")) 
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentMsBuildProducerException"/> class with a specified error message.
		/// </summary>
		/// <param name="message">Exception message.</param>
		public CodeFluentMsBuildProducerException(string message)
            : base(message) 
		{
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="CodeFluentMsBuildProducerException"/> class with a specified error message and nested exception.
		/// </summary>
		/// <param name="message">Exception message.</param>
		/// <param name="innerException">Nested exception.</param>
        public CodeFluentMsBuildProducerException(string message, Exception innerException) 
            : base(message, innerException)
		{
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentMsBuildProducerException"/> class with serialized data.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"></see> object that holds the serialized object data.</param>
        /// <param name="context">A <see cref="StreamingContext"></see> structure that contains the source and destination of the serialized stream.</param>
        protected CodeFluentMsBuildProducerException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
