using System;
using System.Globalization;
using System.Resources;

namespace GalreTo.Runtime.Web.Resources
{
    /// <summary>
    /// Reads the texts of the embedded "Strings" resources; a missing entry yields its name.
    /// </summary>
    internal sealed class SR
    {
        private static ResourceManager _resources;

        private static ResourceManager Resources
        {
            get
            {
                if (_resources == null)
                {
                    _resources = new ResourceManager("GalreTo.Runtime.Web.Resources.Strings", typeof(SR).Assembly);
                }
                return _resources;
            }
        }

        public static string GetString(string name)
        {
            string res = Resources.GetString(name, null);
            if (string.IsNullOrEmpty(res))
                return name;

            return res;
        }

        public static string GetString(string name, params object[] args)
        {
            string res = GetString(name);
            if (args == null || args.Length == 0 || res == name)
                return res;

            return string.Format(CultureInfo.CurrentCulture, res, args);
        }
    }
}
