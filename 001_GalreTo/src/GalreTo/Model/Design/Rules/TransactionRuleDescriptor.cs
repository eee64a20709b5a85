/*
 * Extends the transaction-scope descriptor with a transaction type, an ADO isolation level and an
 * inherits flag, and copies them to and from the TransactionRule held by a rule's Instance. Read
 * and Write first call the base versions, which handle the scope option, scope isolation level and
 * timeout, and then handle the extra fields. The Inherits flag gates TransactionType: while it is
 * false, the getter reports None and the setter ignores new values.
 */
using System;
using System.ComponentModel;
using System.Data;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Rules;

namespace GalreTo.Model.Design.Rules
{
	[DefaultProperty("TransactionType")]
	public class TransactionRuleDescriptor : TransactionScopeRuleDescriptor
	{
		private TransactionType transactionType;
		private IsolationLevel isolationLevel;
		private bool inherits;
		
		public TransactionRuleDescriptor()
			: base()
		{
			// Inherits starts true so that the default TransactionScope type is visible through
			// the property instead of being masked as None.
			this.inherits = true;
			this.transactionType = TransactionType.TransactionScope;
		}

		public override void Read(Rule rule)
		{
			if (rule == null)
				throw new System.ArgumentNullException("rule");
			
			base.Read(rule);

			TransactionRule transactions = rule.Instance as TransactionRule;
			if (transactions == null)
				return;

			this.AdoIsolationLevel = transactions.AdoIsolationLevel;
			// This assigns the field directly because the property setter would drop the value
			// when this descriptor's Inherits is still false; for example, a rule with type Ado
			// and Inherits true would otherwise load as None.
			this.transactionType = transactions.TransactionType;
			this.Inherits = transactions.Inherits;
		}

		public override void Write(Rule rule)
		{
			if (rule == null)
				throw new System.ArgumentNullException("rule");
			base.Write(rule);

			TransactionRule transactions = rule.Instance as TransactionRule;
			if (transactions == null)
				return;

			transactions.AdoIsolationLevel = this.AdoIsolationLevel;
			// This overwrites the TransactionScope type that base.Write has just forced, so the
			// order of these calls matters. Because the getter is read here, a descriptor with
			// Inherits false writes None even if Ado is stored.
			transactions.TransactionType = this.TransactionType;
			transactions.Inherits = this.Inherits;
		}

		#region AdoIsolationLevel

		[ModelLevel(ModelLevel.Integrated)]
		[Description("The ADO isolation level of the transaction. Only used for ADO transaction type.")]
		[DefaultValue(System.Data.IsolationLevel.Unspecified)]
		[DisplayName("ADO Isolation Level")]
		[Category("ADO Implementation")]
		public virtual IsolationLevel AdoIsolationLevel
		{
			get
			{
				return this.isolationLevel;
			}
			set
			{
				this.isolationLevel = value;
			}
		}

		#endregion

		#region Inherits

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="TransactionRuleDescriptor"/> inherits.
		/// </summary>
		/// <value><c>true</c> if inherits; otherwise, <c>false</c>.</value>
		[Description("Determines if this transaction rule inherits from ascendant transaction rules. If inherits is set to false, the transaction type is set to None.")]
		[DisplayName("Inherits")]
		[Category("Model")]
		[ModelLevel(ModelLevel.Integrated)]
		[DefaultValue(true)]
		public virtual bool Inherits
		{
			get { return this.inherits; }
			set { this.inherits = value; }
		}
		#endregion

		#region TransactionType

		[DefaultValue(TransactionType.TransactionScope)]
		[ModelLevel(ModelLevel.Integrated)]
		[Description("Defines the type of transaction. If inherits is set to false, the transaction type is set to None.")]
		[DisplayName("Transaction Type")]
		[Category("Model")]
		public virtual TransactionType TransactionType
		{
			get
			{
				// For example, if the stored type is Ado and Inherits is false, None is returned.
				if (!this.Inherits)
					return TransactionType.None;
				
				return this.transactionType;
			}
			set
			{
				// Values are ignored while Inherits is false, so Inherits must be set to true
				// before the type can be changed.
				if (!this.Inherits)
					return;

				this.transactionType = value;				
			}
		}
		#endregion
	}
}
