/*
 * Runs a rule written in a script language through a late-bound COM script control and returns
 * whatever the script function returns. Invoke reads its options from the settings dictionary and
 * gets the script body in one of three ways: inline from the RuleBody setting, from a file named
 * after the Name setting, or inline and then exported to that file. The body is loaded into a new
 * script control. When a cache key is given, the control and the argument order are stored in a
 * shared cache domain, so later calls with that key skip building and compiling. Script failures
 * are turned into GalreToScriptingRuleException by reading the control's Error object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GalreTo.Runtime.Caching;
using System.Runtime.InteropServices;
using System.Reflection;
using System.IO;
using System.Globalization;
using GalreTo.Runtime.Resources;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Rules {
    /// <summary>Represents a scripting rule.</summary>
    public class ScriptingRule : IMethod {
        /// <summary>
        /// The cache domain name.
        /// </summary>
        public const string CacheDomainName = "cf-ScriptingRules";
        /// <summary>
        /// The name of the cache key setting name.
        /// </summary>
        public const string CacheKeySettingName = "CacheKey";
        /// <summary>
        /// The name of the rule language setting name.
        /// </summary>
        public const string RuleLanguageSettingName = "RuleLanguage";
        /// <summary>
        /// The name of the allow UI name.
        /// </summary>
        public const string AllowUISettingName = "AllowUI";
        /// <summary>
        /// The name of the rule function name setting name.
        /// </summary>
        public const string RuleFunctionNameSettingName = "RuleFunctionName";
        /// <summary>
        /// The name of the export rule body setting name.
        /// </summary>
        public const string ExportRuleBodySettingName = "ExportRuleBody";
        /// <summary>
        /// The name of the body file extension setting name.
        /// </summary>
        public const string BodyFileExtensionSettingName = "BodyFileExtension";
        /// <summary>
        /// The name of the name setting name.
        /// </summary>
        public const string NameSettingName = "Name";
        /// <summary>
        /// The name of the rule body setting name.
        /// </summary>
        public const string RuleBodySettingName = "RuleBody";

        /// <summary>
        /// Invokes the rule.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="arguments">The arguments.</param>
        /// <returns>The output of the function invocation.</returns>
        public object Invoke(IDictionary settings, IDictionary arguments) {
            if (settings == null) {
                throw new ArgumentNullException("settings");
            }
            if (arguments == null) {
                throw new ArgumentNullException("arguments");
            }

            // Defaults apply when a setting is absent: UI is off, the function is called Rule,
            // and, below, the language is JavaScript.
            bool allowUI = ConvertUtilities.ToBoolean(settings[AllowUISettingName], false);
            string ruleFunctionName = ConvertUtilities.ToString(settings[RuleFunctionNameSettingName], "Rule", true);

            string cacheKey = ConvertUtilities.ToString(settings[CacheKeySettingName], null, true);

            string ruleBody = null;
            object scriptControl = null;
            ScriptCacheEntry cacheEntry = null;

            // A cache hit supplies both the compiled control and the argument order, so a changed
            // RuleBody or Name under the same key has no effect until that entry leaves the cache.
            if (cacheKey != null) {
                cacheEntry = SimpleCacheManager.Current.Get(CacheDomainName, cacheKey) as ScriptCacheEntry;
                if (cacheEntry != null) {
                    scriptControl = cacheEntry._scriptControl;
                }
            }

            string language = ConvertUtilities.ToString(settings[RuleLanguageSettingName], "JavaScript", true);

            // Only reached on a cache miss or when there is no cache key; each pass creates a
            // fresh script control.
            if (cacheEntry == null) {

                string name = ConvertUtilities.ToString(settings[NameSettingName], null, true);

                string[] orderedArguments;

                // Without a Name the body comes only from the RuleBody setting, and no file is
                // read or written.
                if (name == null) {
                    ruleBody = GetBody(language, ruleFunctionName, settings, arguments, out orderedArguments);
                    if (ruleBody == null) {
                        throw new GalreToScriptingRuleException(SR.GetString("scriptHasNoBody"));
                    }

                    scriptControl = GetScriptControl(language, ruleBody, allowUI);
                }
                else {

                    // With a Name, an existing file wins over RuleBody; RuleBody is used only when
                    // the file is missing.
                    ruleBody = ImportBody(name, language, settings);
                    if (ruleBody == null) {
                        ruleBody = GetBody(language, ruleFunctionName, settings, arguments, out orderedArguments);
                        if (ruleBody == null) {
                            throw new GalreToScriptingRuleException(SR.GetString("scriptHasNoBody2", name));
                        }

                        // ExportRuleBody defaults to true, so an inline body is written to the
                        // file unless the setting turns it off; the next uncached call then
                        // imports that file.
                        object value = settings[ExportRuleBodySettingName];
                        bool export = true;
                        if (value != null) {
                            export = ConvertUtilities.ToBoolean(value.ToString(), true);
                        }

                        if (export) {
                            ExportBody(ruleBody, name, language, settings);
                        }
                    }
                    else {
                        // An imported body is used as written, so its function must declare its
                        // parameters in the same order as the dictionary enumerates its keys,
                        // because values are passed by position.
                        orderedArguments = GetOrderedArguments(arguments);
                    }

                    scriptControl = GetScriptControl(language, ruleBody, allowUI);
                }

                // The entry is built even without a cache key, because the argument order it holds
                // drives the call below.
                cacheEntry = new ScriptCacheEntry(scriptControl, orderedArguments);

                if (cacheKey != null) {
                    SimpleCacheManager.Current.Add(CacheDomainName, cacheKey, cacheEntry, null);
                }
            }

            // Slot 0 holds the function name that Run expects, and the rest hold argument values
            // in the recorded key order. Example: keys a and b give { "Rule", arguments["a"],
            // arguments["b"] }.
            object[] funArgs = new object[cacheEntry._arguments.Length + 1];
            funArgs[0] = ruleFunctionName;

            for (int i = 0; i < cacheEntry._arguments.Length; i++) {
                string key = cacheEntry._arguments[i];
                funArgs[i + 1] = arguments[key];
            }

            try {
                // Run is called by late binding because the control is only known through its COM
                // type.
                return scriptControl.GetType().InvokeMember("Run", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, scriptControl, funArgs);
            }
            catch (TargetInvocationException e) {
                // HandleException always throws a GalreToScriptingRuleException, so the rethrow
                // below is reached only if that call does not throw.
                HandleException(language, scriptControl, e);
                throw;
            }
        }

        private static void ExportBody(string body, string name, string language, IDictionary settings) {
            string path = GetBodyPath(name, language, settings);
            // FileMode.Create replaces any earlier body file of the same name.
            using (FileStream fileStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None)) {
                using (StreamWriter streamWriter = new StreamWriter(fileStream)) {
                    streamWriter.Write(body);
                }
            }
        }

        private static string ImportBody(string name, string language, IDictionary settings) {
            string path = GetBodyPath(name, language, settings);
            if (!File.Exists(path)) {
                return null;
            }

            // FileShare.ReadWrite lets the file be opened while another writer still has it open.
            using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                using (StreamReader streamReader = new StreamReader(fileStream)) {
                    return streamReader.ReadToEnd();
                }
            }
        }

        private static string GetBodyPath(string name, string language, IDictionary settings) {
            // Body files sit in the application base directory and are named Name plus the
            // extension, for example Rule1 + ".js" gives Rule1.js.
            return Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, name + GetBodyFileExtension(language, settings));
        }

        private static string GetBody(string language, string ruleFunctionName, IDictionary settings, IDictionary arguments, out string[] orderedArguments) {
            string value = ConvertUtilities.ToString(settings[RuleBodySettingName], null, true);
            if (value == null) {
                orderedArguments = null;
                return null;
            }

            // The returned text is a full function wrapped around the raw setting, not the setting
            // itself.
            return BuildBody(language, value, ruleFunctionName, arguments, out orderedArguments);
        }

        private static string GetBodyFileExtension(string language, IDictionary settings) {
            // The language is compared in lower case, so "JavaScript" and "jscript" both map to
            // .js. For any other language the default is null, so unless BodyFileExtension is set,
            // the file name is Name with no extension.
            string l = language.ToLower(CultureInfo.CurrentCulture);
            string def = null;
            switch (l) {
                case "vbscript":
                    def = ".vbs";
                    break;
                case "jscript":
                case "javascript":
                    def = ".js";
                    break;
            }
            
            return ConvertUtilities.ToString(settings[ScriptingRule.BodyFileExtensionSettingName], def, true);
        }

        private static string[] GetOrderedArguments(IDictionary arguments) {
            // Keys are copied in the order the dictionary enumerates them; this order becomes the
            // positional order of the call arguments.
            string[] orderedArguments = new string[arguments.Count];
            int index = 0;
            foreach (string key in arguments.Keys) {
                orderedArguments[index++] = key;
            }
            return orderedArguments;
        }

        /// <summary>
        /// Wraps the body in a function header whose parameters are the argument keys. Example:
        /// JavaScript, function Rule, keys a and b, and body return a+b; gives "function
        /// Rule(a,b){", the body, then "}", with order [a, b]. With no arguments, funcArgs stays
        /// null and the header becomes Rule().
        /// </summary>
        private static string BuildBody(string language, string body, string ruleFunctionName, IDictionary arguments, out string[] orderedArguments) {
            int index = 0;
            orderedArguments = new string[arguments.Count];
            string l = language.ToLower(CultureInfo.CurrentCulture);
            string funcArgs = null;

            switch (l) {
                case "vbscript":
                    foreach (string key in arguments.Keys) {
                        if (funcArgs != null) {
                            funcArgs += ",";
                        }
                        funcArgs += key;
                        orderedArguments[index++] = key;
                    }
                    return "Function " + ruleFunctionName + "(" + funcArgs + ")" + Environment.NewLine + body + Environment.NewLine + "End Function";
                case "jscript":
                case "javascript":
                    foreach (string key in arguments.Keys) {
                        if (funcArgs != null) {
                            funcArgs += ",";
                        }
                        funcArgs += key;
                        orderedArguments[index++] = key;
                    }
                    return "function " + ruleFunctionName + "(" + funcArgs + "){" + Environment.NewLine + body + Environment.NewLine + "}";
            }

            // For a language that is not recognised, the body is returned unchanged, but the key
            // order is still recorded so the call can pass values positionally.
            foreach (string key in arguments.Keys) {
                orderedArguments[index++] = key;
            }

            return body;
        }

        private static object GetScriptControl(string language, string code, bool allowUI) {

            // Passing true makes the lookup throw when the scriptcontrol ProgID is not registered,
            // instead of returning null.
            Type type = Type.GetTypeFromProgID("scriptcontrol", true);
            object scriptControl;
            try {
                scriptControl = Activator.CreateInstance(type);
            }
            catch (COMException e) {
                // This one COM error code is rethrown as a runtime exception that names the
                // component and the process bitness. Any other COM error propagates unchanged.
                if (e.ErrorCode == -2147221164) {
                    throw new GalreToRuntimeException(SR.GetString("cannotCreateComComponent", "scriptcontrol", GalreToContext.BitnessDescription), e);
                }
                throw;
            }

            // The AllowUI constant doubles as the COM property name. Language is set before
            // AddCode so the code is parsed in the chosen language.
            type.InvokeMember(AllowUISettingName, BindingFlags.Public | BindingFlags.SetProperty, null, scriptControl, new object[] { allowUI });
            type.InvokeMember("Language", BindingFlags.Public | BindingFlags.SetProperty, null, scriptControl, new object[] { language });
            try {
                scriptControl.GetType().InvokeMember("AddCode", BindingFlags.Public | BindingFlags.InvokeMethod, null, scriptControl, new object[] { code });
            }
            catch (TargetInvocationException e) {
                // Compile errors raised by AddCode go through the same error translation as
                // failures at run time.
                HandleException(language, scriptControl, e);
                throw;
            }

            return scriptControl;
        }

        private static void HandleException(string language, object scriptControl, TargetInvocationException e) {
            // The control's Error object describes the last script failure. Without one, the
            // original inner exception is wrapped instead.
            object scriptError = scriptControl.GetType().InvokeMember("Error", BindingFlags.Public | BindingFlags.GetProperty, null, scriptControl, null);
            if (scriptError == null) {
                throw new GalreToScriptingRuleException(e.InnerException);
            }

            Type errorType = scriptError.GetType();

            string source = null;
            string description = null;
            string text = null;
            int line = 0;
            int column = 0;
            int number = 0;

            // If any Error property cannot be read or cast, the detailed fields are dropped and
            // only the inner exception is wrapped.
            try {
                source = (string)errorType.InvokeMember("Source", BindingFlags.Public | BindingFlags.GetProperty, null, scriptError, null);
                description = (string)errorType.InvokeMember("Description", BindingFlags.Public | BindingFlags.GetProperty, null, scriptError, null);
                text = (string)errorType.InvokeMember("Text", BindingFlags.Public | BindingFlags.GetProperty, null, scriptError, null);
                line = (int)errorType.InvokeMember("Line", BindingFlags.Public | BindingFlags.GetProperty, null, scriptError, null);
                column = (int)errorType.InvokeMember("Column", BindingFlags.Public | BindingFlags.GetProperty, null, scriptError, null);
                number = (int)errorType.InvokeMember("Number", BindingFlags.Public | BindingFlags.GetProperty, null, scriptError, null);
            }
            catch {
                throw new GalreToScriptingRuleException(e.InnerException);
            }

            // Blank or whitespace-only source text selects the exception overload that leaves out
            // the text.
            if (text == null || text.Trim().Length == 0) {
                throw new GalreToScriptingRuleException(language, source, description, line, column, number);
            }

            throw new GalreToScriptingRuleException(language, source, description, line, column, number, text);
        }
    }
}
