namespace GalreTo.Model.Persistence
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using GalreTo.Model.Code;
    using GalreTo.Runtime.Design;
    using GalreTo.Runtime.Utilities;

    /// <summary>
    /// Represent a <see cref="Procedure"/> collection.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    [System.Diagnostics.DebuggerDisplay("{ToString(\"Item[]\", null)}")]
    public class ProcedureCollection : SortableBindingCollection<Procedure, string>
    {
        /// <summary>
        /// Internal, so only this assembly creates instances; CloneEmptyCollection relies on it.
        /// </summary>
        internal ProcedureCollection()
        {
        }

        /// <summary>
        /// Create a new empty collection.
        /// </summary>
        /// <returns>The collection.</returns>
        protected override SortableBindingCollection<Procedure, string> CloneEmptyCollection()
        {
            return new ProcedureCollection();
        }

        /// <summary>
        /// The key is the package key and NUL, then the name, then NUL and the language. Example:
        /// package key "P", name "Load", language "x" gives "P\0Load\0x". A null package adds no
        /// prefix, and an unspecified language adds no suffix.
        /// </summary>
        internal static string GetKey(ProcedurePackage package, string name, string language)
        {
            string k = package != null ? (package.KeyName + '\0') : null;

            if (Body.IsUnspecifiedLanguage(language))
            {
                return k + name;
            }

            return k + name + '\0' + language;
        }

        /// <summary>
        /// Gets a <see cref="Procedure"/> out of its <paramref name="name"/> if it exists; or null.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <param name="name">The <see cref="Procedure"/> name.</param>
        /// <param name="language">The language. Can be null.</param>
        /// <param name="any">If the language doesn't exist, returns the first item found.</param>
        /// <returns>The <see cref="Procedure"/> or null.</returns>
        
		public Procedure Get(ProcedurePackage package, string name, string language, bool any)
        {
            // This overload always allows the unspecified-language fallback.
            return Get(package, name, language, true, any);
        }

        /// <summary>
        /// Gets a <see cref="Procedure"/> out of its <paramref name="name"/> if it exists; or null.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <param name="name">The <see cref="Procedure"/> name.</param>
        /// <param name="language">The language. Can be null.</param>
        /// <param name="returnUnspecified">If the language doesn't exist, returns the default one or the first one (if <paramref name="returnAny"/> is true).</param>
        /// <param name="returnAny">If the language doesn't exist, returns the first item found.</param>
        /// <returns>The <see cref="Procedure"/> or null.</returns>
        
		public Procedure Get(ProcedurePackage package, string name, string language, bool returnUnspecified, bool returnAny)
        {
            if (null == name)
            {
                throw new ArgumentNullException(global::SytaRa.License.Handler.GetValue<string>(2802, System.Reflection.Assembly.GetExecutingAssembly()));
            }

            // Any-match implies the unspecified fallback, so returnAny also enables that step.
            if (returnAny && !returnUnspecified)
            {
                returnUnspecified = true;
            }

            // A null or empty language is replaced by a fixed value before the key is built.
            if (string.IsNullOrEmpty(language))
            {
                language = global::SytaRa.License.Handler.GetValue<string>(123, System.Reflection.Assembly.GetExecutingAssembly());
            }

            Procedure procedure = this[GetKey(package, name, language)];
            if (null != procedure)
            {
                return procedure;
            }

            // The unspecified fallback runs only when the requested language was specific.
            // Otherwise the first lookup already covered it.
            if (!Body.IsUnspecifiedLanguage(language))
            {
                if (returnUnspecified)
                {
                    procedure = this[GetKey(package, name, global::SytaRa.License.Handler.GetValue<string>(123, System.Reflection.Assembly.GetExecutingAssembly()))];
                    if (null != procedure)
                    {
                        return procedure;
                    }
                }
            }

            // Last resort: a linear scan that ignores package and language and compares names
            // case-insensitively in the current culture. The first match in collection order wins.
            if (returnAny && this.Count > 0)
            {
                foreach (Procedure p in this)
                {
                    if (string.Compare(p.Name, name, true, CultureInfo.CurrentCulture) == 0)
                    {
                        return p;
                    }
                }
            }

            // It is always null here, because every hit returned earlier.
            return procedure;
        }
    }
}
