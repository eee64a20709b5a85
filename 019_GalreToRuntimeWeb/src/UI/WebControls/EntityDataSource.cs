using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Web.Compilation;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Model;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// A control that enables entity binding scenarios on a Web page.
    /// </summary>
    /// <remarks>This class is similar to <see cref="ObjectDataSource"/>.</remarks>
    [ParseChildren(true)]
    [PersistChildren(false)]
    [DefaultProperty("TypeName")]
    public class EntityDataSource : System.Web.UI.DataSourceControl
    {
        /// <summary>
        /// The default page size.
        /// </summary>
        public const int DefaultPageSize = 10;

        /// <summary>
        /// Created on first access through View, never in the constructor, so every property and
        /// event below forwards to the same lazily built view.
        /// </summary>
        private EntityDataSourceView _view;

        /// <summary>
        /// Handlers are stored on the view, not on this control; adding or removing a handler here
        /// forces the view to be created.
        /// </summary>
        public event EventHandler<EntityDataSourceErrorEventArgs> Error
        {
            add
            {
                View.Error += value;
            }
            remove
            {
                View.Error -= value;
            }
        }

        /// <summary>
        /// Occurs just before the entity instance is created during a <see cref="Method"/>.
        /// </summary>
        public event EventHandler<EntityDataSourceCreatingEventArgs> Creating
        {
            add
            {
                View.Creating += value;
            }
            remove
            {
                View.Creating -= value;
            }
        }

        /// <summary>
        /// Occurs just after the <see cref="EntityDataSource" /> control deletes a row.
        /// </summary>
        /// <remarks>
        /// Performing actions in an event handler provides a convenient way to execute custom code after the <see cref="EntityDataSource" /> control determines the number of rows affected in a Delete operation.
        /// </remarks>
        public event EventHandler<EntityDataSourceEventArgs> Deleted
        {
            add
            {
                View.Deleted += value;
            }
            remove
            {
                View.Deleted -= value;
            }
        }

        /// <summary>
        /// Occurs just before the <see cref="EntityDataSource" /> control deletes a row.
        /// </summary>
        /// <remarks>
        /// Handling the <see cref="Deleting" /> event provides an opportunity to examine the parameter values and the values of a row before the entity instance is deleted. You can also use this event to disable the delete operation if necessary.
        /// </remarks>
        public event EventHandler<EntityDataSourceEventArgs> Deleting
        {
            add
            {
                View.Deleting += value;
            }
            remove
            {
                View.Deleting -= value;
            }
        }

        /// <summary>
        /// Occurs just before the entity instance of the Insert or Update operation is copied at the end of the <see cref="Method" />.
        /// </summary>
        /// <remarks>
        /// Handling this event provides an opportunity to examine the property values of the entity instance after the user enters new values but before the entity instance is updated, allowing you to use the entity instance property values to perform special processing such as reporting errors to the user.
        /// </remarks>
        public event EventHandler<EntityDataSourceEventArgs> Copying
        {
            add
            {
                View.Copying += value;
            }
            remove
            {
                View.Copying -= value;
            }
        }

        /// <summary>
        /// Occurs just after the <see cref="EntityDataSource" /> control updates an entity instance at the end of the <see cref="Method"/>.
        /// </summary>
        /// <remarks>
        /// This event is useful for performing actions such as checking error codes returned from the entity instance and performing custom error handling for the Update operation. For more information about how to handle methods in the <see cref="System.Web.UI.DataSourceControl" />, see <see cref="System.Web.UI.DataSourceView" />.
        /// </remarks>
        public event EventHandler<EntityDataSourceEventArgs> Saved
        {
            add
            {
                View.Saved += value;
            }
            remove
            {
                View.Saved -= value;
            }
        }

        /// <summary>
        /// Occurs just before the method invokes at the end of the <see cref="Method"/>.
        /// </summary>
        /// <remarks>
        /// The <see cref="Saving" /> event is useful for examining the property values of the entity object. For Saving operations, where there are new values to be entered, the parameter values are examined before the entity instance is updated, enabling you to cancel the update.
        /// </remarks>
        public event EventHandler<EntityDataSourceEventArgs> Saving
        {
            add
            {
                View.Saving += value;
            }
            remove
            {
                View.Saving -= value;
            }
        }

        /// <summary>
        /// Occurs after the entity instance method is called during a <see cref="EntityDataSource"/> operation.
        /// </summary>
        /// <remarks>
        /// The <see cref="MethodCalled" /> event enables you to examine the return value of a method.
        /// </remarks>
        public event EventHandler<EntityDataSourceMethodCalledEventArgs> MethodCalled
        {
            add
            {
                View.MethodCalled += value;
            }
            remove
            {
                View.MethodCalled -= value;
            }
        }

        /// <summary>
        /// Occurs just before the specified method is executed by an <see cref="EntityDataSource" /> control.
        /// </summary>
        /// <remarks>
        /// The <see cref="MethodCalling" /> event enables you to examine the input parameter values of a method.
        /// </remarks>
        public event EventHandler<EntityDataSourceMethodCallingEventArgs> MethodCalling
        {
            add
            {
                View.MethodCalling += value;
            }
            remove
            {
                View.MethodCalling -= value;
            }
        }

        /// <summary>
        /// Every view name, including null or empty, maps to the single default view, so the
        /// control exposes exactly one view.
        /// </summary>
        [DebuggerStepThrough]
        protected override DataSourceView GetView(string viewName)
        {
            return View;
        }

        /// <summary>
        /// Creates a new <see cref="EntityDataSourceView" /> instance object.
        /// </summary>
        /// <returns>An instance of the <see cref="EntityDataSourceView" /> class.</returns>
        protected virtual EntityDataSourceView CreateView()
        {
            return new EntityDataSourceView(this);
        }

        /// <summary>
        /// Gets the default view for the <see cref="EntityDataSource" /> control.
        /// </summary>
        /// <returns>The <see cref="EntityDataSourceView" /> instance that represents the default view.</returns>
        public EntityDataSourceView View
        {
            get
            {
                // Lazy creation lets a derived class's CreateView run after construction, when
                // overridden members are ready.
                if (_view == null)
                {
                    _view = CreateView();
                    // A view created after tracking has begun must start tracking at once, or
                    // changes made to it before the next save would be left out of view state.
                    if (IsTrackingViewState)
                        ((IStateManager)_view).TrackViewState();
                }
                return _view;
            }
        }

        /// <summary>
        /// Gets or sets a method name that the <see cref="EntityDataSource" /> control uses to select, delete, insert, or update entities.
        /// </summary>
        [DefaultValue("")]
        public string Method
        {
            [DebuggerStepThrough]
            get
            {
                return View.Method;
            }
            [DebuggerStepThrough]
            set
            {
                View.Method = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the business entity type that the <see cref="EntityDataSource" /> control represents.
        /// </summary>
        /// <value>
        /// The name of the business entity type that the <see cref="EntityDataSource" /> control represents. The default value is <see cref="System.String.Empty" />.
        /// </value>
        /// <exception cref="ArgumentException">
        /// The type is not valid.
        /// </exception>
        /// <remarks>
        /// A type name is valid if the <see cref="Type.GetType(string)" /> 
        /// method implementation does not throw an exception when the 
        /// type name is passed as an argument.
        /// If the type is not valid, and its assembly is not part of the application,
        /// assembly information must is appended, detailed as: FullyQualified-TypeName, AssemblyName, AssemblyConfiguration, AssemblyCulture, AssemblyPublicKeyToken
        /// </remarks>
        [DefaultValue("")]
        public string TypeName
        {
            [DebuggerStepThrough]
            get
            {
                return View.TypeName;
            }
            [DebuggerStepThrough]
            set
            {
                View.TypeName = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Load method is called before the Save method.
        /// </summary>
        /// <value><b>true</b> if the Load method is called before the Save method; otherwise <b>false</b>.</value>
        [DefaultValue(true)]
        public bool LoadBeforeSave
        {
            [DebuggerStepThrough]
            get
            {
                return View.LoadBeforeSave;
            }
            [DebuggerStepThrough]
            set
            {
                View.LoadBeforeSave = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the Load method is called before the Delete method.
        /// </summary>
        /// <value><b>true</b> if the Load method is called before the Delete method; otherwise <b>false</b>.</value>
        [DefaultValue(false)]
        public bool LoadBeforeDelete
        {
            [DebuggerStepThrough]
            get
            {
                return View.LoadBeforeDelete;
            }
            [DebuggerStepThrough]
            set
            {
                View.LoadBeforeDelete = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to add a fake empty row if the IList is empty.
        /// </summary>
        /// <value><b>true</b> if a fake empty row is added if the IList is empty; otherwise <b>false</b>.</value>
        [DefaultValue(false)]
        public bool AddFakeRowIfEmpty
        {
            [DebuggerStepThrough]
            get
            {
                return View.AddFakeRowIfEmpty;
            }
            [DebuggerStepThrough]
            set
            {
                View.AddFakeRowIfEmpty = value;
            }
        }

        /// <summary>
        /// All of the values below are kept in the view, so their defaults and view state behaviour
        /// are those of EntityDataSourceView.
        /// </summary>
        [DefaultValue(AutoParametersModes.None)]
        public AutoParametersModes AutoParametersModes
        {
            [DebuggerStepThrough]
            get
            {
                return View.AutoParametersModes;
            }
            [DebuggerStepThrough]
            set
            {
                View.AutoParametersModes = value;
            }
        }

        [DefaultValue(null)]
        public string AutoParametersPrefix
        {
            [DebuggerStepThrough]
            get
            {
                return View.AutoParametersPrefix;
            }
            [DebuggerStepThrough]
            set
            {
                View.AutoParametersPrefix = value;
            }
        }

        /// <summary>
        /// Gets or sets the options used to find the method.
        /// </summary>
        /// <value>The options used to find the method.</value>
        [DefaultValue(MethodDescriptorOptions.Save | MethodDescriptorOptions.PageLoad)]
        public MethodDescriptorOptions MethodOptions
        {
            [DebuggerStepThrough]
            get
            {
                return View.MethodOptions;
            }
            [DebuggerStepThrough]
            set
            {
                View.MethodOptions = value;
            }
        }

        /// <summary>
        /// The default matches DefaultPageSize, 10 rows.
        /// </summary>
        [DefaultValue(DefaultPageSize)]
        public int PageSize
        {
            [DebuggerStepThrough]
            get
            {
                return View.PageSize;
            }
            [DebuggerStepThrough]
            set
            {
                View.PageSize = value;
            }
        }

        [DefaultValue("")]
        public string CreateInstanceMappings
        {
            [DebuggerStepThrough]
            get
            {
                return View.CreateInstanceMappings;
            }
            [DebuggerStepThrough]
            set
            {
                View.CreateInstanceMappings = value;
            }
        }

        /// <summary>
        /// Gets the parameters to use for <see cref="Method" />.
        /// </summary>
        /// <value>A <see cref="ParameterCollection" /> that contains parameters.</value>
        [DefaultValue(null)]
        [MergableProperty(false)]
        [Editor("System.Web.UI.Design.WebControls.ParameterCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
        [global::System.Web.UI.PersistenceMode(global::System.Web.UI.PersistenceMode.InnerProperty)]
        public ParameterCollection Parameters
        {
            [DebuggerStepThrough]
            get
            {
                return View.Parameters;
            }
        }

        /// <summary>
        /// Gets the <see cref="IEntityDataSource.EntityType" /> of the input <see cref="IDataSource" />.
        /// </summary>
        /// <param name="dataSource">The <see cref="IDataSource" /> from which to get the entity type.</param>
        /// <returns>The <see cref="IEntityDataSource.EntityType" /> of the <paramref name="dataSource" />.</returns>
        public static Type GetEntityType(IDataSource dataSource)
        {
            if (dataSource == null)
            {
                return null;
            }
            var edsDataSource = dataSource as EntityDataSource;
            if (edsDataSource != null && edsDataSource.View.EntityDescriptor != null)
            {
                return edsDataSource.View.EntityDescriptor.EntityType;
            }
            var objectDataSource = dataSource as ObjectDataSource;
            if (objectDataSource != null)
            {
                // DataObjectTypeName takes precedence over TypeName. Both lookups pass false for
                // throwOnError, so an unknown name yields null rather than an exception.
                if (!string.IsNullOrEmpty(objectDataSource.DataObjectTypeName))
                {
                    return BuildManager.GetType(objectDataSource.DataObjectTypeName, false, false);
                }
                else if (objectDataSource.TypeName != null)
                {
                    return BuildManager.GetType(objectDataSource.TypeName, false, false);
                }
            }
            return null;
        }

        /// <summary>
        /// These overloads read from the first row (pageIndex 0) with a page size of int.MaxValue,
        /// so they ask for every record.
        /// </summary>
        public static IEnumerable GetEnumerable(string entityTypeName)
        {
            return GetEnumerable(null, entityTypeName, null, null, 0, int.MaxValue, null, null, false);
        }

        public static IEnumerable GetEnumerable(string entityTypeName, string choiceMethodName)
        {
            return GetEnumerable(null, entityTypeName, choiceMethodName, null, 0, int.MaxValue, null, null, false);
        }

        public static IEnumerable GetEnumerable(string entityTypeName, string choiceMethodName, IOrderedDictionary values)
        {
            return GetEnumerable(null, entityTypeName, choiceMethodName, values, 0, int.MaxValue, null, null, false);
        }

        public static IEnumerable GetEnumerable(string entityTypeName, string choiceMethodName, IOrderedDictionary values, int pageIndex, int pageSize, PageOptions pageOptions)
        {
            return GetEnumerable(null, entityTypeName, choiceMethodName, values, pageIndex, pageSize, pageOptions, null, false);
        }

        public static IEnumerable GetEnumerable(string entityTypeName, string choiceMethodName, IOrderedDictionary values, int pageIndex, int pageSize, PageOptions pageOptions, bool addFakeRowIfEmpty)
        {
            return GetEnumerable(null, entityTypeName, choiceMethodName, values, pageIndex, pageSize, pageOptions, null, addFakeRowIfEmpty);
        }

        /// <summary>
        /// Returns the enumerable held by the view from GetView. The cast relies on GetView always
        /// returning an EnumerableDataSourceView.
        /// </summary>
        public static IEnumerable GetEnumerable(Control owner, string entityTypeName, string choiceMethodName, IOrderedDictionary values, int pageIndex, int pageSize, PageOptions pageOptions, IComparer comparer, bool addFakeRowIfEmpty)
        {
            EnumerableDataSourceView view = (EnumerableDataSourceView)GetView(owner, entityTypeName, choiceMethodName, values, pageIndex, pageSize, pageOptions, comparer, addFakeRowIfEmpty);

            return view._enumerable;
        }

        /// <summary>
        /// Runs a list method against the named entity type and wraps the result in a view,
        /// optionally sorting it with comparer.
        /// </summary>
        public static DataSourceView GetView(Control owner, string entityTypeName, string choiceMethodName, IOrderedDictionary values, int pageIndex, int pageSize, PageOptions pageOptions, IComparer comparer, bool addFakeRowIfEmpty)
        {
            // With no type name there is nothing to query, so an empty view over a null enumerable
            // is returned.
            if (string.IsNullOrEmpty(entityTypeName))
            {
                return new EnumerableDataSource(null).View;
            }

            // A null or empty method name falls back to PageLoadAll.
            if (string.IsNullOrEmpty(choiceMethodName))
            {
                choiceMethodName = "PageLoadAll";
            }

            // The lookup passes true as its last argument, unlike the method lookups below.
            EntityDescriptor ed = ProjectDescriptor.Current.GetEntityDescriptor(entityTypeName, true);
            // The method lookup is tried up to three times. The first two tries pass false and may
            // return null. Only the last try, limited to Save methods, passes true.
            MethodDescriptor md = ed.GetMethodDescriptor(choiceMethodName, MethodDescriptorOptions.All, Type.EmptyTypes, false);
            if (md == null)
            {
                // The second try repeats the search with PageLoad methods removed from the
                // options.
                md = ed.GetMethodDescriptor(choiceMethodName, MethodDescriptorOptions.All & ~MethodDescriptorOptions.PageLoad, Type.EmptyTypes, false);
                if (md == null)
                {
                    md = ed.GetMethodDescriptor(choiceMethodName, MethodDescriptorOptions.Save, Type.EmptyTypes, true);
                }
            }

            // Select receives no owning view, so no page events are raised here.
            IEnumerable res = EntityDataSourceView.Select(null, md, values, pageIndex, pageSize, pageOptions, addFakeRowIfEmpty);

            if (comparer == null)
            {
                return new EnumerableDataSource(res).View;
            }

            // The results are copied into a list because ArrayList.Sort needs an in-memory list.
            // The whole result set is held in memory while it is sorted.
            System.Collections.ArrayList list = new System.Collections.ArrayList();
            foreach (var v in res)
            {
                list.Add(v);
            }
            list.Sort(comparer);

            return new EnumerableDataSource(list).View;
        }
    }
}
