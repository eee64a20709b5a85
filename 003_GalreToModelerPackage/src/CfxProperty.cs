/*
 * Stores hierarchy property values keyed by integer ID, with overloads that take __VSHPROPID
 * values and cast them to int. CfxProperty pairs one ID with its value, and CfxPropertyCollection
 * holds at most one per ID in a dictionary. GetValue falls back to a caller-supplied default for
 * unknown IDs, and SetValue creates an entry or updates it in place.
 */
using System.Collections.Generic;
using GalreTo.Runtime.Utilities;
using GalreTo.Modeler.Package.Utilities;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;

namespace GalreTo.Modeler.Package
{
    public class CfxProperty
    {
        public CfxProperty(int id)
            : this(id, null)
        {
        }

        public CfxProperty(int id, object value)
        {
            Id = id;
            Value = value;
        }

        #region Public

        public int Id { get; private set; }
        public object Value { get; set; }

        #endregion
    }

    public class CfxPropertyCollection : IEnumerable<CfxProperty>
    {
        private readonly Dictionary<int, CfxProperty> _dictionary;

        public CfxPropertyCollection()
        {
            _dictionary = new Dictionary<int, CfxProperty>();
        }

        public int Count
        {
            get { return _dictionary.Count; }
        }

        public object GetValue(__VSHPROPID id, object defaultValue)
        {
            return GetValue((int)id, defaultValue);
        }

        /// <summary>
        /// A stored null is returned as null and is not replaced by the default; only a missing ID
        /// yields defaultValue.
        /// </summary>
        public object GetValue(int id, object defaultValue)
        {
            CfxProperty property;
            if (_dictionary.TryGetValue(id, out property))
                return property.Value;
            return defaultValue;
        }

        public void SetValue(__VSHPROPID id, object value)
        {
            SetValue((int)id, value);
        }

        /// <summary>
        /// Setting an existing ID keeps the same CfxProperty instance, so references obtained
        /// through enumeration see the new value.
        /// </summary>
        public void SetValue(int id, object value)
        {
            CfxProperty property;
            if (!_dictionary.TryGetValue(id, out property))
            {
                property = new CfxProperty(id, value);
                _dictionary.Add(id, property);
            }
            else
                property.Value = value;
        }

        #region IEnumerable<CfxProperty> Members

        /// <summary>
        /// Enumeration follows the dictionary's order, not necessarily the order in which IDs were
        /// first set.
        /// </summary>
        public IEnumerator<CfxProperty> GetEnumerator()
        {
            return _dictionary.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
