/*
 * Models a call to another procedure by name, with an ordered list of argument statements. The
 * public constructors require a non-null name. The private ones, used by CreateNew, leave the name
 * null. The statement owns its Arguments collection, which takes part in store population,
 * visiting and copying after the base does its part. GetDisplayName writes the name and each
 * argument's display name between handler-supplied strings.
 */
namespace GalreTo.Model.Persistence
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Reflection;
    using System.Text;
    using GalreTo.Model.Common.Design;

    /// <summary>
    /// Represent a SQL EXEC statement.
    /// </summary>
    public class ProcedureExecuteStatement : ProcedureStatement
    {
        #region Fields

        /// <summary>
        /// Name of the procedure being called. It is null on instances made by CreateNew until it
        /// is set.
        /// </summary>
        private string _procedureName;
        /// <summary>
        /// Argument statements in call order. The setter is private, so only construction and
        /// CopyTo replace the collection.
        /// </summary>
        private ProcedureStatementCollection _arguments;

        #endregion

        #region Constructors

        /// <summary>
        /// The private constructors create the argument list but set no name. The public
        /// constructors chain to them first and then set the name.
        /// </summary>
        private ProcedureExecuteStatement(ProcedureStatement parent) : base(parent)
        {
            this.Arguments = new ProcedureStatementCollection(this);
        }

        private ProcedureExecuteStatement(View view)
            : base(view)
        {
            this.Arguments = new ProcedureStatementCollection(this);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="parent">The parent (cannot be null).</param>
        /// <param name="procedureName">The procedure name to call.</param>
        public ProcedureExecuteStatement(ProcedureStatement parent, string procedureName) : this(parent)
        {
            // The name check runs after the chained constructor, so the argument list already
            // exists when a null name throws.
            if (null == procedureName)
            {
                throw new ArgumentNullException("procedureName");
            }
            this.ProcedureName = procedureName;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="view">The view (cannot be null).</param>
        /// <param name="procedureName">The procedure name to call.</param>
        public ProcedureExecuteStatement(View view, string procedureName)
            : this(view)
        {
            if (null == procedureName)
            {
                throw new ArgumentNullException("procedureName");
            }
            this.ProcedureName = procedureName;
        }

        #endregion

        #region Overrides

        public override ProcedureStatement CreateNew(ProcedureStatement parent)
        {
            if (null == parent)
            {
                throw new ArgumentNullException("parent");
            }

            // A new call under parent has no name and no arguments, through the private
            // constructor.
            return new ProcedureExecuteStatement(parent);
        }

        public override ProcedureStatement CreateNew(View view)
        {
            if (null == view)
            {
                throw new ArgumentNullException("view");
            }

            return new ProcedureExecuteStatement(view);
        }

        /// <summary>
        /// Merges the argument stores into the set that the base populated.
        /// </summary>
        protected override void PopulateStores()
        {
            base.PopulateStores();
            this.Stores.Merge(this.Arguments);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the procedure name.
        /// </summary>
        /// <value><see cref="string"/> value.</value>
        [Category("Persistence")]
        [DisplayName("Procedure Name")]
        [ModelLevel(ModelLevel.EditOnly)]
        public string ProcedureName
        {
            get
            {
                return this._procedureName;
            }
            set
            {
                this._procedureName = value;
            }
        }

        /// <summary>
        /// Add an argument.
        /// </summary>
        /// <param name="name">The argument name.</param>
        public void AddArgument(string name)
        {
            // Wraps the name in an expression statement whose parent is this call and appends it
            // after the existing arguments.
            this.Arguments.Add(new ProcedureExpressionStatement(this, name));
        }

        [ModelLevel(ModelLevel.EditOnly)]
        [Category("Persistence")]
        [DisplayName("Arguments")]
        public ProcedureStatementCollection Arguments
        {
            get
            {
                return this._arguments;
            }
            private set
            {
                this._arguments = value;
            }
        }

        #endregion

        #region CopyTo

        /// <summary>
        /// Treats parent as the copy target and casts it to ProcedureExecuteStatement. The name is
        /// copied, and the arguments are cloned with the target as their new owner.
        /// </summary>
        public override void CopyTo(ProcedureStatement parent, bool deep)
        {
            base.CopyTo(parent, deep);

            ProcedureExecuteStatement next = (ProcedureExecuteStatement)parent;
            next.ProcedureName = this.ProcedureName;
            next.Arguments = this.Arguments.Clone(parent, deep);
        }

        #endregion

        #region Visit

        /// <summary>
        /// Visit the instance by the specific class type recursivly.
        /// </summary>
        /// <typeparam name="T">The visited class type.</typeparam>
        /// <param name="action">The action to execute.</param>
        public override void Visit<T>(Action<T> action)
        {
            // Runs the base visit first and then visits each argument in order.
            base.Visit<T>(action);
            this.Arguments.Visit<T>(action);
        }

        /// <summary>
        /// Visit the instance by the specific class type recursivly.
        /// </summary>
        /// <typeparam name="T">The visited class type.</typeparam>
        /// <param name="action">The action to execute.</param>
        public override bool Visit<T>(Predicate<T> action)
        {
            // When the base visit returns false, the arguments are skipped. Otherwise the result
            // comes from visiting the arguments.
            if (!base.Visit<T>(action))
            {
                return false;
            }
            return this.Arguments.Visit<T>(action);
        }

        #endregion

        /// <summary>
        /// Pads with indent copies of a handler-supplied character, then writes a prefix, the
        /// procedure name and an opening string. Each argument's display name follows, appended
        /// directly one after another, and then a closing string. With zero arguments only the name
        /// and the surrounding strings remain.
        /// </summary>
        public override string GetDisplayName(int indent)
        {
            string pad = new string((char)global::SytaRa.License.Handler.GetValue<int>(775, Assembly.GetExecutingAssembly()), indent);

            StringBuilder sb = new StringBuilder(pad);
            sb.Append(global::SytaRa.License.Handler.GetValue<string>(1401, Assembly.GetExecutingAssembly()));
            sb.Append(this.ProcedureName);
            sb.Append(global::SytaRa.License.Handler.GetValue<string>(962, Assembly.GetExecutingAssembly()));

            // The foreach casts each argument to ProcedureExpressionStatement, so any other
            // statement type in Arguments throws InvalidCastException.
            foreach (ProcedureExpressionStatement argument in this.Arguments)
            {
                sb.Append(argument.DisplayName);
            }

            sb.Append(global::SytaRa.License.Handler.GetValue<string>(3114, Assembly.GetExecutingAssembly()));

            return sb.ToString();
        }
    }
}
