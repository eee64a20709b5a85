using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Persistence
{
	#region ProcedureStatement

	/// <summary>
	/// Represents an generic procedure statement.
	/// </summary>
	[TypeConverter(typeof(ModelTypeConverter))]
	[ModelPropertyTab]
	[DebuggerDisplay("{DisplayName}")]
	public class ProcedureStatement : INodeInfo, IDisplayNamedObject, ITraceable, ICompatible, IXmlLineInfo
    {
		#region Members

        private string _displayName;
	    private IDictionary<string, object> _data;
        private StoreCollection _stores;
        private readonly View _view;
        private bool _errorSetter;
        private bool _rowCountSetter;
        private ProcedureStatement _parent;

		#endregion
		#region Cons

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcedureStatement"/> class. 
        /// </summary>
        /// <param name="view">The view owning this statement.</param>
        public ProcedureStatement(View view)
        {
            if (view == null)
                throw new ArgumentNullException("view");

            _view = view;
        }

	    /// <summary>
		/// Initializes a new instance of the <see cref="ProcedureStatement"/> class. 
		/// </summary>
		/// <param name="parent">The parent statement.</param>
        public ProcedureStatement(ProcedureStatement parent)
        {
            // Only a block statement may be built without a parent, which lets it be the root of a
            // tree. Any other statement needs one.
            if (parent == null && ! (this is ProcedureBlockStatement))
                throw new CodeFluentInternalException();

            Parent = parent;
            // A child takes its parent's view when it is built. A statement under a procedure
            // keeps a null view, which is what makes Procedure resolve through Parent.
            if (parent != null)
                _view = parent.View;
        }

		#endregion

        /// <summary>
        /// Gets the project.
        /// </summary>
        /// <value>The project.</value>
        public Project Project
        {
            get
            {
                if (View != null && View.Database != null)
                    return View.Database.Project;

                if (Procedure != null && Procedure.Database != null)
                    return Procedure.Database.Project;

                return null;
            }
        }

		/// <summary>
		/// The view takes precedence over the procedure; with neither, every flag reads as
		/// disabled.
		/// </summary>
		bool ICompatible.IsCompatibilityFlagEnabled(int code, bool checkAscendency)
		{
            if (_view != null)
                return ((ICompatible)_view).IsCompatibilityFlagEnabled(code, checkAscendency);

			if (Procedure != null)
				return ((ICompatible)Procedure).IsCompatibilityFlagEnabled(code, checkAscendency);

			return false;
		}

		/// <summary>
		/// Setting a flag does nothing here; flags are only read through the view or the procedure.
		/// </summary>
		void ICompatible.SetCompatibilityFlag(int code, bool enabled)
		{
		}

		/// <summary>
		/// Gets the store data.
		/// </summary>
        [Browsable(false)]
        public IDictionary<string, object> Data
	    {
            // Keys are compared case-insensitively under the current culture, so "Key" and "KEY"
            // are the same entry.
            get { return _data ?? (_data = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase)); }
	    }

		#region Visits

        /// <summary>
        /// Visits statements with a specified action.
        /// </summary>
        public virtual void Visit<T>(Action<T> action) where T : ProcedureStatement
        {
            // The cast throws InvalidCastException when this node is not a T, so T must fit every
            // node the walk reaches; ProcedureStatement always does.
            action((T)this);
        }

        /// <summary>
        /// Visits statements with a specified action.
        /// </summary>
        public virtual bool Visit<T>(Predicate<T> action) where T : ProcedureStatement
        {
            return action((T)this);
        }

	    #endregion

        protected virtual DistinctDictionary<Table> GetNeededTables()
        {
            var tables = new DistinctDictionary<Table>();
            // Each node visited adds its own tables into the shared dictionary, so subclasses
            // override the overload that takes a dictionary, not this one.
            Visit<ProcedureStatement>
                (
                    delegate(ProcedureStatement statement) { statement.GetNeededTables(tables); }
                );
            return tables;
        }

        protected virtual void GetNeededTables(DistinctDictionary<Table> tables)
        {
        }

        internal DistinctDictionary<Table> GetJoinsTables()
        {
            var tables = new DistinctDictionary<Table>();
            Visit<ProcedureStatement>
                (
                    delegate(ProcedureStatement statement)
                    {
                        var joins = statement as ProcedureWithJoinsStatement;
                        if (joins != null)
                        {
                            foreach (Table table in joins.Tables)
                            {
                                tables.Add(table);
                            }
                        }
                    }
                );
            return tables;
        }

        internal DistinctDictionary<TableRef> GetJoinTableRefs()
        {
            var tables = new DistinctDictionary<TableRef>();
            Visit<ProcedureStatement>
                (
                    delegate(ProcedureStatement statement)
                    {
                        var join = statement as ProcedureJoinStatement;
                        if (join != null)
                            tables.Add(join.TableRef);
                    }
                );
            return tables;
        }

        /// <summary>
        /// Gets the display name with a specified indent.
        /// </summary>
        /// <param name="indent">The indent index.</param>
        public virtual string GetDisplayName(int indent)
        {
            return new string(' ', indent) + GetType().Name;
        }

        internal virtual void Validate()
        {
        }

        /// <summary>
        /// Gets a value indicating whether this statement is a cross store statement.
        /// </summary>
        /// <remarks>A statement is cross store when it relies on two or more stores.</remarks>
        [DisplayName("Is Cross Store")]
        [ModelLevel(ModelLevel.Medium)]
        [Category("Persistence")]
        public virtual bool IsCrossStore
        {
            // This is true only for two or more stores; zero or one is not cross-store.
            get { return Stores.Count > 1; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this statement sets the error.
        /// </summary>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Advanced)]
        [DisplayName("Is Error Setter")]
        public virtual bool IsErrorSetter
        {
            get { return _errorSetter; }
            set { _errorSetter = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this statement sets the row count.
        /// </summary>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Advanced)]
        [DisplayName("Is RowCount Setter")]
        public virtual bool IsRowCountSetter
        {
            get { return _rowCountSetter; }
            set { _rowCountSetter = value; }
        }

        protected virtual void PopulateStores()
        {
        }

        /// <summary>
        /// Gets a value indicating stores the current statements relies onto.
        /// </summary>
        [DisplayName("Stores")]
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Medium)]
        public StoreCollection Stores
        {
            get
            {
                if (_stores == null)
                {
                    // The field is set before PopulateStores runs, so an override that reads
                    // Stores gets this same collection instead of recursing.
                    _stores = new StoreCollection(null);
                    PopulateStores();
                }

                return _stores;
            }
        }

        /// <summary>
        /// Gets owning view.
        /// </summary>
        [ModelLevel(ModelLevel.Medium)]
        [DisplayName("Owning View")]
        [Category("Persistence")]
        public View View
        {
            get
            {
                if (_view != null)
                    return _view;
                // A statement with no view and no parent has no owning view, and this returns
                // null.
                if (Parent == null)
                    return null;
                return Parent.View;
            }
        }

	    /// <summary>
		/// Gets or sets the parent.
		/// </summary>
		[Category("Persistence")]
		[DisplayName("Parent")]
		[ModelLevel(ModelLevel.Medium)]
        public ProcedureStatement Parent
		{
            get { return _parent; }
		    internal set { _parent = value; }
		}

	    /// <summary>
		/// Gets the name of the owning view.
		/// </summary>
		[ModelLevel(ModelLevel.Medium)]
		[DisplayName("Name")]
		[Category("Persistence")]
		public string Name
		{
			get
			{
                if (_view != null)
                    return _view.Name;

                if (Procedure == null)
                    return null;
                return Procedure.Name;
			}
		}

		/// <summary>
		/// Gets the check level.
		/// </summary>
		[ModelLevel(ModelLevel.Medium)]
		[DisplayName("Check Level")]
		[Category("Persistence")]
		public virtual CheckLevel CheckLevel
		{
			get
			{
				// A view-owned statement takes its check level from the model view. An orphan
				// statement with no procedure falls back to Medium.
				if (_view != null)
					return _view.ModelView.CheckLevel;

				if (Procedure == null)
					return CheckLevel.Medium;
				return Procedure.CheckLevel;
			}
		}

		/// <summary>
		/// Gets the owning procedure.
		/// </summary>
		[Category("Persistence")]
		[ModelLevel(ModelLevel.Medium)]
		[DisplayName("Owning Procedure")]
		public virtual Procedure Procedure
		{
			get
			{
                // A statement owned by a view never has a procedure; only view-less statements
                // look up the parent chain.
                if (_view != null)
                    return null;

				if (Parent == null)
					return null;

				return Parent.Procedure;
			}
		}

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        /// <value>The display name.</value>
        [Category("Persistence")]
        [ModelLevel(ModelLevel.Advanced)]
        [DisplayName("Display Name")]
        [Description("Defines this statement display name. Used mostly for debugging purposes.")]
        public virtual string DisplayName
        {
            // The name is worked out once and cached, so later changes to the statement are not
            // reflected unless the setter resets it.
            get { return _displayName ?? (_displayName = GetDisplayName(0)); }
            protected internal set { _displayName = value; }
        }

        #region ITraceable Members

        /// <summary>
        /// Writes debug information about the current instance.
        /// </summary>
        public virtual void Trace(IndentedTextWriter writer)
        {
            writer.WriteLine(GetType().Name);
        }

        /// <summary>
        /// Writes debug information about the current instance.
        /// </summary>
        public string Trace()
        {
            var builder = new StringBuilder();
            // Both writers are disposed before the builder is read, so any buffered text has
            // reached the builder.
            using (var sw = new StringWriter(builder, CultureInfo.CurrentCulture))
            {
                using (var writer = new IndentedTextWriter(sw))
                {
                    Trace(writer);
                }
            }

            return builder.ToString();
        }
	    #endregion
        #region IClone Members

		/// <summary>
		/// This base only checks the target; subclasses copy their own state after calling it.
		/// </summary>
		public virtual void CopyTo(ProcedureStatement target, bool deep)
		{
            if (target == null)
                throw new ArgumentNullException("target");
		}

		public ProcedureStatement Clone(ProcedureStatement parent, bool deep)
		{
			if (parent == null)
				throw new ArgumentNullException("parent");
			// CreateNew gives an empty instance of the runtime type, and CopyTo then fills it, so
			// subclasses must override both as a pair.
			ProcedureStatement clone = CreateNew(parent);
			CopyTo(clone, deep);
			return clone;
		}

		public ProcedureStatement Clone(View view, bool deep)
		{
			if (view == null)
				throw new ArgumentNullException("view");
			ProcedureStatement clone = CreateNew(view);
			CopyTo(clone, deep);
			return clone;
		}

        /// <summary>
        /// Creates a new <see cref="ProcedureStatement"/> instance.
        /// </summary>
        public virtual ProcedureStatement CreateNew(View view)
		{
			if (view == null)
				throw new ArgumentNullException("view");

			return new ProcedureStatement(view);
		}

        /// <summary>
        /// Creates a new <see cref="ProcedureStatement"/> instance.
        /// </summary>
        public virtual ProcedureStatement CreateNew(ProcedureStatement parent)
		{
			if (parent == null)
				throw new ArgumentNullException("parent");

            return new ProcedureStatement(parent);
		}

		#endregion
		#region INodeInfo Members

        /// <summary>
        /// Source location comes from the model view for view statements, or else from the
        /// procedure's method. Any other statement has no node info.
        /// </summary>
        private INodeInfo GetNodeInfo
        {
            get
            {
                if (_view != null)
                    return _view.ModelView;

                if (Procedure != null)
                {
                    if (Procedure.Method != null)
                        return Procedure.Method;
                }

                return null;
            }
        }

	    Guid INodeInfo.Id
        {
            get
            {
                INodeInfo info = GetNodeInfo;
                // With no node info, Id is Guid.Empty, FilePath is null, and the line values are
                // 0.
                return (info == null) ? Guid.Empty : info.Id;
            }
        }

	    string INodeInfo.FilePath
        {
            get
            {
                INodeInfo info = GetNodeInfo;
                return (info == null) ? null : info.FilePath;
            }
        }

		#endregion
		#region IXmlLineInfo Members

        /// <summary>
        /// Gets a value indicating whether line info is available.
        /// </summary>
        /// <returns>
        /// true if line info is available; otherwise, false. If this method returns false the values returned by the LineNumber and LineNumber properties are meaningless.
        /// </returns>
        public bool HasLineInfo()
        {
            INodeInfo info = GetNodeInfo;
            return info != null && info.HasLineInfo();
        }

		/// <summary>
		/// Gets the line number.
		/// </summary>
		public int LineNumber
		{
			get
			{
                INodeInfo info = GetNodeInfo;
				return ((info == null) ? 0 : info.LineNumber);
			}
		}

		/// <summary>
		/// Gets the line position.
		/// </summary>
		public int LinePosition
		{
			get
			{
                INodeInfo info = GetNodeInfo;
				return ((info == null) ? 0 : info.LinePosition);
			}
		}

		#endregion
	}
#endregion
}
