using System;
using System.Reflection;
using GalreTo.Model.Common.Resources;
using GalreTo.Runtime.Utilities;
using System.Security.Permissions;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Collections;
using System.IO;
using System.Text;
using System.Diagnostics;

namespace GalreTo.Model.Common.Templating
{
    /// <summary>
    /// Provides information about an exception that occurs while CodeFluent Templating engine processes templates.
    /// </summary>
    [SerializableAttribute()]
    public class CodeFluentTemplateException : CodeFluentException
    {
        /// <summary>
        /// Set only by the constructor taking simpleMessage; null otherwise, and then Message is
        /// used.
        /// </summary>
        private readonly string _simpleMessage;

        #region Constructors

        /// <overloads>
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentTemplateException" /> class.
        /// </summary>
        /// </overloads>
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentTemplateException" /> class with the default properties.
        /// </summary>
        public CodeFluentTemplateException()
            : base(SR.GetString("codeFluentTemplateException"))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentTemplateException" /> class with a specified template and template directive processor.
        /// </summary>
        /// <param name="template">Object that defines a template to be transformed.</param>
        /// <param name="innerException">The exception that is the underlying cause of the current exception.</param>
        public CodeFluentTemplateException(Template template, COMException innerException)
            : base(SR.GetString("codeFluentTemplateException2", template.FilePath, template.Language.ToString()), innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentTemplateException" /> class with a specified template, line number, column number, line, error number, and error description.
        /// </summary>
        /// <param name="template">Object that defines a template to be transformed.</param>
        /// <param name="source">Error Source.</param>
        /// <param name="description">Error Description.</param>
        /// <param name="line">The line in the template in which the error occurs.</param>
        /// <param name="column">The column in the line in which the error occurs.</param>
        /// <param name="number">The error number.</param>
        /// <param name="text">The source text of the line in which the error occurs.</param>
        public CodeFluentTemplateException(Template template, string source, string description, int line, int column, int number, string text)
            : base(SR.GetString("codeFluentTemplateException3", template.FilePath, template.Language.ToString(), number, source, description, line, column, text))
        {
            // Source here replaces the default from Exception with the error source given by the
            // caller.
            Source = source;
            Description = description;
            Line = line;
            Column = column;
            Number = number;
            Text = text;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentTemplateException" /> class with a specified template, line number, column number, line, error number, and error description.
        /// </summary>
        /// <param name="template">Object that defines a template to be transformed.</param>
        /// <param name="source">Error Source.</param>
        /// <param name="description">Error Description.</param>
        /// <param name="line">The line in the template in which the error occurs.</param>
        /// <param name="column">The column in the line in which the error occurs.</param>
        /// <param name="number">The error number.</param>
        public CodeFluentTemplateException(Template template, string source, string description, int line, int column, int number)
            : base(SR.GetString("codeFluentTemplateException4", template.FilePath, template.Language.ToString(), number, source, description, line, column))
        {
            Source = source;
            Description = description;
            Line = line;
            Column = column;
            Number = number;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentTemplateException" /> class with a specified template, method name and method parameters.
        /// </summary>
        /// <param name="template">Object that defines a template to be transformed.</param>
        /// <param name="filePath">The transformation or preprocessing template path for which the error occurs.</param>
        /// <param name="methodName">The name of the method that the supported engine calls to perform the transformation or preprocessing.</param>
        /// <param name="parameters">An array of parameters that are passed to the method that is specified by the methodName parameter.</param>
        /// <param name="innerException">The exception that is the underlying cause of the current exception.</param>
        public CodeFluentTemplateException(Template template, string filePath, string methodName, object[] parameters, Exception innerException)
            : this(GetMessage(innerException), GetSimpleMessage(filePath), innerException)
        {
        }

        /// <summary>
        /// The short form used in place of the full message when this exception is itself unwound
        /// by AddInformation.
        /// </summary>
        private static string GetSimpleMessage(string filePath)
        {
            return SR.GetString("codeFluentTemplateException10", filePath);
        }

        /// <summary>
        /// Flattens the inner exception chain into one message, one entry per line, in the order
        /// AddInformation collects them.
        /// </summary>
        private static string GetMessage(Exception innerException)
        {
            ArrayList list = new ArrayList();

            AddInformation(list, innerException);

            StringBuilder b = new StringBuilder();
            foreach (string part in list)
            {
                if (b.Length > 0)
                    b.Append(Environment.NewLine);

                b.Append(part);
            }

            return b.ToString();
        }

        /// <summary>
        /// Walks the chain depth first: each exception adds its own entries before its inner
        /// exception's.
        /// </summary>
        private static void AddInformation(ArrayList list, Exception exception)
        {
            if (exception == null)
                return;

            // TargetInvocationException only wraps the real failure from the reflected call, so it
            // adds nothing of its own and only its inner exception is visited.
            if (!(exception is TargetInvocationException))
            {
                // A runtime exception's own message just names the template, so only its inner
                // exception is reported here.
                if (exception is CodeFluentTemplateRuntimeException)
                {
                    // The inner exception is visited here, and the method returns so it is not
                    // visited again at the end of this method.
                    if (exception.InnerException != null)
                        AddInformation(list, exception.InnerException);
                    return;
                }
                else
                {
                    bool found = false;
                    // Passing true asks for file and line information, which exists only where
                    // debug symbols were emitted for the generated code.
                    StackTrace st = new StackTrace(exception, true);
                    for (int i = 0; i < st.FrameCount; i++)
                    {
                        StackFrame sf = st.GetFrame(i);
                        // Only frames in generated template code, recognised by the default temp
                        // namespace, can be mapped back to a template source file.
                        if (sf.GetMethod().DeclaringType.Namespace == Template.GetDefaultTempNamespace())
                        {
                            string fileName = sf.GetFileName();
                            if (!string.IsNullOrEmpty(fileName))
                            {
                                int colNumber = sf.GetFileColumnNumber();
                                int lineNumber = sf.GetFileLineNumber();
                                string fileName2 = null;
                                if (File.Exists(fileName))
                                {
                                    // Only the first 30 lines are scanned for the header naming
                                    // the original template; the last match found wins.
                                    foreach (string line in IOUtilities.FileReadLines(fileName, null, 30))
                                    {
                                        string lin = line.Trim();
                                        int index = lin.IndexOf("OriginalFilePath:");
                                        if (index >= 0)
                                            fileName2 = lin.Substring(index + "OriginalFilePath:".Length);
                                    }
                                }
                                // Each matching frame adds a location line plus an excerpt, so a
                                // deep template call stack gives several pairs.
                                if (fileName2 != null)
                                    list.Add("Template Source File '" + fileName + "', Ln " + lineNumber + ", Col " + colNumber + ", Template File '" + fileName2 + "'");
                                else
                                    list.Add("Template Source File '" + fileName + "', Ln " + lineNumber + ", Col " + colNumber);

                                {string message;

                                // A nested template exception gives its short message so the full
                                // chain text is not repeated inside the excerpt.
                                var cf = exception as CodeFluentTemplateException;
                                if (cf != null && cf._simpleMessage != null)
                                    message = cf._simpleMessage;
                                else
                                    message = exception.Message;

                                // Column is made zero-based for the excerpt while the line stays
                                // as reported; 10 sets how much text around the spot is shown.
                                list.Add(ConvertUtilities.ExtractFileText(fileName, Encoding.Default, colNumber - 1, lineNumber, 10, message));
                                found = true;

                            }}
                        }
                    }

                    // With no frame in generated code, such as code without symbols, the plain
                    // message is used instead.
                    if (!found)
                        list.Add(exception.Message);
                }
            }

            if (exception.InnerException != null)
                AddInformation(list, exception.InnerException);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentTemplateException" /> class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public CodeFluentTemplateException(string message)
            : base(message)
        {
        }
        /// <summary>
        /// simpleMessage is used only when this exception becomes the inner exception of a later
        /// one.
        /// </summary>
        public CodeFluentTemplateException(string message, string simpleMessage, Exception innerException)
            : base(message, innerException)
        {
            _simpleMessage = simpleMessage;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentTemplateException" /> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public CodeFluentTemplateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentTemplateException" /> class with a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public CodeFluentTemplateException(Exception innerException)
            : base(null, innerException)
        {
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentTemplateException" /> class from serialization information.
        /// </summary>
        /// <param name="info">A System.Runtime.Serialization.SerializationInfo that contains serialized object data about the exception being thrown.</param>
        /// <param name="context">A System.Runtime.Serialization.StreamingContext that contains contextual information about the source or destination.</param>
        protected CodeFluentTemplateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a description of the error that is more complete than the error description provided by the System.SystemException.Message property.
        /// </summary>
        public string Description
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the line in the template in which the error occurs.
        /// </summary>
        public int Line
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the column in the line in which the error occurs.
        /// </summary>
        public int Column
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the descriptive error number.
        /// </summary>
        public int Number
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the source text of the line in which the error occurs.
        /// </summary>
        public string Text
        {
            get;
            private set;
        }

        #endregion
    }
}
