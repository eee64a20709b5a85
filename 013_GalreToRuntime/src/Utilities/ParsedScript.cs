using System;
using System.Runtime.InteropServices;
using System.Reflection;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Represents a Parsed IActiveScript.
    /// </summary>
    public sealed class ParsedScript : IDisposable
    {
        private object _dispatch;
        private readonly ScriptEngine _engine;

        internal ParsedScript(ScriptEngine engine, IntPtr dispatch)
        {
            this._engine = engine;
            // The raw IUnknown is wrapped in a runtime callable wrapper that Dispose later
            // releases.
            this._dispatch = Marshal.GetObjectForIUnknown(dispatch);
        }

        internal ParsedScript(ScriptEngine engine, object dispatch)
        {
            this._engine = engine;
            this._dispatch = dispatch;
        }

        /// <summary>
        /// Creates a new ParsedScript object which is a copy of the current instance.
        /// </summary>
        /// <returns>A new ParsedScript object.</returns>
        public ParsedScript Clone()
        {
            Exception exception;
            // Clone asks the engine for a new parsed script; this overload throws on failure
            // instead of returning the error.
            return _engine.GetParsedScript(true, out exception);
        }

        /// <summary>
        /// Creates a new ParsedScript object which is a copy of the current instance.
        /// </summary>
        /// <param name="throwOnError">true to throw an exception if an error occurs, false to return the exception in out parameter (too avoid exception overhead and a performance penalty when the cost of compilation is high).</param>
        /// <param name="error">Error/Exception if an error occured; if throwOnError is true it will be null.</param>
        /// <returns>A new ParsedScript object.</returns>
        public ParsedScript Clone(bool throwOnError, out Exception error)
        {
            return _engine.GetParsedScript(throwOnError, out error);
        }

        /// <summary>
        /// Calls a method of the current ParsedScript.
        /// </summary>
        /// <param name="methodName">The method name.</param>
        /// <param name="arguments">The method arguments.</param>
        /// <returns>The method return value.</returns>
        /// <exception cref="InvalidOperationException">Script was already disposed.</exception>
        public object CallMethod(string methodName, params object[] arguments)
        {
            // A null dispatch means Dispose has run, so calls after disposal fail with
            // InvalidOperationException.
            if (_dispatch == null)
                throw new InvalidOperationException();

            if (methodName == null)
                throw new ArgumentNullException("methodName");

            try
            {
                return _engine.CallMethod(_dispatch, methodName, arguments);
            }
            catch
            {
                // A script error recorded by the engine site is thrown in preference to the
                // reflection exception, which carries less detail.
                if (_engine.Site.LastException != null)
                    throw _engine.Site.LastException;

                throw;
            }
        }

        /// <summary>
        /// Attempts to call a method of the current ParsedScript.
        /// </summary>
        /// <param name="methodName">The method name.</param>
        /// <param name="returnValue">If success, the method return value.</param>
        /// <param name="error">If failure, the error.</param>
        /// <param name="arguments">The method arguments.</param>
        /// <returns>true if the call succeeded; otherwise, false.</returns>
        /// <exception cref="InvalidOperationException">Script was already disposed.</exception>
        public bool TryCallMethod(string methodName, out object returnValue, out Exception error, params object[] arguments)
        {
            if (_dispatch == null)
                throw new InvalidOperationException();

            if (methodName == null)
                throw new ArgumentNullException("methodName");

            try
            {
                returnValue = _engine.CallMethod(_dispatch, methodName, arguments);
                error = null;
                return true;
            }
            catch (Exception e)
            {
                returnValue = null;
                // The same preference for the site's recorded error applies; nothing is thrown,
                // the error is returned.
                if (_engine.Site.LastException != null)
                    error = _engine.Site.LastException;
                else
                    error = e;
                return false;
            }
        }

        /// <summary>
        /// Disposes the current ParsedScript.
        /// </summary>
        public void Dispose()
        {
            // Repeated Dispose calls do nothing, and clearing the field makes later method calls
            // throw.
            if (_dispatch == null)
                return;
            if (Marshal.IsComObject(_dispatch))
                Marshal.ReleaseComObject(_dispatch);
            _dispatch = null;
        }
    }
}
