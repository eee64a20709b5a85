/*
 * Wraps a model Form for UI generation, exposing its names, a humanized display name and whether
 * it is the default or create form; instances sort by display name.
 */
using System;
using GalreTo.Model.UI;
using GalreTo.Model.Common.Naming;
using GalreTo.Runtime.Utilities;
using GalreTo.Model;

namespace GalreTo.Producers.UI
{
    public class VisibleForm : IComparable, IComparable<VisibleForm>, INamedObject, IDisplayNamedObject
    {
        public VisibleForm(Form form)
        {
            if (form == null)
            {
                throw new ArgumentNullException("form");
            }
            this.Form = form;
        }

        public Form Form
        {
            get;
            private set;
        }

        public virtual string IdentifierName
        {
            get
            {
                return this.Form.IdentifierName;
            }
        }

        public virtual string Name
        {
            get
            {
                return this.Form.Name;
            }
        }

        public bool IsCreateOrDefault
        {
            get
            {
                // True for the default form or for a form named create in any letter case.
                return this.Form.IsDefault || (String.Compare(this.Form.Name, "create", StringComparison.OrdinalIgnoreCase) == 0);
            }
        }

        public virtual string DisplayName
        {
            get
            {
                // Decamelized with the ForceFirstUpper, UnescapeUnicode, UnescapeHexadecimal and
                // KeepFirstUnderscores options, whereas VisibleMethod uses the default options.
                return this.Form.Name.Decamelize(ConvertUtilities.DecamelizeOptions.ForceFirstUpper | ConvertUtilities.DecamelizeOptions.UnescapeUnicode | ConvertUtilities.DecamelizeOptions.UnescapeHexadecimal | ConvertUtilities.DecamelizeOptions.KeepFirstUnderscores);
            }
        }

        int IComparable.CompareTo(object obj)
        {
            return this.CompareTo(obj as VisibleForm);
        }

        /// <summary>
        /// Compares display names with culture-sensitive comparison; a non-VisibleForm argument
        /// passed through IComparable arrives as null and throws.
        /// </summary>
        public virtual int CompareTo(VisibleForm other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            return this.DisplayName.CompareTo(other.DisplayName);
        }
    }
}
