using System;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.Security.Permissions;
using System.Web;
using System.Web.Compilation;
using System.Web.UI;
using System.Web.UI.WebControls;

using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Retrieves a value from a <see cref="GridView"/> selected value to be applied to the <see cref="ObjectDataSource.SelectParameters" />
    /// of an <see cref="ObjectDataSource"/>.
    /// </summary>
    public class SelectedParameter : Parameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SelectedParameter"/> class.
        /// </summary>
        public SelectedParameter()
        {

        }

        /// <summary>
        /// Gets or sets the ID of the control to use when retrieving the parameter value.
        /// </summary>
        /// <value>The ID of the control to use when retrieving the parameter value.</value>
        [System.ComponentModel.TypeConverter(typeof(ControlIDConverter))]
        [System.ComponentModel.RefreshProperties(RefreshProperties.All), DefaultValue("")]
        [IDReferenceProperty()]
        public string ControlID
        {
            get
            {
                object savedControlID = ViewState["ControlID"];
                if (savedControlID == null)
                {
                    return string.Empty;
                }
                return (string)savedControlID;
            }
            set
            {
                if (ControlID != value)
                {
                    ViewState["ControlID"] = value;
                    OnParameterChanged();
                }
            }
        }

        private static Control FindControl(Control control, string controlID)
        {
            Control namingContainer = control;
            Control ctrl = null;

            // On the page itself the lookup is direct; for anything else each naming container up
            // to the page is searched in turn, innermost first.
            if (control != control.Page)
            {
                // walk up the naming container hierarchy resolving the Param's ControlID property
                // as we go 
                while (ctrl == null && namingContainer != control.Page)
                {
                    namingContainer = namingContainer.NamingContainer;

                    // A control not yet placed under a page runs out of containers before reaching
                    // it, and this is reported as an error and not as a failed lookup.
                    if (namingContainer == null)
                    {
                        // there's no more naming containers, throw an exception
                        throw new ArgumentException("No naming container.");
                    }

                    ctrl = namingContainer.FindControl(controlID);
                }

                return ctrl;
            }

            return control.FindControl(controlID);
        }

        /// <summary>
        /// Retrieves the selected row value when the naming containers parent is a <see cref="GridView"/>.
        /// </summary>
        /// <param name="context">This param is not used.</param>
        /// <param name="control">Should be the <see cref="GridView"/> that contains this parameter.</param>
        /// <returns>The retrieved selected value object, or null if there is no valid selected value.</returns>
        protected override object Evaluate(HttpContext context, Control control)
        {
            if (control == null)
            {
                return null;
            }

            string controlID = ControlID;
            if (String.IsNullOrEmpty(controlID))
            {
                throw new ArgumentException("ControlID must be specified.");
            }

            Control ctrl = FindControl(control, controlID);
            if (ctrl == null)
            {
                return null;
            }

            GridView grid = ctrl as GridView;
            // No selection (SelectedIndex -1), a grid without keys, or a data source that is not
            // an ObjectDataSource all give null.
            if (grid != null && grid.SelectedIndex >= 0)
            {
                if (grid.SelectedDataKey != null)
                {
                    ObjectDataSource objectDataSource = grid.DataSourceObject as ObjectDataSource;
                    if (objectDataSource != null)
                    {
                        // Throws if DataObjectTypeName does not resolve; the type also needs a
                        // public parameterless constructor.
                        Type dataObjectType = BuildManager.GetType(objectDataSource.DataObjectTypeName, true, false);
                        object dataObject = Activator.CreateInstance(dataObjectType);

                        foreach (DictionaryEntry val in grid.SelectedDataKey.Values)
                        {
                            // Only data key names that match a writable public property are
                            // copied; the rest are skipped, and values are converted to the
                            // property type.
                            PropertyInfo pi = dataObjectType.GetProperty((string)val.Key);
                            if (pi != null && pi.CanWrite)
                            {
                                pi.SetValue(dataObject, ConvertUtilities.ChangeType(val.Value, pi.PropertyType), null);
                            }
                        }

                        return dataObject;
                    }
                }
            }

            return null;
        }
    }
}
