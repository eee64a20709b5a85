using System;
using System.Globalization;
using System.Reflection;
using System.Web;
using System.Web.UI;

namespace GalreTo.Runtime.Web.Utilities
{
    /// <summary>
    /// Provides utilities related to Ajax.
    /// </summary>
    public sealed class AjaxUtilities
    {
        private AjaxUtilities(){}

        /// <summary>
        /// Registers the client script block.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <param name="type">The type.</param>
        /// <param name="key">The key.</param>
        /// <param name="script">The script.</param>
        /// <param name="addScriptTags">if set to <c>true</c> [add script tags].</param>
        public static void RegisterClientScriptBlock(Control control, Type type, string key, string script, bool addScriptTags)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
            if (script == null)
            {
                throw new ArgumentNullException("script");
            }
            // ScriptManager is loaded late so this assembly does not reference the AJAX extensions
            // directly. The type name names a fixed assembly version, and throws if that version
            // cannot be loaded.
            Type scriptManagerType = Type.GetType("System.Web.UI.ScriptManager, System.Web.Extensions, Version=1.0.61025.0, Culture=Neutral, PublicKeyToken=31bf3856ad364e35", true, false);
            scriptManagerType.InvokeMember("RegisterClientScriptBlock", BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.Public, null, null, new object[] { control, type, key, script, addScriptTags });
        }

        /// <summary>
        /// Determines whether the request is an Ajax delta request.
        /// </summary>
        /// <param name="request">The request.</param>
        /// <returns>
        /// 	<c>true</c> if the request is an Ajax delta request; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsAjaxDeltaRequest(HttpRequest request)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
        
            // The partial-page client marks its async postbacks with this header. Only an exact,
            // case-insensitive "Delta=true" counts, and a missing header gives false.
            return string.Compare(request.ServerVariables["HTTP_X_MICROSOFTAJAX"], "Delta=true", true, CultureInfo.InvariantCulture) == 0;
        }
            
    }
}
