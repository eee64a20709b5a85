using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Web;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.SharePoint.Resources;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// Defines a GalreTo form.
    /// </summary>
    [XmlType("form")]
    public sealed class GalreToForm : IComparable, IComparable<GalreToForm>, IEquatable<GalreToForm>
    {
        /// <summary>
        /// Prefix that marks a form name as custom; MakeCustomFormName adds it and
        /// GetCustomFormName strips it, so both must use the same text.
        /// </summary>
        private const string _customFormPrefix = "$custom$";
        private List<GalreToTab> _tabs;

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToForm"/> class.
        /// </summary>
        public GalreToForm()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToForm"/> class.
        /// </summary>
        public GalreToForm(string name)
        {
            // The list is created before anything else so Tabs, AddTab and the move methods never
            // see a null list, even when the form comes from XML.
            _tabs = new List<GalreToTab>();
            this.Name = name;
        }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        [XmlIgnore]
        public int Index
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of the form.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute("name")]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the tabs.
        /// </summary>
        [XmlElement("tab")]
        public GalreToTab[] Tabs
        {
            get
            {
                // Returns a copy, so callers that add to or reorder the returned array leave the
                // form unchanged; use AddTab, RemoveTab or the move methods instead.
                return _tabs.ToArray();
            }
            set
            {
                // A null array empties the list in place rather than storing null, which keeps
                // every other member able to use _tabs without a null check.
                if (value == null)
                {
                    _tabs.Clear();
                    return;
                }

                // Indexes are renumbered from the position in the supplied array, so any index
                // read from XML is replaced; for three tabs they become 0, 1 and 2.
                _tabs = new List<GalreToTab>(value);
                for (int i = 0; i < _tabs.Count; i++)
                {
                    _tabs[i].Index = i;
                }
            }
        }

        /// <summary>
        /// Gets the field identified by the specified unique id.
        /// </summary>
        public GalreToField GetField(string uniqueId)
        {
            if (uniqueId == null)
            {
                return null;
            }
            // A unique id is the tab name, column index and field name joined by '\0', for example
            // "General\01\0Title". Missing parts return null instead of throwing.
            string[] separators = uniqueId.Split('\0');
            if (separators.Length < 3)
            {
                return null;
            }

            GalreToTab tab = this.GetTab(separators[0]);
            if (tab == null)
            {
                return null;
            }

            // Both this check and the one below keep the column lookup inside the array, so a bad
            // id returns null instead of throwing.
            if (tab.Columns.Length == 0)
            {
                return null;
            }

            // A column part that is not a number falls back to 0, so such an id resolves to the
            // first column.
            int c = ConvertUtilities.ToInt32(separators[1], 0);
            if (tab.Columns.Length <= c)
            {
                return null;
            }
            GalreToColumn col = tab.Columns[c];

            return col.GetField(separators[2]);
        }

        public GalreToColumn GetColumn(string uniqueId)
        {
            if (uniqueId == null)
            {
                return null;
            }
            string[] separators = uniqueId.Split('\0');
            // This needs only the tab name and the column index, which is the form that
            // GalreToColumn.UniqueId produces.
            if (separators.Length < 2)
            {
                return null;
            }

            GalreToTab tab = this.GetTab(separators[0]);
            if (tab == null)
            {
                return null;
            }

            if (tab.Columns.Length == 0)
            {
                return null;
            }

            // A column part that is not a number falls back to 0, so the first column is returned.
            int c = ConvertUtilities.ToInt32(separators[1], 0);
            if (tab.Columns.Length <= c)
            {
                return null;
            }

            return tab.Columns[c];
        }

        /// <summary>
        /// Gets the tab with the specified name.
        /// </summary>
        public GalreToTab GetTab(string name)
        {
            if (name == null)
            {
                return null;
            }

            // Matching ignores case and returns the first tab with that name, so tabs whose names
            // differ only by case cannot be told apart here.
            foreach(var tab in this.Tabs)
            {
                if (string.Compare(tab.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return tab;
                }
            }
            return null;
        }

        /// <summary>
        /// Moves the tab up.
        /// </summary>
        /// <param name="tab">The tab.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="tab"/> is <strong>null</strong>.</para>
        /// </exception>
        public bool MoveTabUp(GalreToTab tab)
        {
            if (tab == null)
            {
                throw new ArgumentNullException("tab");
            }

            // The swap relies on tab.Index being the tab's current position in _tabs. The swap
            // updates Index on both tabs so it keeps matching the position.
            if (tab.Index <= 0)
            {
                return false;
            }

            // The two tabs are exchanged in the list and their Index values are updated.
            GalreToTab temp = _tabs[tab.Index - 1];
            _tabs[tab.Index - 1] = _tabs[tab.Index];
            _tabs[tab.Index] = temp;
            temp.Index = tab.Index;
            _tabs[tab.Index - 1].Index = tab.Index - 1;

            return true;
        }

        /// <summary>
        /// Moves the tab down.
        /// </summary>
        /// <param name="tab">The tab.</param>
        public bool MoveTabDown(GalreToTab tab)
        {
            if (tab == null)
            {
                throw new ArgumentNullException("tab");
            }

            // The last tab, or any tab whose Index is past the end, cannot move down, and false is
            // returned.
            if (tab.Index >= _tabs.Count - 1)
            {
                return false;
            }

            // As in MoveTabUp, the list positions change and both Index values are updated.
            GalreToTab temp = _tabs[tab.Index + 1];
            _tabs[tab.Index + 1] = _tabs[tab.Index];
            _tabs[tab.Index] = temp;
            temp.Index = tab.Index;
            _tabs[tab.Index + 1].Index = tab.Index + 1;

            return true;
        }

        public GalreToTab AddNewTab(string preferredName)
        {
            if (preferredName == null)
            {
                throw new ArgumentNullException("preferredName");
            }

            // Appends 1, 2, 3 and so on until no tab matches the name, ignoring case. With "Tab"
            // and "Tab1" taken, the result is "Tab2". The scan starts again after each hit, so the
            // order of the tabs does not matter.
            bool test;
            int count = 0;
            do
            {
                test = false;
                foreach (var tab in this.Tabs)
                {
                    if (string.Compare(tab.Name, count > 0 ? preferredName + count : preferredName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        test = true;
                        count++;
                        break;
                    }
                }
            }
            while (test);

            if (count > 0)
            {
                preferredName = preferredName + count;
            }

            // The new tab's Index is set to its position at the end of the list.
            GalreToTab tabResult = new GalreToTab(preferredName);
            tabResult.Index = _tabs.Count;
            _tabs.Add(tabResult);

            // Each new tab gets one empty column at index 0, so field and column lookups find a
            // column.
            GalreToColumn column = new GalreToColumn(0);
            tabResult.AddColumn(column);

            return tabResult;
        }

        public static GalreToForm GetNewCustomForm(IEnumerable<GalreToForm> forms)
        {
            if (forms == null)
            {
                throw new ArgumentNullException("forms");
            }

            // A new custom form gets one tab, named from a resource string, and that tab gets one
            // empty column.
            GalreToForm form = new GalreToForm(GetNewCustomFormName(forms));
            GalreToTab tab = new GalreToTab(SR.GetString("defaultTabName"));
            form.AddTab(tab);

            GalreToColumn column = new GalreToColumn(0);
            tab.AddColumn(column);

            return form;
        }

        public static string GetNewCustomFormName(IEnumerable<GalreToForm> forms)
        {
            if (forms == null)
            {
                throw new ArgumentNullException("forms");
            }

            // Looks for names "custom1", "custom2" and so on, ignoring case, and stops at the
            // first free one. With "Custom1" and "custom2" present, this returns "Custom3".
            bool test = false;
            int number = 1;
            do
            {
                test = false;
                foreach (var form in forms)
                {
                    if (string.Compare(form.Name, "custom" + number, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        test = true;
                        number++;
                        break;
                    }
                }
            }
            while (test);

            // The comparison ignores case, so returning "Custom" with a capital still avoids
            // clashes with lowercase names.
            return "Custom" + number;
        }

        public static string MakeCustomFormName(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            return _customFormPrefix + name;
        }

        /// <summary>
        /// Returns null for a null name or a name without the prefix, so callers can also use this
        /// to test whether a name is custom.
        /// </summary>
        public static string GetCustomFormName(string name)
        {
            if (name == null)
            {
                return null;
            }
            // StartsWith is called without a comparison type, so the check uses the current
            // culture's rules.
            if (!name.StartsWith(_customFormPrefix))
            {
                return null;
            }

            return name.Substring(_customFormPrefix.Length);
        }

        public GalreToFormDescriptor ToDescriptor(GalreToEntityDescriptor entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }
            List<GalreToTabDescriptor> tabs = new List<GalreToTabDescriptor>();
            foreach (var tab in this.Tabs)
            {
                tabs.Add(tab.ToDescriptor(entity));
            }
            // The form name is passed twice, apparently once as the name and once as the display
            // name. The result is always marked custom and uses the default options.
            return new GalreToFormDescriptor(this.Name, this.Name, FormOptions.Default, tabs.ToArray())
            {
                Entity = entity,
                IsCustom = true
            };
        }

        /// <summary>
        /// Removes a tab from this form.
        /// </summary>
        /// <param name="tab">The tab to remove.</param>
        /// <returns><strong>true</strong> if the tab was removed from the form; otherwise, <strong>false</strong>.</returns>
        public bool RemoveTab(GalreToTab tab)
        {
            // Remove matches by Equals, which for tabs compares names with case; a tab whose Name
            // is null never matches.
            if (tab == null || _tabs == null)
            {
                return false;
            }
            return _tabs.Remove(tab);
        }

        /// <summary>
        /// Removes a tab from this form.
        /// </summary>
        /// <param name="name">The name of the tab to remove.</param>
        /// <returns><strong>true</strong> if the tab was removed from the form; otherwise, <strong>false</strong>.</returns>
        public bool RemoveTab(string name)
        {
            if (name == null || _tabs == null)
            {
                return false;
            }

            // Finds the first tab whose name matches, ignoring case, and removes that tab; later
            // tabs with the same name stay.
            GalreToTab tab = null;
            foreach (var t in _tabs)
            {
                if (string.Compare(t.Name, name, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    tab = t;
                    break;
                }
            }
            return tab != null && _tabs.Remove(tab);
        }

        /// <summary>
        /// Adds a new tab.
        /// </summary>
        /// <param name="tab">The tab to add.</param>
        public void AddTab(GalreToTab tab)
        {
            if (tab == null)
            {
                throw new ArgumentNullException("tab");
            }
            // Duplicates are not rejected, and the added tab's Index is not set.
            _tabs.Add(tab);
        }

        int IComparable.CompareTo(object obj)
        {
            return this.CompareTo(obj as GalreToForm);
        }

        /// <summary>
        /// Compares the form to the current instance.
        /// </summary>
        /// <param name="other">The form to compare to this instance.</param>
        /// <returns>
        /// A 32-bit signed integer that indicates the relative order
        /// of the objects being compared. The return value has the following
        /// meanings:
        ///
        /// Value Meaning Less than zero This instance is less than
        /// <paramref name="other"/>.
        ///
        /// Zero This instance is equal to <paramref name="other"/>.
        ///
        /// Greater than zero This instance is greater than <paramref name="other"/>.
        /// </returns>
        public int CompareTo(GalreToForm other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            // A form with a null name sorts before every other form. Two forms with null names
            // each compare as less than the other.
            if (this.Name == null)
            {
                return -1;
            }
            // Uses culture-aware, case-sensitive string comparison, unlike the name lookups, which
            // ignore case.
            return this.Name.CompareTo(other.Name);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:Object.GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        public override int GetHashCode()
        {
            if (this.Name == null)
            {
                // Without a name the hash comes from the object's identity, which matches Equals
                // returning false for a form with a null name.
                return base.GetHashCode();
            }
            return this.Name.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:Object"/> is equal to the current <see cref="T:Object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="T:Object"/> to compare with the current <see cref="T:Object"/>.</param>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as GalreToForm);
        }

        /// <summary>
        /// Determines whether the specified <see cref="GalreToForm"/> is equal to the current <see cref="T:Object"/>.
        /// </summary>
        /// <param name="other">The <see cref="GalreToForm"/> to compare with the current <see cref="T:Object"/>.</param>
        public bool Equals(GalreToForm other)
        {
            if (object.ReferenceEquals(other, null))
            {
                return false;
            }
            
            // A form with a null name is equal to nothing, not even itself. Comparison is
            // case-sensitive and ordinal.
            if (this.Name == null)
            {
                return false;
            }
            return this.Name.Equals(other.Name);
        }

        /// <summary>
        /// Deserializes a <see cref="GalreToForm"/> array.
        /// </summary>
        public static GalreToForm[] DeserializeArray(string text)
        {
            return DeserializeArray(text, false);
        }

        /// <summary>
        /// Deserializes a <see cref="GalreToForm"/> array.
        /// </summary>
        public static GalreToForm[] DeserializeArray(string text, bool throwIfError)
        {
            // Null or empty text gives null, while text that cannot be read gives an empty array
            // unless throwIfError is set. Callers need to handle both results.
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            // A new XmlSerializer is built on every call.
            try
            {
                var ser = new XmlSerializer(typeof(GalreToForm[]));
                using (StringReader reader = new StringReader(text))
                {
                    return (GalreToForm[])ser.Deserialize(reader);
                }
            }
            catch
            {
                // Every exception is caught, not only XML errors. With throwIfError the original
                // exception is rethrown with its stack trace.
                if (throwIfError)
                {
                    throw;
                }
                return new GalreToForm[0];
            }
        }

        /// <summary>
        /// Deserializes the form.
        /// </summary>
        public static GalreToForm Deserialize(string text)
        {
            return Deserialize(text, false);
        }

        /// <summary>
        /// Deserializes the form.
        /// </summary>
        public static GalreToForm Deserialize(string text, bool throwIfError)
        {
            // Null or empty text gives null, while text that cannot be read gives an empty,
            // unnamed form unless throwIfError is set.
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            try
            {
                var ser = new XmlSerializer(typeof(GalreToForm));
                using (StringReader reader = new StringReader(text))
                {
                    return (GalreToForm)ser.Deserialize(reader);
                }
            }
            catch
            {
                if (throwIfError)
                {
                    throw;
                }
                return new GalreToForm();
            }
        }

        /// <summary>
        /// Serializes this instance.
        /// </summary>
        public string Serialize()
        {
            var ser = new XmlSerializer(typeof(GalreToForm));
            using (StringWriter writer = new StringWriter())
            {
                ser.Serialize(writer, this);
                // Removes the UTF-16 declaration that StringWriter adds. The match needs the exact
                // text and Environment.NewLine; if either differs, the declaration stays.
                return writer.ToString().Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>" + Environment.NewLine, null);
            }
        }

        /// <summary>
        /// Serializes a forms array.
        /// </summary>
        public static string SerializeArray(GalreToForm[] fields)
        {
            // A null array gives null instead of an empty XML list.
            if (fields == null)
            {
                return null;
            }

            var ser = new XmlSerializer(typeof(GalreToForm[]));
            using (StringWriter writer = new StringWriter())
            {
                ser.Serialize(writer, fields);
                return writer.ToString().Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>" + Environment.NewLine, null);
            }
        }
    }
}
