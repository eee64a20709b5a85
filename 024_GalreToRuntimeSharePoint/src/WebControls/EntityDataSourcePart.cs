using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;
using System.Reflection;
using System;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System.Text;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Represents a data source part that can be used to get information from an an external system.
    /// </summary>
    public abstract class EntityDataSourcePart : EntityPart, IWebPartRow, IMethodEntityPart, IAutobindable
    {
        /// <summary>
        /// Resolved lazily from MethodName by the Method getter and cached; stays set until
        /// assigned again, so a later MethodName change does not refresh it here.
        /// </summary>
        private GalreToMethodDescriptor _method;
        /// <summary>
        /// Reused across GetRowData calls, so keys added by an earlier call remain unless a later
        /// source overwrites them.
        /// </summary>
        private IOrderedDictionary _values;
        /// <summary>
        /// Parsed form of SpecifiedValues; cleared whenever SpecifiedValues changes so the next
        /// read parses it again.
        /// </summary>
        private IOrderedDictionary _specifiedDictionary;

        /// <summary>
        /// Gets a value indicating whether users can display and modify the Web Part.
        /// </summary>
        /// <value></value>
        /// <returns>true if users can display and modify the Web Part; otherwise, false.</returns>
        public override bool ShowToolbar
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [show links menu].
        /// </summary>
        /// <value>
        /// 	<c>true</c> if [show links menu]; otherwise, <c>false</c>.
        /// </value>
        public override bool ShowActionsMenu
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        /// <summary>
        /// Creates a <see cref="T:System.Web.UI.WebControls.WebParts.EditorPart"/> object that is associated with the current Web Part.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Web.UI.WebControls.WebParts.EditorPart"/> object that can be used to modify the current Web Part's properties.
        /// </returns>
        protected override EntityEditorPart CreateEntityEditorPart()
        {
            return new EntityDataSourceEditorPart();
        }

        /// <summary>
        /// Adds the toolbar.
        /// </summary>
        protected override void AddToolbar()
        {
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="EntityPart.Entity"/> is configurable.
        /// </summary>
        /// <value>
        /// <c>true</c> if the <see cref="EntityPart.Entity"/> is configurable; otherwise, <c>false</c>.
        /// </value>
        protected override bool IsEntityConfigurable
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets the method used in the data source part.
        /// </summary>
        /// <value>The method.</value>
        [WebPartStorage(Storage.None)]
        public GalreToMethodDescriptor Method
        {
            get
            {
                // Only looked up when still unresolved; a null result from GetMethod is not cached
                // and is retried on the next read.
                if (_method == null && this.Entity != null && this.MethodName != null)
                {
                    _method = this.Entity.GetMethod(MethodName);
                }
                return _method;
            }
            set
            {
                _method = value;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="T:System.Web.FormViewMode"/> value used to render the Web Part.
        /// </summary>
        /// <value></value>
        /// <returns>One of the <see cref="T:System.Web.FormViewMode"/> values. The default is <see cref="F:System.Web.FormViewMode.ReadOnly"/>.</returns>
        [Personalizable(PersonalizationScope.Shared)]
        [WebPartStorage(Storage.Shared)]
        public FormViewMode FormViewMode
        {
            get
            {
                object o = this.ViewState["FormViewMode"];
                if (o != null)
                {
                    return (FormViewMode)o;
                }
                return FormViewMode.ReadOnly;
            }
            set
            {
                this.ViewState["FormViewMode"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the parameter used to retrieve the <see cref="FormViewMode"/> value.
        /// </summary>
        /// <value>The <see cref="FormViewMode"/> value.</value>
        [WebPartStorage(Storage.Shared)]
        [Personalizable(PersonalizationScope.Shared)]
        public string FormViewModeParameter
        {
            get
            {
                object o = this.ViewState["FormViewModeParameter"];
                if (o != null)
                {
                    return (string)o;
                }
                return null;
            }
            set
            {
                this.ViewState["FormViewModeParameter"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the method used to load data.
        /// </summary>
        /// <value>The name of the method.</value>
        [WebPartStorage(Storage.Shared)]
        [Personalizable(PersonalizationScope.Shared)]
        public string MethodName
        {
            get
            {
                object o = this.ViewState["MethodName"];
                if (o != null)
                {
                    return (string)o;
                }
                return null;
            }
            set
            {
                // Assigning the same name leaves Entity untouched, so only a real change can reset
                // it.
                if ((string)this.ViewState["MethodName"] != value)
                {
                    this.ViewState["MethodName"] = value;
                    // While properties are being loaded or saved, or under security restriction,
                    // Entity is kept, so restoring stored values does not discard it.
                    if (!IsLoadingProperties && !IsSavingProperties && !IsSecurityRestricted)
                    {
                        this.Entity = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the values specified by the user.
        /// </summary>
        /// <value>The specified values.</value>
        [WebPartStorage(Storage.Shared)]
        [Personalizable(PersonalizationScope.Shared)]
        public string SpecifiedValues
        {
            get
            {
                object o = this.ViewState["SpecifiedValues"];
                if (o != null)
                {
                    return (string)o;
                }
                return null;
            }
            set
            {
                if ((string)this.ViewState["SpecifiedValues"] != value)
                {
                    // Stored through Nullify, so an empty value is presumably kept as null and the
                    // debug output and parsing treat it as unset.
                    this.ViewState["SpecifiedValues"] = ConvertUtilities.Nullify(value, true);
                    // Forces SpecifiedDictionary to be rebuilt from the new text on its next read.
                    _specifiedDictionary = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the parameters prefix.
        /// </summary>
        /// <value>The parameters prefix.</value>
        [WebPartStorage(Storage.Shared)]
        [Personalizable(PersonalizationScope.Shared)]
        public string ParametersPrefix
        {
            get
            {
                object o = this.ViewState["ParametersPrefix"];
                if (o != null)
                {
                    return (string)o;
                }
                return null;
            }
            set
            {
                if ((string)this.ViewState["ParametersPrefix"] != value)
                {
                    this.ViewState["ParametersPrefix"] = ConvertUtilities.Nullify(value, true);
                }
            }
        }

        /// <summary>
        /// Gets the specified dictionary.
        /// </summary>
        /// <value>The specified dictionary.</value>
        [WebPartStorage(Storage.None)]
        public IOrderedDictionary SpecifiedDictionary
        {
            get
            {
                if (_specifiedDictionary == null)
                {
                    // Built once per instance from SpecifiedValues and cached until
                    // SpecifiedValues changes.
                    _specifiedDictionary = new NameValueCollectionCollection(this.SpecifiedValues).ToDictionary();
                }
                return _specifiedDictionary;
            }
        }

        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        /// <value>The options.</value>
        [Personalizable(PersonalizationScope.Shared)]
        [WebPartStorage(Storage.Shared)]
        public EntityDataSourcePartOptions Options
        {
            get
            {
                object o = this.ViewState["Options"];
                if (o != null)
                {
                    return (EntityDataSourcePartOptions)o;
                }
                return EntityDataSourcePartOptions.None;
            }
            set
            {
                // The old value is read with a None fallback, so an unset or unconvertible entry
                // compares as None.
                EntityDataSourcePartOptions old = ConvertUtilities.ChangeType<EntityDataSourcePartOptions>(this.ViewState["Options"], EntityDataSourcePartOptions.None);
                if (old != value)
                {
                    this.ViewState["Options"] = value;
                }
            }
        }

        #region Debug

        /// <summary>
        /// Adds debug information in the <see cref="StringBuilder"/>.
        /// </summary>
        /// <param name="sb">The <see cref="StringBuilder"/>.</param>
        protected override void AddDebugInfo(StringBuilder sb)
        {
            base.AddDebugInfo(sb);
            sb.AppendLine("Options: " + this.Options);
            sb.AppendLine("MethodKey: " + this.MethodName);

            if (this.Method != null)
            {
                sb.AppendLine("Method: " + this.Method.Signature);
            }

            if (this.SpecifiedValues != null)
            {
                sb.AppendLine("SpecifiedValues: '" + this.SpecifiedValues + "'");
            }

            sb.AppendLine("FormViewMode: " + this.FormViewMode + ", Parameter:" + this.FormViewModeParameter);
        }

        #endregion

        #region IWebPartRow Members

        /// <summary>
        /// Gets the row data.
        /// </summary>
        /// <param name="callback">A data retrieval callback procedure.</param>
        void IWebPartRow.GetRowData(RowCallback callback)
        {
            if (this._values == null)
            {
                // Keys compare case-insensitively with the current culture, so "Id" from the query
                // string and "id" from stored values land in one entry.
                this._values = new OrderedDictionary(StringComparer.CurrentCultureIgnoreCase);
            }

            // Filled before the method check, so the dictionary is populated even when no callback
            // runs.
            this.GetData(this._values);

            // The callback is invoked only when a method is resolved; with no Method or no
            // callback the consumer receives nothing.
            if (callback != null && this._values != null && this.Method != null)
            {
                // The reserved keys "_method" and "_entity" are written after the parameter
                // sources, so they override any incoming parameter of the same name.
                this._values["_method"] = this.Method.Key;
                this._values["_entity"] = this.Method.Entity.EntityType.FullName;

                FormViewMode? formViewMode = null;
                if (!string.IsNullOrEmpty(FormViewModeParameter))
                {
                    // A request value named by FormViewModeParameter wins over the stored
                    // FormViewMode; an empty or missing value falls back to it.
                    string v = this.Page.Request[FormViewModeParameter];
                    if (!string.IsNullOrEmpty(v))
                    {
                        // A value that cannot be converted becomes ReadOnly rather than the stored
                        // mode.
                        formViewMode = ConvertUtilities.ChangeType(v, FormViewMode.ReadOnly);
                    }
                }
                if (formViewMode == null)
                {
                    formViewMode = this.FormViewMode;
                }

                EntityFormPart.SetFormViewMode(this._values, formViewMode.Value);

                callback.Invoke(_values);
            }
        }

        /// <summary>
        /// Gets the schema of the object returned by <see cref="IWebPartRow.GetRowData"/>.
        /// </summary>
        /// <value>The schema.</value>
        PropertyDescriptorCollection IWebPartRow.Schema
        {
            get
            {
                if (this.Method == null)
                {
                    // Without a method the consumer sees an empty schema instead of null.
                    return PropertyDescriptorCollection.Empty;
                }
                return this.Method.ParameterDescriptors;
            }
        }

        #endregion

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        protected virtual void GetData(IOrderedDictionary dictionary)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            string p;
            // The project-wide default prefix is used only when this part has none of its own.
            if (string.IsNullOrEmpty(this.ParametersPrefix) && !string.IsNullOrEmpty(this.Project.Configuration.DefaultParametersPrefix))
            {
                p = this.Project.Configuration.DefaultParametersPrefix;
            }
            else
            {
                p = this.ParametersPrefix;
            }

            if (p != null)
            {
                // The prefix is a composite format string: {0} is the zone title (null outside a
                // zone) and {1} the zone index. For example "z{1}_" in zone index 2 gives "z2_". A
                // prefix containing unescaped braces that are not placeholders makes string.Format
                // throw.
                p = string.Format(p, this.Zone != null ? this.Zone.DisplayTitle : null, ZoneIndex);
            }

            GetData(this.Options, this.SpecifiedDictionary, p, dictionary);
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <param name="specifiedDictionary">The specified dictionary.</param>
        /// <param name="parametersPrefix">The parameters prefix.</param>
        /// <param name="dictionary">The dictionary.</param>
        public static void GetData(EntityDataSourcePartOptions options, IOrderedDictionary specifiedDictionary, string parametersPrefix, IOrderedDictionary dictionary)
        {
            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            // Sources are applied in a fixed order, stored values then query string then form, so
            // with several options set a later source overwrites an earlier one for the same key.
            if ((options & EntityDataSourcePartOptions.UseSpecifiedValues) == EntityDataSourcePartOptions.UseSpecifiedValues)
            {
                if (specifiedDictionary != null)
                {
                    foreach (DictionaryEntry e in specifiedDictionary)
                    {
                        if (e.Key != null)
                        {
                            // With a prefix, keys lacking it are skipped and the prefix is
                            // stripped, e.g. prefix "p_" turns "p_id" into "id"; the match ignores
                            // case.
                            if (!string.IsNullOrEmpty(parametersPrefix))
                            {
                                if (e.Key.ToString().StartsWith(parametersPrefix, StringComparison.OrdinalIgnoreCase))
                                {
                                    dictionary[e.Key.ToString().Substring(parametersPrefix.Length)] = e.Value;
                                }
                            }
                            else
                            {
                                dictionary[e.Key.ToString()] = e.Value;
                            }
                        }
                    }
                }
            }

            if ((options & EntityDataSourcePartOptions.UseQueryString) == EntityDataSourcePartOptions.UseQueryString)
            {
                GetDataFromQueryString(parametersPrefix, dictionary);
            }

            if ((options & EntityDataSourcePartOptions.UseForm) == EntityDataSourcePartOptions.UseForm)
            {
                GetDataFromForm(parametersPrefix, dictionary);
            }
        }

        /// <summary>
        /// Gets the data from query string.
        /// </summary>
        /// <param name="parametersPrefix">The parameters prefix.</param>
        /// <param name="dictionary">The dictionary.</param>
        public static void GetDataFromQueryString(string parametersPrefix, IOrderedDictionary dictionary)
        {
            // Reads the current request, so this must run inside an HTTP request. Keys are matched
            // and stripped the same way as the stored values.
            foreach (string key in HttpContext.Current.Request.QueryString)
            {
                // Values without a name in the query string produce a null or empty key and are
                // skipped.
                if (!string.IsNullOrEmpty(key))
                {
                    if (!string.IsNullOrEmpty(parametersPrefix))
                    {
                        if (key.ToString().StartsWith(parametersPrefix, StringComparison.OrdinalIgnoreCase))
                        {
                            dictionary[key.ToString().Substring(parametersPrefix.Length)] = HttpContext.Current.Request.QueryString[key];
                        }
                    }
                    else
                    {
                        dictionary[key] = HttpContext.Current.Request.QueryString[key];
                    }
                }
            }
        }

        /// <summary>
        /// Gets the data from form.
        /// </summary>
        /// <param name="parametersPrefix">The parameters prefix.</param>
        /// <param name="dictionary">The dictionary.</param>
        public static void GetDataFromForm(string parametersPrefix, IOrderedDictionary dictionary)
        {
            // Same rules as the query string; form values overwrite query string values already
            // taken, because GetData calls this second.
            foreach (string key in HttpContext.Current.Request.Form)
            {
                if (!string.IsNullOrEmpty(key))
                {
                    if (!string.IsNullOrEmpty(parametersPrefix))
                    {
                        if (key.ToString().StartsWith(parametersPrefix, StringComparison.OrdinalIgnoreCase))
                        {
                            dictionary[key.ToString().Substring(parametersPrefix.Length)] = HttpContext.Current.Request.Form[key];
                        }
                    }
                    else
                    {
                        dictionary[key] = HttpContext.Current.Request.Form[key];
                    }
                }
            }
        }

        /// <summary>
        /// Gets the data from query string.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        protected virtual void GetDataFromQueryString(IOrderedDictionary dictionary)
        {
            // Uses ParametersPrefix as stored, without the default prefix or the zone formatting
            // applied in GetData.
            GetDataFromQueryString(this.ParametersPrefix, dictionary);
        }

        /// <summary>
        /// Gets the data from form.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        protected virtual void GetDataFromForm(IOrderedDictionary dictionary)
        {
            GetDataFromForm(this.ParametersPrefix, dictionary);
        }
    }
}
