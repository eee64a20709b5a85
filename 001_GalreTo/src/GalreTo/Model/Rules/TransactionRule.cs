#if Product
using System;
using System.Collections.Generic;
using System.ComponentModel;

#if !Silverlight
using System.Windows.Forms;
#else
using System.Windows.Controls;
#endif

using GalreTo.Model.Common;
using System.Drawing.Design;

using System.Xml.Serialization;
using System.Collections;
using GalreTo.Model.Design;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;

using GalreTo.Runtime.Utilities;
using System.Xml.Schema;
using System.Transactions;
using GalreTo.Model.Security;
using GalreTo.Model.Code;
using System.Data;

namespace GalreTo.Model.Rules
{
	/// <summary>
	/// Defines a rule for transaction management.
	/// </summary>
	public class TransactionRule : BaseRule
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TransactionRule"/> class with the specified <see cref="Entity"/>.
		/// </summary>
		/// <param name="rule">Parent rule.</param>
		/// <param name="entity">Entity.</param>
		public TransactionRule(Rule rule, Entity entity)
			: base(rule)
		{
			if (entity == null)
				throw new ArgumentNullException("entity");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TransactionRule"/> class.
		/// </summary>
		/// <param name="rule">Parent rule.</param>
		/// <param name="project">Project.</param>
		public TransactionRule(Rule rule, Project project)
			: base(rule)
		{
			if (project == null)
				throw new ArgumentNullException("project");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TransactionRule"/> class.
		/// </summary>
		/// <param name="rule">Parent rule.</param>
		/// <param name="method">Method.</param>
		public TransactionRule(Rule rule, Method method)
			: base(rule)
		{
			if (method == null)
				throw new ArgumentNullException("method");
		}

		/// <summary>
		/// Gets the name of the object as it should be displayed in a tree view.
		/// </summary>
		/// <value></value>
		/// <returns>
		/// The name of the object.
		/// </returns>
		public override string DisplayName
		{
			get
			{
				switch (this.TransactionType)
				{
					case TransactionType.Ado:
						return "ADO.NET Transaction";
					case TransactionType.TransactionScope:
						return "Transaction Scope";
					default:
						return this.TransactionType.ToString();
				}
			}
		}

		#region scopeOption

		/// <summary>
		/// Gets or sets a <see cref="TransactionScopeOption"/> value.
		/// </summary>
		/// <value></value>
		public TransactionScopeOption ScopeOption
		{
			get
			{
				return XmlUtilities.GetAttribute<TransactionScopeOption>(this.Rule.Element, "scopeOption", TransactionScopeOption.Required);
			}
			set
			{
				if (this.ScopeOption != value)
					XmlUtilities.SetAttribute(this.Rule.Element, "scopeOption", value.ToString());
			}
		}

		#endregion scopeOption

		#region isolationLevel

		/// <summary>
		/// Gets or sets an ADO.NET <see cref="System.Data.IsolationLevel"/> value.
		/// </summary>
		/// <value></value>
		public System.Data.IsolationLevel AdoIsolationLevel
		{
			get
			{
				return XmlUtilities.GetAttribute<System.Data.IsolationLevel>(this.Rule.Element, "isolationLevel", System.Data.IsolationLevel.ReadCommitted);
			}
			set
			{
				if (this.AdoIsolationLevel != value)
				{
					XmlUtilities.SetAttribute(this.Rule.Element, "isolationLevel", value.ToString());
				}
			}
		}

		/// <summary>
		/// Gets or sets a <see cref="System.Transactions.IsolationLevel"/> value.
		/// </summary>
		/// <value></value>
		public System.Transactions.IsolationLevel TransactionScopeIsolationLevel
		{
			get
			{
				return XmlUtilities.GetAttribute<System.Transactions.IsolationLevel>(this.Rule.Element, "isolationLevel", System.Transactions.IsolationLevel.Serializable);
			}
			set
			{
				if (this.TransactionScopeIsolationLevel != value)
				{
					XmlUtilities.SetAttribute(this.Rule.Element, "isolationLevel", value.ToString());
				}
			}
		}

		#endregion isolationLevel

		#region timeout

		/// <summary>
		/// Gets or sets a timeout <see cref="TimeSpan"/> value.
		/// </summary>
		/// <value></value>
		public TimeSpan Timeout
		{
			get
			{
				return XmlUtilities.GetAttribute<TimeSpan>(this.Rule.Element, "timeout", TimeSpan.Zero);
			}
			set
			{
				if (Timeout != value)
				{
					XmlUtilities.SetAttribute(this.Rule.Element, "timeout", value.ToString());
				}
			}
		}

		#endregion timeout

		#region inherits

		/// <summary>
		/// Gets or sets a value indicating whether this instance inherits.
		/// </summary>
		/// <value><c>true</c> if this instance inherits; otherwise, <c>false</c>.</value>
		public bool Inherits
		{
			get
			{
				return XmlUtilities.GetAttribute<bool>(this.Rule.Element, "inherits", true);
			}
			set
			{
				if (Inherits != value)
				{
					XmlUtilities.SetAttribute(this.Rule.Element, "inherits", value.ToString().ToLowerInvariant());
				}
			}
		}

		#endregion inherits

		#region transactionType

		/// <summary>
		/// Gets or sets the type of the transaction.
		/// </summary>
		/// <value>The type of the transaction.</value>
		public TransactionType TransactionType
		{
			get
			{
				TransactionType defaultValue = TransactionType.TransactionScope;

				if (!this.Inherits)
					defaultValue = TransactionType.None;

				return XmlUtilities.GetAttribute<TransactionType>(this.Rule.Element, "transactionType", defaultValue);
			}
			set
			{
				if (this.TransactionType != value)
				{
					XmlUtilities.SetAttribute(this.Rule.Element, "transactionType", value.ToString());
				}
			}
		}

		#endregion transactionType

		#region IVersionable Members

		/// <summary>
		/// Produces result for a <see cref="IVersionable"/> according to it's version number and saves it to a specified file.
		/// </summary>
		/// <param name="context">Dictionary of contextual objects. Cannot be null.</param>
		public override void Produce(IDictionary<string, object> context)
		{
		}

		#endregion IVersionable Members
	}
}
#endif
