/*
 * Holds web control producers in insertion order and also indexes them by a composite key of
 * postfix and base type CLR full name. Callers can therefore either enumerate the producers or
 * find the one producer registered for a given postfix and type. Add writes to both stores so the
 * list and the table stay in step, and the shown members offer no way to remove an entry.
 */
#region using directives

using System;
using System.Collections;

using GalreTo.Model;
using GalreTo.Model.UI;
using GalreTo.Runtime;

#endregion

namespace GalreTo.Producers.CodeDom.UI.Web
{
    public sealed class WebControlProducerCollection : ICollection
    {
        #region Fields

        private ArrayList _list;
        private Hashtable _table;

        #region Internals

        private ControlDefinition[] _controlDefinitions;

        #endregion

        #endregion

        #region Constructors

        #region Internal

        internal WebControlProducerCollection()
        {
            this._list = new ArrayList();
            // Keys compare case-insensitively under the current culture, so postfixes "grid" and
            // "Grid" for the same type produce the same key.
            this._table = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
        }

        #endregion

        #endregion

        #region Properties

        #region Public

        /// <summary>
        /// Built on the first read from the producers in list order and then cached; producers
        /// added after that read do not appear in it.
        /// </summary>
        public ControlDefinition[] ControlDefinitions
        {
            get
            {
                if (this._controlDefinitions == null)
                {
                    ArrayList controlDefinitions = new ArrayList(this.Count);

                    foreach (WebControlProducer webControlProducer in this)
                    {
                        controlDefinitions.Add(webControlProducer.ControlDefinition);
                    }

                    this._controlDefinitions = new ControlDefinition[controlDefinitions.Count];
                    controlDefinitions.CopyTo(this._controlDefinitions);
                }
                return this._controlDefinitions;
            }
        }

        public WebControlProducer this[string postfix, BaseType baseType]
        {
            get
            {
                if (postfix == null) 
                    throw new ArgumentNullException("postfix");

                if (baseType == null) 
                    throw new ArgumentNullException("baseType");

                // The NUL separator keeps the two parts apart: postfix "Ab" with type "C.D" gives
                // "Ab\0C.D", distinct from postfix "A" with type "bC.D". An unknown key yields
                // null rather than throwing.
                return this._table[postfix + "\0" + baseType.ClrFullTypeName] as WebControlProducer;
            }
        }

        public WebControlProducer this[int index]
        {
            // An index outside 0..Count-1 throws ArgumentOutOfRangeException from the underlying
            // ArrayList.
            get { return (WebControlProducer)this._list[index]; }
        }

        #endregion

        #endregion

        #region Methods

        #region Public

        public void Add(WebControlProducer webControlProducer)
        {
            if (webControlProducer == null)
                throw new ArgumentNullException("webControlProducer");

            // Hashtable.Add throws ArgumentException when a producer with the same postfix and
            // type name (ignoring case) is already present; because the table is written first,
            // the rejected producer never reaches the list.
            this._table.Add(webControlProducer.PostFix + "\0" + webControlProducer.BaseType.ClrFullTypeName, webControlProducer);
            this._list.Add(webControlProducer);
        }
        #endregion

        #endregion

        #region Interfaces implementation

        #region ICollection

        public int Count
        {
            get { return this._list.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return this._list.GetEnumerator();
        }

        #endregion

        #region ICollection

        void ICollection.CopyTo(Array array, int index)
        {
            this._list.CopyTo(array, index);
        }

        public void CopyTo(WebControlProducer[] array, int index)
        {
            ((ICollection)this).CopyTo(array, index);
        }

        public bool IsSynchronized
        {
            get { return this._list.IsSynchronized; }
        }

        public Object SyncRoot
        {
            get { return this._list.SyncRoot; }
        }

        #endregion

        #endregion
    }
}
