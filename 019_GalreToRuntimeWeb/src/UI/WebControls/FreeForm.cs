using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Represents a form.
    /// </summary>
    public class FreeForm : WebControl, INamingContainer
    {
        private ITemplate _itemTemplate;

        /// <summary>
        /// Occurs when the form changed.
        /// </summary>
        public event FormChangedEventHandler FormChanged;

        /// <summary>
        /// Gets or sets the decamelize options (<see cref="ConvertUtilities.DecamelizeOptions.Default"/> by default).
        /// </summary>
        [Browsable(true)]
        [DefaultValue(ConvertUtilities.DecamelizeOptions.Default)]
        public ConvertUtilities.DecamelizeOptions DecamelizeOptions
        {
            get 
            {
                object value = ViewState["DecamelizeOptions"];
                if (value == null)
                {
                    return ConvertUtilities.DecamelizeOptions.Default;
                }

                return (ConvertUtilities.DecamelizeOptions)value;
            }
            set
            {
                ViewState["DecamelizeOptions"] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indinating if empty values are removed.
        /// </summary>
        [DefaultValue(true)]
        [Browsable(true)]
        public bool RemoveEmptyValues
        {
            get
            {
                object value = ViewState["RemoveEmptyValues"];
                if (value == null)
                {
                    return true;
                }

                return (bool)value;
            }
            set
            {
                ViewState["RemoveEmptyValues"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the key format used to generate dictionary items. Use string.Format syntax. For instance "my{0}".
        /// </summary>
        [Browsable(true)]
        [DefaultValue("")]
        public string KeyFormat
        {
            get
            {
                object value = ViewState["KeyFormat"];
                if (value == null)
                {
                    return string.Empty;
                }

                return (string)value;
            }
            set
            {
                ViewState["KeyFormat"] = value;
            }
        }

        /// <summary>
        /// Extracts all the values from the form's controls.
        /// </summary>
        /// <param name="fieldValues">The dictectionary of all the values (nullable).</param>
        protected virtual void ExtractValues(IOrderedDictionary fieldValues)
        {
            if (fieldValues == null)
            {
                return;
            }

            IBindableTemplate temp = this.ItemTemplate as IBindableTemplate;
            if (temp == null)
            {
                return;
            }

            foreach (DictionaryEntry e in temp.ExtractValues(this))
            {
                if (e.Key != null)
                {
                    // With RemoveEmptyValues on, a null value or one whose string form is empty is
                    // dropped; with it off, every entry with a non-null key is kept, nulls
                    // included.
                    if (!this.RemoveEmptyValues || (e.Value != null && !string.IsNullOrEmpty(e.Value.ToString())))
                    {
                        string key;

                        // Decamelizing runs before KeyFormat, so the format wraps the already
                        // converted name.
                        if (this.DecamelizeOptions != ConvertUtilities.DecamelizeOptions.None)
                        {
                            key = ConvertUtilities.Decamelize(e.Key.ToString(), this.DecamelizeOptions);
                        }
                        else
                        {
                            key = e.Key.ToString();
                        }

                        if (!string.IsNullOrEmpty(this.KeyFormat))
                        {
                            // KeyFormat is passed to string.Format, so a format of "my{0}" turns
                            // key "Name" into "myName", and stray braces throw a FormatException.
                            key = string.Format(this.KeyFormat, key);
                        }

                        // The indexer assignment overwrites, so two template keys that map to the
                        // same final key keep only the last value.
                        fieldValues[key] = e.Value;
                    }
                }
            }
        }

        /// <summary>
        /// When overridden in a derived class, creates the child controls.
        /// </summary>
        protected override void CreateChildControls()
        {
            // Clearing first keeps the template from being instantiated twice when child controls
            // are recreated.
            Controls.Clear();

            // add child controls to the form
            if (ItemTemplate != null)
            {
                ItemTemplate.InstantiateIn(this);
            }
        }

        /// <summary>
        /// Determines whether the event for the server control is passed up the page's UI server control hierarchy.
        /// </summary>
        /// <param name="source">The source of the event.</param>
        /// <param name="args">An <see cref="EventArgs"/> that contains the event data.</param>
        /// <returns>
        /// true if the event has been canceled; otherwise, false.
        /// </returns>
        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            // Any button click bubbling up from the template raises FormChanged before the event
            // continues upward.
            IButtonControl button = source as IButtonControl;
            if (button != null)
            {
                OnFormChanged();
            }

            // The base result is returned, so the bubbled event is never cancelled here.
            return base.OnBubbleEvent(source, args);
        }

        /// <summary>
        /// Extracts the data bound values from the current form.
        /// </summary>
        /// <returns>The dictionary of values.</returns>
        protected virtual OrderedDictionary ExtractValues()
        {
            // Keys compare case-insensitively under the current culture, so keys that differ only
            // in case fold into one entry.
            OrderedDictionary datafields = new OrderedDictionary(StringComparer.CurrentCultureIgnoreCase);
            ExtractValues(datafields);
            return datafields;
        }

        /// <summary>
        /// Raises the <see cref="FormChanged"/> event.
        /// </summary>
        protected virtual void OnFormChanged()
        {
            // Copying the delegate to a local means a handler removed at the same moment cannot
            // null it between the check and the call.
            FormChangedEventHandler h = this.FormChanged;
            if (h != null)
            {
                // Values are only extracted when a handler is attached, so a form with no
                // subscribers does no extraction work.
                h(this, new FormChangedEventArgs(ExtractValues()));
            }
        }

        /// <summary>
        /// Binds the data.
        /// </summary>
        public override void DataBind()
        {
            // FormChanged is raised before the base data binding, so handlers receive the values
            // the template holds before this bind runs.
            OnFormChanged();
            base.DataBind();
        }

        /// <summary>
        /// Gets or sets the item template.
        /// </summary>
        /// <value>The item template.</value>
        [Browsable(false)]
        [TemplateContainer(typeof(FreeForm), BindingDirection.TwoWay)]
        [PersistenceMode(PersistenceMode.InnerProperty)]
        [DefaultValue((string) null)]
        public virtual ITemplate ItemTemplate
        {
            get
            {
                return _itemTemplate; 
            }
            set
            {
                _itemTemplate = value;
            }
        }
    }
}
