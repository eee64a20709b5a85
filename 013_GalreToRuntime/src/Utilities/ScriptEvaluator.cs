using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using GalreTo.Runtime.Resources;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Evaluates the code, as a function or as a procedure.
    /// </summary>
    public sealed class ScriptEvaluator
	{
        /// <summary>
        /// Method name.
        /// </summary>
        public const string MethodName = "EvalMethod";

        /// <summary>
        /// Default language.
        /// </summary>
        public const string DefaultLanguage = "javascript";

        private object _scriptControl;
        private readonly string[] _argumentNames;

        /// <summary>
        /// Gets a COM object instance.
        /// </summary>
        private object ScriptControl
        {
            get
            {
                if (_scriptControl == null)
                {
                    try
                    {
                        Type scriptControlType = Type.GetTypeFromProgID("scriptcontrol", true);
                        _scriptControl = Activator.CreateInstance(scriptControlType);
                    }
                    catch (COMException exception)
                    {
                        if (exception.ErrorCode == -2147221005 || exception.ErrorCode == -2147221164)
                        {
                            if (GalreToContext.Is64BitsProcess)
                                throw new ScriptEvaluatorException(SR.GetString("scriptEvaluatorScriptControlNotInstalled2"), exception);
                            throw new ScriptEvaluatorException(SR.GetString("scriptEvaluatorScriptControlNotInstalled"), exception);
                        }
                        throw;
                    }
                }
                return _scriptControl;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we are generating a procedure or not (a function).
        /// </summary>
        /// <value>True if we are creating a procedure, false if we are creating a function.</value>
        public bool IsProcedure { get; private set; }

        /// <summary>
        /// Gets a value indicating whether we are generating a function or not (a procedure).
        /// </summary>
        /// <value>True if we are creating a function, false if we are creating a procedure.</value>
        public bool IsFunction
        {
            get { return !this.IsProcedure; }
        }

        /// <summary>
        /// Gets the code.
        /// </summary>
        /// <value>Code.</value>
        public string Code { get; private set; }

        /// <summary>
        /// Gets the language.
        /// </summary>
        /// <value>Language.</value>
        public string Language { get; private set; }

        /// <summary>
        /// Gets the allow UI.
        /// </summary>
        /// <value>The allow UI.</value>
        public bool AllowUI { get; private set; }

        /// <param name="code">Code, function or procedure, to evaluate.</param>
        /// <param name="isProcedure">True to evaluate a procedure (expression uses '' prefix, need 'return'), false for a function.</param>
        public ScriptEvaluator(string code, bool isProcedure) : this(code, isProcedure, (string[])null) { }

        /// <param name="code">Code, function or procedure, to evaluate.</param>
        /// <param name="isProcedure">True to evaluate a procedure (expression uses '' prefix, need 'return'), false for a function.</param>
        /// <param name="argumentNames">Arguments names to pass (initialize with empty array to avoid defining parameters with the first call to <see cref="Evaluate()"/>).</param>
        public ScriptEvaluator(string code, bool isProcedure, params string[] argumentNames) : this(code, isProcedure, null, false, argumentNames) { }

        /// <param name="code">Code, function or procedure, to evaluate.</param>
        /// <param name="isProcedure">True to evaluate a procedure (expression uses '' prefix, need 'return'), false for a function.</param>
        /// <param name="language">Language, default is JavaScript.</param>
        /// <param name="allowUI">True to authorize the display of user interface, false otherwise.</param>
        /// <param name="argumentNames">Arguments names to pass (initialize with empty array to avoid defining parameters with the first call to <see cref="Evaluate()"/>).</param>
        public ScriptEvaluator(string code, bool isProcedure, string language, bool allowUI, params string[] argumentNames) : this(code, isProcedure, language, allowUI, int.MinValue, argumentNames) { }

        /// <param name="code">Code, function or procedure, to evaluate.</param>
        /// <param name="isProcedure">True to evaluate a procedure (expression uses '' prefix, need 'return'), false for a function.</param>
        /// <param name="language">Language, default is JavaScript.</param>
        /// <param name="allowUI">True to authorize the display of user interface, false otherwise.</param>
        /// <param name="timeout">Timeout, -1 to have the default value, 0 for infinite wait, x otherwise x being the number of milliseconds to wait.</param>
        /// <param name="argumentNames">Arguments names to pass (initialize with empty array to avoid defining parameters with the first call to <see cref="Evaluate()"/>).</param>
        public ScriptEvaluator(string code, bool isProcedure, string language, bool allowUI, int timeout, params string[] argumentNames)
        {
            if (code == null)
                throw new ArgumentNullException("code");

            this.IsProcedure = isProcedure;

            if (language == null)
                this.Language = DefaultLanguage;
            else
                this.Language = language;

            if (argumentNames != null)
            {
                for (int index = 0; index < argumentNames.Length; index++)
                {
                    if (argumentNames[index] == null || argumentNames[index].Trim().Length == 0)
                        throw new ScriptEvaluatorException(SR.GetString("scriptEvaluatorInvalidArgument", index));
                }
            }

            String lowerCasedLanguage = this.Language.ToLower(CultureInfo.CurrentCulture);
            System.Text.StringBuilder argumentsText = new System.Text.StringBuilder();

            switch (lowerCasedLanguage)
            {
                case "vbscript":
                    if (argumentNames != null)
                    {
                        foreach (String argumentName in argumentNames)
                        {
                            if (argumentsText.Length > 0)
                                argumentsText.Append(',');
                            argumentsText.Append(argumentName);
                        }
                    }
                    if (isProcedure)
                        this.Code = "Function " + MethodName + "(" + argumentsText + ")" + Environment.NewLine + code + Environment.NewLine + "End Function";
                    else
                        this.Code = "Function " + MethodName + "(" + argumentsText + ")" + Environment.NewLine + " " + MethodName + " = (" + code + ")" + Environment.NewLine + "End Function";
                    break;
                case "jscript":
                case DefaultLanguage:
                    if (argumentNames != null)
                    {
                        foreach (String argumentName in argumentNames)
                        {
                            if (argumentsText.Length > 0)
                                argumentsText.Append(',');
                            argumentsText.Append(argumentName);
                        }
                    }
                    if (isProcedure)
                        this.Code = "function " + MethodName + "(" + argumentsText + "){" + Environment.NewLine + code + Environment.NewLine + "}";
                    else
                        this.Code = "function " + MethodName + "(" + argumentsText + "){" + Environment.NewLine + " return (" + code + ");" + Environment.NewLine + "}";
                    break;
                default:
                    throw new ScriptEvaluatorException(SR.GetString("scriptEvaluatorLanguageNotSupported", this.Language));
            }

            if (timeout > 0)
                ScriptControl.GetType().InvokeMember("Timeout", BindingFlags.Public | BindingFlags.SetProperty, null, ScriptControl, new object[] { timeout });

            ScriptControl.GetType().InvokeMember("AllowUI", BindingFlags.Public | BindingFlags.SetProperty, null, ScriptControl, new object[] { allowUI });
            ScriptControl.GetType().InvokeMember("Language", BindingFlags.Public | BindingFlags.SetProperty, null, ScriptControl, new object[] { this.Language });
            try
            {
                ScriptControl.GetType().InvokeMember("AddCode", BindingFlags.Public | BindingFlags.InvokeMethod, null, ScriptControl, new object[] { this.Code });
            }
            catch (TargetInvocationException exception)
            {
                if (exception.InnerException is COMException)
                    HandleException(ScriptControl, exception);
                else
                    throw new ScriptEvaluatorException(exception.InnerException);
            }

            _argumentNames = argumentNames;

            this.AllowUI = allowUI;
        }

        /// <summary>
        /// Evaluates the code, procedure or function, without any argument.
        /// </summary>
        public object Evaluate()
        {
            return Evaluate((IDictionary)null);
        }

        /// <summary>
        /// Evaluates the code, procedure or function, with its arguments.
        /// </summary>
        /// <param name="argument0Name">Argument name.</param>
        /// <param name="argument0Value">Argument value.</param>
        public object Evaluate(string argument0Name, object argument0Value)
        {
            if (argument0Name == null)
                throw new ArgumentNullException("argument0Name");

            Hashtable arguments = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
            arguments.Add(argument0Name, argument0Value);
            return Evaluate(arguments);
        }

        /// <summary>
        /// Evaluates the code, procedure or function, with its arguments.
        /// </summary>
        /// <param name="argument0Name">First argument name.</param>
        /// <param name="argument0Value">First argument value.</param>
        /// <param name="argument1Name">Second argument name.</param>
        /// <param name="argument1Value">Second argument value.</param>
        public object Evaluate(string argument0Name, object argument0Value, string argument1Name, object argument1Value)
        {
            if (argument0Name == null)
                throw new ArgumentNullException("argument0Name");
            if (argument1Name == null)
                throw new ArgumentNullException("argument1Name");

            Hashtable arguments = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
            arguments.Add(argument0Name, argument0Value);
            arguments.Add(argument1Name, argument1Value);
            return Evaluate(arguments);
        }

        /// <summary>
        /// Evaluates the code, procedure or function, with its arguments.
        /// </summary>
        /// <param name="argument0Name">First argument name.</param>
        /// <param name="argument0Value">First argument value.</param>
        /// <param name="argument1Name">Second argument name.</param>
        /// <param name="argument1Value">Second argument value.</param>
        /// <param name="argument2Name">Third argument name.</param>
        /// <param name="argument2Value">Third argument value.</param>
        public object Evaluate(string argument0Name, object argument0Value, string argument1Name, object argument1Value, string argument2Name, object argument2Value)
        {
            if (argument0Name == null)
                throw new ArgumentNullException("argument0Name");
            if (argument1Name == null)
                throw new ArgumentNullException("argument1Name");
            if (argument2Name == null)
                throw new ArgumentNullException("argument2Name");

            Hashtable arguments = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
            arguments.Add(argument0Name, argument0Value);
            arguments.Add(argument1Name, argument1Value);
            arguments.Add(argument2Name, argument2Value);
            return Evaluate(arguments);
        }

#if !WindowsCE

        /// <summary>
        /// Evaluates the code, procedure or function, with its arguments.
        /// </summary>
        public T Evaluate<T>(IDictionary arguments, T defaultValue)
        {
            object result = Evaluate(arguments);

            if (result == null)
                return defaultValue;

            return ConvertUtilities.ChangeType<T>(result, defaultValue);
        }

#endif

        /// <summary>
        /// Evaluates the code, procedure or function, with its arguments.
        /// </summary>
        public object Evaluate(IDictionary arguments)
        {
            object[] parameters;

            if (_argumentNames == null)
                parameters = new object[1];
            else
                parameters = new object[_argumentNames.Length + 1];

            int index = 0;
            parameters[index++] = MethodName;

            if (_argumentNames != null)
            {
                foreach (string argumentName in _argumentNames)
                {
                    if (arguments == null)
                        parameters[index++] = null;
                    else
                        parameters[index++] = arguments[argumentName];
                }
            }

            try
            {
                return ScriptControl.GetType().InvokeMember("Run", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, ScriptControl, parameters);
            }
            catch (TargetInvocationException exception)
            {
                HandleException(ScriptControl, exception);
                throw;
            }
        }

        /// <summary>
        /// Evaluates the code of a function or a procedure, as in javascript.
        /// </summary>
        /// <param name="code">Code, function or procedure, to evaluate.</param>
        /// <returns>Returns the evaluated result.</returns>
        public static object Evaluate(string code)
        {
            return Evaluate(code, null, false);
        }

        /// <summary>
        /// Evaluates the code of a function or a procedure, as in javascript.
        /// </summary>
        /// <param name="code">Code, function or procedure, to evaluate.</param>
        /// <param name="arguments">Code arguments.</param>
        /// <returns>Returns the evaluated result.</returns>
        public static object Evaluate(string code, IDictionary arguments)
        {
            return Evaluate(code, null, false, arguments);
        }

        /// <summary>
        /// Evaluates the code of a function or a procedure.
        /// </summary>
        /// <param name="code">Code, function or procedure, to evaluate.</param>
        /// <param name="language">Language, default is JavaScript.</param>
        /// <param name="allowUI">True to authorize the display of user interface, false otherwise.</param>
        /// <returns>Returns the evaluated result.</returns>
        public static object Evaluate(string code, string language, bool allowUI)
        {
            ScriptEvaluator evaluator = new ScriptEvaluator(code, false, language, allowUI);
            return evaluator.Evaluate();
        }

        /// <summary>
        /// Evaluates the code of a function or a procedure.
        /// </summary>
        /// <param name="code">Code, function or procedure, to evaluate.</param>
        /// <param name="language">Language, default is JavaScript.</param>
        /// <param name="allowUI">True to authorize the display of user interface, false otherwise.</param>
        /// <param name="arguments">Code arguments.</param>
        /// <returns>Returns the evaluated result.</returns>
        public static object Evaluate(string code, string language, bool allowUI, IDictionary arguments)
        {
            return Evaluate(code, language, allowUI, int.MinValue, arguments);
        }

        /// <summary>
        /// Evaluates the code of a function or a procedure.
        /// </summary>
        /// <param name="code">Code, function or procedure, to evaluate.</param>
        /// <param name="language">Language, default is JavaScript.</param>
        /// <param name="allowUI">True to authorize the display of user interface, false otherwise.</param>
        /// <param name="timeout">Timeout, -1 to have the default value, 0 for infinite wait, x otherwise x being the number of milliseconds to wait.</param>
        /// <param name="arguments">Code arguments.</param>
        /// <returns>Returns the evaluated result.</returns>
        public static object Evaluate(string code, string language, bool allowUI, int timeout, IDictionary arguments)
        {
            string[] argumentsNames;
            if (arguments == null)
                argumentsNames = null;
            else
            {
                argumentsNames = new string[arguments.Count];
                int index = 0;
                foreach (DictionaryEntry item in arguments)
                {
                    argumentsNames[index++] = item.Key.ToString();
                }
            }

            ScriptEvaluator evaluator = new ScriptEvaluator(code, false, language, allowUI, timeout, argumentsNames);
            return evaluator.Evaluate(arguments);
        }

        private static void HandleException(object scriptControl, TargetInvocationException exception)
        {
            object errorObject = scriptControl.GetType().InvokeMember("Error", BindingFlags.Public | BindingFlags.GetProperty, null, scriptControl, null);
            if (errorObject == null)
                throw new ScriptEvaluatorException(exception.InnerException);

            Type errorType = errorObject.GetType();
            string source;
            string description;
            string text;
            int line, column, number;
            try
            {
                source = (string)errorType.InvokeMember("Source", BindingFlags.Public | BindingFlags.GetProperty, null, errorObject, null);
                description = (string)errorType.InvokeMember("Description", BindingFlags.Public | BindingFlags.GetProperty, null, errorObject, null);
                text = (string)errorType.InvokeMember("Text", BindingFlags.Public | BindingFlags.GetProperty, null, errorObject, null);
                line = (int)errorType.InvokeMember("Line", BindingFlags.Public | BindingFlags.GetProperty, null, errorObject, null);
                column = (int)errorType.InvokeMember("Column", BindingFlags.Public | BindingFlags.GetProperty, null, errorObject, null);
                number = (int)errorType.InvokeMember("Number", BindingFlags.Public | BindingFlags.GetProperty, null, errorObject, null);
            }
            catch
            {
                throw new ScriptEvaluatorException(exception.InnerException);
            }

            if (line >= 3) // line is the line inside the procedure code.
                line = line - 2;

            if (text == null || text.Trim().Length == 0)
                throw new ScriptEvaluatorException(source, description, line, column, number);
            else
                throw new ScriptEvaluatorException(source, description, line, column, number, text);
        }
    }

    /// <summary>
    /// Script evaluator exception.
    /// </summary>
    [global::System.Serializable]
    public class ScriptEvaluatorException : Exception
	{
        private readonly int _line;
        private readonly int _column;
        private readonly int _number;
        private readonly string _description;
        private readonly string _text;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptEvaluatorException"/> class.
        /// </summary>        
        public ScriptEvaluatorException() : base("ScriptException") { }
		
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptEvaluatorException"/> class.
        /// </summary>        
        /// <param name="message">The message that describes the error.</param>
        public ScriptEvaluatorException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptEvaluatorException"/> class.
        /// </summary>        
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public ScriptEvaluatorException(Exception innerException) : base(null, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ScriptEvaluatorException"/> class.
		/// </summary>        
        /// <param name="message">The message that describes the error.</param>
		/// <param name="innerException">The exception that is the cause of the current exception.</param>
		public ScriptEvaluatorException(string message, Exception innerException) : base(message, innerException) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="ScriptEvaluatorException"/> class.
		/// </summary>        
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
		protected ScriptEvaluatorException(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        internal ScriptEvaluatorException(string source, string description, int line, int column, int number, string text) : base(SR.GetString("scriptEvaluatorException1", number, source, description, line, column, text))
        {
            Source = source;
            this._description = description;
            this._line = line;
            this._column = column;
            this._number = number;
            this._text = text;
        }

        internal ScriptEvaluatorException(string source, string description, int line, int column, int number) : base(SR.GetString("scriptEvaluatorException2", number, source, description, line, column))
        {
            Source = source;
            this._description = description;
            this._line = line;
            this._column = column;
            this._number = number;
        }

        /// <summary>
        /// Gets a description of the error.
        /// </summary>
        public string Description
        {
            get { return this._description; }
        }

        /// <summary>
        /// Gets the line where the error occured.
        /// </summary>
        public int Line
        {
            get { return this._line; }
        }

        /// <summary>
        /// Gets the column where the error occured.
        /// </summary>
        public int Column
        {
            get { return this._column; }
        }

        /// <summary>
        /// Gets the error number.
        /// </summary>
        public int Number
        {
            get { return this._number; }
        }

        /// <summary>
        /// Gets the source line.
        /// </summary>
        public string Text
        {
            get { return this._text; }
        }
    }

    /// <summary>
    /// Script exception.
    /// </summary>
    [global::System.Serializable]
    public class ScriptException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptException"/> class.
        /// </summary>
        public ScriptException() : base("Script Exception") { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public ScriptException(string message) : base(message) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptException"/> class.
        /// </summary>        
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public ScriptException(Exception innerException) : base(null, innerException) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptException"/> class.
        /// </summary>        
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public ScriptException(string message, Exception innerException) : base(message, innerException) { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptException"/> class.
        /// </summary>        
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected ScriptException(global::System.Runtime.Serialization.SerializationInfo info, global::System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Gets a description of the error.
        /// </summary>
        public string Description { get; internal set; }

        /// <summary>
        /// Gets the line where the error occured.
        /// </summary>
        public int Line { get; internal set; }

        /// <summary>
        /// Gets the column where the error occured.
        /// </summary>
        public int Column { get; internal set; }

        /// <summary>
        /// Gets the error number.
        /// </summary>
        public int Number { get; internal set; }

        /// <summary>
        /// Gets the source line.
        /// </summary>
        public string Text { get; internal set; }
    }
}
