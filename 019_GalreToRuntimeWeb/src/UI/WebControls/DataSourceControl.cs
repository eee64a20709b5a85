using System;
using System.Collections;
using System.Web.UI;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// Base of the generated per-entity data source controls. The generated class overrides
    /// LoadSet, NewEntity, SaveEntity, DeleteEntity, LoadEntity and CopyKeyValues; this class maps
    /// the data-bound control's select, insert, update and delete onto them, with the values of the
    /// operation (and of the request) in <see cref="Values"/>.
    /// </summary>
    public class DataSourceControl : System.Web.UI.DataSourceControl, IDictionaryValuesControl, IGalreToEntitySource, IGalreToSetSource
    {
        private DataSourceControlView _view;
        private IDictionary _values;
        private IGalreToEntity _entity;
        private IGalreToSet _set;

        /// <summary>
        /// Gets or sets the name of the method LoadSet runs.
        /// </summary>
        public string CommandName { get; set; }

        /// <summary>
        /// Gets the values the operations read: the request's form and query string values, then
        /// the keys and values of the running insert, update or delete.
        /// </summary>
        public IDictionary Values
        {
            get
            {
                if (_values == null)
                {
                    _values = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
                    FormControl.GetCurrentUrlValues(_values);
                    CopyKeyValues(_values);
                }
                return _values;
            }
        }

        public IGalreToEntity Entity
        {
            get { return _entity; }
        }

        public IGalreToSet Set
        {
            get { return _set; }
        }

        public virtual void LoadSet(IDictionary values, int pageIndex, int pageSize, PageOptions pageOptions)
        {
        }

        public virtual void LoadEntity(IDictionary values)
        {
        }

        /// <summary>
        /// Called by the generated override once the entity is created and saved: tells the
        /// bound controls that the data changed.
        /// </summary>
        public virtual void NewEntity()
        {
            RaiseDataSourceChangedEvent(EventArgs.Empty);
        }

        public virtual void SaveEntity()
        {
            RaiseDataSourceChangedEvent(EventArgs.Empty);
        }

        public virtual void DeleteEntity()
        {
            RaiseDataSourceChangedEvent(EventArgs.Empty);
        }

        protected virtual void CopyKeyValues(IDictionary values)
        {
        }

        protected void SetSet(IGalreToSet set)
        {
            _set = set;
        }

        protected void SetEntity(IGalreToEntity entity)
        {
            SetEntity(entity, false);
        }

        /// <summary>
        /// With setSet, Set becomes a one-item set (an empty one for a null entity), so a select
        /// that loads one entity shows it.
        /// </summary>
        protected void SetEntity(IGalreToEntity entity, bool setSet)
        {
            if (setSet)
            {
                GalreToSet set = new GalreToSet();
                if (entity != null)
                {
                    set.Add(entity);
                }
                _set = set;
            }
            _entity = entity;
        }

        protected override DataSourceView GetView(string viewName)
        {
            if (_view == null)
            {
                _view = new DataSourceControlView(this);
            }
            return _view;
        }

        protected override ICollection GetViewNames()
        {
            return new string[] { DataSourceControlView.DefaultViewName };
        }

        private void SetValues(params IDictionary[] dictionaries)
        {
            IDictionary values = Values;
            foreach (IDictionary dictionary in dictionaries)
            {
                if (dictionary == null)
                    continue;

                foreach (DictionaryEntry entry in dictionary)
                {
                    values[entry.Key] = entry.Value;
                }
            }
            CopyKeyValues(values);
        }

        private sealed class DataSourceControlView : DataSourceView
        {
            public const string DefaultViewName = "DefaultView";

            private readonly DataSourceControl _owner;

            public DataSourceControlView(DataSourceControl owner)
                : base(owner, DefaultViewName)
            {
                _owner = owner;
            }

            public override bool CanInsert
            {
                get { return true; }
            }

            public override bool CanUpdate
            {
                get { return true; }
            }

            public override bool CanDelete
            {
                get { return true; }
            }

            public override bool CanPage
            {
                get { return true; }
            }

            public override bool CanSort
            {
                get { return true; }
            }

            /// <summary>
            /// A paging request (MaximumRows above 0) becomes page StartRowIndex / MaximumRows of
            /// that size; a sort expression becomes the page options' order.
            /// </summary>
            protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
            {
                int pageIndex = 0;
                int pageSize = int.MaxValue;
                PageOptions pageOptions = null;
                if (arguments != null)
                {
                    if (arguments.MaximumRows > 0)
                    {
                        pageSize = arguments.MaximumRows;
                        pageIndex = arguments.StartRowIndex / pageSize;
                    }
                    if (!string.IsNullOrEmpty(arguments.SortExpression))
                    {
                        pageOptions = new PageOptions(arguments.SortExpression.Split(','));
                    }
                }

                _owner.LoadSet(_owner.Values, pageIndex, pageSize, pageOptions);
                return _owner.Set;
            }

            protected override int ExecuteInsert(IDictionary values)
            {
                _owner.SetValues(values);
                _owner.NewEntity();
                return 1;
            }

            protected override int ExecuteUpdate(IDictionary keys, IDictionary values, IDictionary oldValues)
            {
                _owner.SetValues(values, keys);
                _owner.SaveEntity();
                return 1;
            }

            protected override int ExecuteDelete(IDictionary keys, IDictionary oldValues)
            {
                _owner.SetValues(keys);
                _owner.DeleteEntity();
                return 1;
            }
        }
    }
}
