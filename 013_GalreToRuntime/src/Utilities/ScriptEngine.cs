using System;
using System.Globalization;
using Jint;
using Jint.Parser;
using Jint.Runtime;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Represents the script host that templates and rules run their JavaScript code in.
    /// The scripts run in the Jint interpreter; .NET objects passed as arguments are reachable from the script.
    /// </summary>
    public sealed class ScriptEngine
    {
        private readonly string _language;
        private string _source;

        /// <summary>
        /// Initializes a new instance of the <see cref="ScriptEngine"/> class.
        /// </summary>
        /// <param name="language">The language name ("javascript", "jscript") or the class id of a JavaScript engine.</param>
        public ScriptEngine(string language)
        {
            if (language == null)
                throw new ArgumentNullException("language");

            if (GetVersion(language) == null)
                throw new ScriptException(Resources.SR.GetString("scriptEngineNotSupported", language)) { Description = language };

            _language = language;
            Site = new ScriptSite();
        }

        /// <summary>Gets the language.</summary>
        public string Language
        {
            get { return _language; }
        }

        /// <summary>Gets the site that records the last script error.</summary>
        public ScriptSite Site { get; private set; }

        /// <summary>
        /// Gets the version of the engine for a language, or null when the language is not available.
        /// Only JavaScript is available; engines named by class id are not.
        /// </summary>
        public static string GetVersion(string language)
        {
            if (language == null)
                throw new ArgumentNullException("language");

            switch (language.ToLowerInvariant())
            {
                case "javascript":
                case "jscript":
                case "js":
                    return typeof(Engine).Assembly.GetName().Version.ToString();

                default:
                    return null;
            }
        }

        /// <summary>
        /// Parses a script. Syntax errors throw a <see cref="ScriptException"/>.
        /// </summary>
        public ParsedScript Parse(string text)
        {
            if (text == null)
                throw new ArgumentNullException("text");

            _source = text;
            Exception error;
            return GetParsedScript(true, out error);
        }

        /// <summary>
        /// Gets a new parsed instance of the last parsed script.
        /// </summary>
        public ParsedScript GetParsedScript(bool throwOnError, out Exception error)
        {
            if (_source == null)
                throw new InvalidOperationException();

            Engine engine = new Engine(options => options.AllowClr());
            try
            {
                engine.Execute(_source);
            }
            catch (Exception e)
            {
                error = ToScriptException(e);
                Site.LastException = error;
                if (throwOnError)
                    throw error;

                return null;
            }

            error = null;
            return new ParsedScript(this, engine);
        }

        internal object CallMethod(object dispatch, string methodName, object[] arguments)
        {
            Engine engine = dispatch as Engine;
            if (engine == null)
            {
                return dispatch.GetType().InvokeMember(methodName, System.Reflection.BindingFlags.InvokeMethod, null, dispatch, arguments);
            }

            Site.LastException = null;
            try
            {
                return engine.Invoke(methodName, arguments ?? new object[0]).ToObject();
            }
            catch (Exception e)
            {
                ScriptException se = ToScriptException(e);
                Site.LastException = se;
                throw se;
            }
        }

        private ScriptException ToScriptException(Exception e)
        {
            ScriptException se = e as ScriptException;
            if (se != null)
                return se;

            JavaScriptException jse = e as JavaScriptException;
            if (jse != null)
                return new ScriptException(jse.Message, jse) { Description = jse.Message, Line = jse.LineNumber, Column = jse.Column };

            ParserException pe = e as ParserException;
            if (pe != null)
                return new ScriptException(pe.Message, pe) { Description = pe.Description, Line = pe.LineNumber, Column = pe.Column };

            string message = e.InnerException != null && e is System.Reflection.TargetInvocationException ? e.InnerException.Message : e.Message;
            return new ScriptException(message, e) { Description = message };
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0} {1}", _language, GetVersion(_language));
        }
    }

    /// <summary>
    /// Records what happens while a script runs.
    /// </summary>
    public sealed class ScriptSite
    {
        /// <summary>Gets the last script error, or null.</summary>
        public Exception LastException { get; internal set; }
    }
}
