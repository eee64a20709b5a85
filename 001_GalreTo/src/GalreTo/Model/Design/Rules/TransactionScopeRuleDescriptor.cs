/*
 * Edits the TransactionScope settings of a rule's TransactionRule instance: the scope option,
 * isolation level and timeout, which default to Required, Serializable and zero. Read copies these
 * settings only when the instance's transaction type is TransactionScope, so other types leave the
 * current values untouched. Write always sets the type to TransactionScope before it copies them.
 * Both methods return without effect when the rule's Instance is not a TransactionRule, and both
 * throw on a null rule. A derived descriptor can run these methods first and then overwrite the
 * transaction type.
 */
using System;
using GalreTo.Model.Rules;
using System.ComponentModel;
using System.Transactions;
using GalreTo.Model.Common.Design;

namespace GalreTo.Model.Design.Rules
{
	public class TransactionScopeRuleDescriptor : RuleDescriptor
	{
		private TransactionScopeOption scopeOption;
		/// <summary>
		/// This is the System.Transactions isolation level, which is separate from the System.Data
		/// level that the derived descriptor keeps for ADO transactions.
		/// </summary>
		private IsolationLevel transactionScopeIsolationLevel;
        private TimeSpan timeout;

		public TransactionScopeRuleDescriptor()
			: base()
		{
            this.IsolationLevel = System.Transactions.IsolationLevel.Serializable;
			// A zero timeout stands for the default timeout of the transaction scope.
			this.Timeout = TimeSpan.Zero;
			this.ScopeOption = TransactionScopeOption.Required;
		}

        protected override string RuleTypeName
        {
            get
            {
                return "Transaction";
            }
        }

		public override void Read(Rule rule)
		{
			if (rule == null)
				throw new System.ArgumentNullException("rule");

			TransactionRule transactions = rule.Instance as TransactionRule;
			if (transactions == null)
				return;

			// Scope settings are meaningful only for the TransactionScope type, so for any other
			// type the descriptor keeps its current values.
			if (transactions.TransactionType != TransactionType.TransactionScope)
				return;

			this.ScopeOption = transactions.ScopeOption;
			this.IsolationLevel = transactions.TransactionScopeIsolationLevel;
			this.Timeout = transactions.Timeout;
		}

		public override void Write(Rule rule)
		{
			if (rule == null)
				throw new System.ArgumentNullException("rule");

			TransactionRule transactions = rule.Instance as TransactionRule;
			if (transactions == null)
				return;

			// The type is forced here, so writing through this descriptor always produces a
			// TransactionScope transaction unless a derived Write sets the type again afterwards.
			transactions.TransactionType = TransactionType.TransactionScope;
			transactions.ScopeOption = this.ScopeOption;
			transactions.Timeout = this.Timeout;
			transactions.TransactionScopeIsolationLevel = this.IsolationLevel;
		}

		#region ScopeOption

		[Description("Additional option for creating a transaction scope.")]
		[ModelLevel(ModelLevel.Integrated)]
		[Category("Implementation")]
		[DisplayName("TransactionScope Option")]
		[DefaultValue(TransactionScopeOption.Required)]
		public virtual TransactionScopeOption ScopeOption
		{
			get
			{
				return this.scopeOption;
			}
			set
			{
				this.scopeOption = value;
			}
		}

		#endregion

		#region IsolationLevel

		[ModelLevel(ModelLevel.Integrated)]
		[Category("Implementation")]
		[DisplayName("TransactionScope Isolation Level")]
		[Description("The isolation level of the transaction scope.")]
		[DefaultValue(System.Transactions.IsolationLevel.Serializable)]
		public virtual IsolationLevel IsolationLevel
		{
			get
			{
				return this.transactionScopeIsolationLevel;
			}
			set
			{
				this.transactionScopeIsolationLevel = value;
			}
		}

		#endregion

		#region Timeout

		/// <summary>
		/// Gets or sets the timeout of the transaction to run.
		/// </summary>
		/// <value>The transaction scope timeout.</value>
		[TypeConverter(typeof(TimeSpanConverter))]
		[Category("Implementation")]
		[DefaultValue("00:00:00")]
		[DisplayName("TransactionScope Timeout")]
		[Description("The time after which the transaction scope times out and aborts the transaction. '00:00:00' represents the default timeout.")]
		[ModelLevel(ModelLevel.Integrated)]
		public virtual TimeSpan Timeout
		{
			get
			{
				return this.timeout;
			}
			set
			{
				this.timeout = value;
			}
		}

		#endregion
	}
}
