using System;
using System.Collections;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Reflection;
using Microsoft.SharePoint.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Offers support for .NET Framework 3.5 SP1.
    /// </summary>
    class SPGridView2 : SPGridView
    {
        internal Pager _pager;
        private object EventSelectedIndexChanged;

        internal SPGridView2()
        {
            // Holds the private event key of GridView, read through reflection, so
            // OnSelectedIndexChanged can look up the handlers under it.
            this.EventSelectedIndexChanged = typeof(GridView).GetField("EventSelectedIndexChanged", BindingFlags.Static | BindingFlags.NonPublic)?.GetValue(null);
        }

        public static bool Is35SP1
        {
            get
            {
                // The presence of this property is used to detect the 3.5 SP1 version of GridView.
                return typeof(GridView).GetProperty("SelectedPersistedDataKey") != null;
            }
        }

        private DataKeyArray InternalDataKeyArray
        {
            get
            {
                // Private GridView fields, reached by name through reflection; a renamed field
                // makes these calls throw at runtime.
                return (DataKeyArray)typeof(GridView).InvokeMember("_dataKeyArray", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.NonPublic, null, this, null);
            }
            set
            {
                typeof(GridView).InvokeMember("_dataKeyArray", BindingFlags.SetField | BindingFlags.Instance | BindingFlags.NonPublic, null, this, new object[] { value });
            }
        }

        private ArrayList InternalDataKeysArrayList
        {
            get
            {
                return (ArrayList)typeof(GridView).InvokeMember("_dataKeysArrayList", BindingFlags.GetField | BindingFlags.Instance | BindingFlags.NonPublic, null, this, null);
            }
            set
            {
                typeof(GridView).InvokeMember("_dataKeysArrayList", BindingFlags.SetField | BindingFlags.Instance | BindingFlags.NonPublic, null, this, new object[] { value });
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.Init"/> event.
        /// </summary>
        /// <param name="args">An <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected override void OnInit(System.EventArgs args)
        {
            if (Is35SP1)
            {
                // Clearing the cached key array makes GridView rebuild it instead of reusing stale
                // keys.
                InternalDataKeyArray = null;
            }

            base.OnInit(args);
        }

        /// <summary>
        /// Saves any server control view-state changes that have occurred since the time the page was posted back to the server.
        /// </summary>
        /// <returns>
        /// Returns the server control's current view state. If there is no view state associated with the control, this method returns null.
        /// </returns>
        protected override object SaveControlState()
        {
            // Keys are recomputed from every item in DataSource, not only the rendered page, and
            // stored in the private list before the base state is saved.
            InternalDataKeyArray = null;
            ArrayList allKeysArrayList = new ArrayList();

            object d = this.DataSource;
            IEnumerable dsEnumerable = d as IEnumerable;
            string[] dataKeyNames = this.DataKeyNames;
            // With no enumerable DataSource, such as on a postback that has not rebound, or with
            // no DataKeyNames, an empty key list is saved.
            if ((dsEnumerable != null) && ((dataKeyNames != null) && (dataKeyNames.Length > 0)))
            {
                foreach (object item in dsEnumerable)
                {
                    OrderedDictionary keys = new OrderedDictionary(dataKeyNames.Length);
                    foreach (string str in this.DataKeyNames)
                    {
                        keys.Add(str, DataBinder.GetPropertyValue(item, str));
                    }
                    allKeysArrayList.Add(new DataKey(keys, dataKeyNames));
                }
            }
            InternalDataKeysArrayList = allKeysArrayList;

#pragma warning disable 168 // initialize InternalDataKeyArray
            // Reading the property is the point: it makes the key array initialize from the new
            // list before the base SaveControlState runs.
            DataKeyArray internalDataKeyArray = InternalDataKeyArray;
#pragma warning restore 168
            object obj3 = base.SaveControlState();

            return obj3;
        }

        /// <summary>
        /// Raises the <see cref="E:SelectedIndexChanged"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains event data.</param>
        protected override void OnSelectedIndexChanged(System.EventArgs e)
        {
            // Raises the handlers directly instead of calling the base method, so anything else
            // the base does on selection change does not run.
            var onSelectedIndexChanged = (EventHandler)base.Events[EventSelectedIndexChanged];
            if (onSelectedIndexChanged != null)
            {
                onSelectedIndexChanged(this, e);
            }
        }
    }
}
