/*
 * Reads this assembly's localized strings from its embedded "Resources.Strings" resource through
 * one ResourceManager that is created lazily on first use. Every GetString overload funnels into
 * one of the two culture-taking methods at the bottom. A null culture means the current UI
 * culture. A key with no text, or only empty text, comes back as the key itself, so messages
 * degrade to their key rather than to null.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Globalization;

namespace GalreTo.Producers.SmartClient.Resources
{
    internal sealed class SR
    {
        /// <summary>
        /// Each constant is a resource key whose value is its own name, so callers can pass a
        /// checked identifier instead of a literal.
        /// </summary>
        internal const string compilationException = "compilationException";
        internal const string genericMetabaseError = "genericMetabaseError";
        internal const string manifestFileMissing = "manifestFileMissing";
        internal const string rendererTemplateNotFound = "rendererTemplateNotFound";
        internal const string metabaseAccessDenied = "metabaseAccessDenied";
        internal const string serviceProducerNotFound = "serviceProducerNotFound";
        internal const string sourceDirectoryMissing = "sourceDirectoryMissing";
        internal const string validationMandatoryPropertyValue = "validationMandatoryPropertyValue";

        private static SR loader = null;
        private ResourceManager resources;

        private SR()
        {
            // The base name is the executing assembly's simple name plus ".Resources.Strings". For
            // an assembly named "A", that gives "A.Resources.Strings".
            resources = new ResourceManager(Assembly.GetExecutingAssembly().GetName().Name + ".Resources.Strings", GetType().Module.Assembly);
        }

        private static SR GetLoader()
        {
            if (loader == null)
            {
                lock (typeof(SR))
                {
                    // The second check inside the lock stops a thread that waited on the lock from
                    // replacing a loader another thread just created.
                    if (loader == null)
                    {
                        loader = new SR();
                    }
                }
            }
            return loader;
        }

        /// <summary>
        /// These overloads wrap their arguments into an array and pass a null culture.
        /// </summary>
        public static string GetString(string name, params Object[] args) { return GetString(null, name, args); }
        public static string GetString(string name, Object arg0) { return GetString(null, name, new Object[]{arg0}); } 
        public static string GetString(string name, Object arg0, Object arg1) { return GetString(null, name, new Object[]{arg0, arg1}); }
        public static string GetString(string name, Object arg0, Object arg1, Object arg2) { return GetString(null, name, new Object[] { arg0, arg1, arg2 }); } 
        public static string GetString(string name, Object arg0, Object arg1, Object arg2, Object arg3) { return GetString(null, name, new Object[] { arg0, arg1, arg2, arg3 }); } 
        public static string GetString(CultureInfo culture, string name, Object arg0) { return GetString(culture, name, new Object[]{arg0}); } 
        public static string GetString(CultureInfo culture, string name, Object arg0, Object arg1) { return GetString(culture, name, new Object[] { arg0, arg1 }); } 
        public static string GetString(CultureInfo culture, string name, Object arg0, Object arg1, Object arg2) { return GetString(culture, name, new Object[] { arg0, arg1, arg2 }); } 
        public static string GetString(CultureInfo culture, string name, Object arg0, Object arg1, Object arg2, Object arg3) { return GetString(culture, name, new Object[] { arg0, arg1, arg2, arg3 }); }
        
        public static string GetString(CultureInfo culture, string name, params Object[] args) 
        {
            SR sys = GetLoader();
            if (sys == null)
                return null;

            string res = sys.resources.GetString(name, culture);
            if (string.IsNullOrEmpty(res))
            {
                // A missing entry yields the key, e.g. GetString("rendererTemplateNotFound", path,
                // name) returns "rendererTemplateNotFound" with no arguments inserted.
                return name;
            }
            else
            {
                // Formatting happens only when arguments are given, so text without arguments may
                // contain literal braces.
                if (args != null && args.Length > 0)
                    return string.Format(culture, res, args);
                else 
                    return res;
            }
        }

        public static string GetString(string name) 
        {
            return GetString(null, name);
        } 

        /// <summary>
        /// This is the same lookup as above without formatting, so braces in the text are returned
        /// unchanged.
        /// </summary>
        public static string GetString(CultureInfo culture, string name) 
        {
            SR sys = GetLoader();
            if (sys == null)
                return null;

            string res = sys.resources.GetString(name, culture);
            if (string.IsNullOrEmpty(res))
            {
                return name;
            }
            else
            {
                return res;
            }
        }
    }
}
