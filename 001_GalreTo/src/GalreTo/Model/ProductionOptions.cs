/*
 * Keeps per-item enabled overrides, keyed by a string id, next to a flags value. Each Enable
 * method reduces a node, producer or sub-producer to a string id and stores the choice in one
 * shared dictionary. Each IsEnabled method reduces the item to the same id and returns the stored
 * override, or the item's own Enabled value when none is recorded. Nodes use their
 * PermanentModelId formatted the same way in both paths, so their ids match.
 * GetEnabledStatesString turns every override into one delimited string.
 */
namespace GalreTo.Model
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using SytaRa.License;
	using System.Text;
	using System.Collections.Generic;

	public class ProductionOptions
	{
		#region Fields
		private ProductionOptionsFlags flags;
		/// <summary>
		/// Uses the default string comparer, so ids match case-sensitively. Nothing here removes an
		/// entry once it is set.
		/// </summary>
		private Dictionary<string, bool> enabledStates = new Dictionary<string, bool>();
		#endregion

		#region Constructors
		public ProductionOptions()
		{
		}
		#endregion

		#region Properties
		public ProductionOptionsFlags Flags
		{
			get
			{
				return flags;
			}
			set
			{
				flags = value;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Gives the same result as IsEnabledById on the formatted PermanentModelId, with
		/// node.Enabled as the fallback.
		/// </summary>
		public virtual bool IsEnabled(Node node)
		{
			if (node == null)
				throw new ArgumentNullException(Handler.GetValue<string>(2332, System.Reflection.Assembly.GetExecutingAssembly()));
			return this.IsEnabledById(node.PermanentModelId.ToString(Handler.GetValue<string>(2525, System.Reflection.Assembly.GetExecutingAssembly())), node.Enabled);
		}

		public virtual bool IsEnabled(Producer producer)
		{
			if (producer == null)
				throw new ArgumentNullException(Handler.GetValue<string>(1020, System.Reflection.Assembly.GetExecutingAssembly()));
			return this.IsEnabledById(producer.UniqueId, producer.Enabled);
		}

		public virtual bool IsEnabled(SubProducer producer)
		{
			if (producer == null)
				throw new ArgumentNullException(Handler.GetValue<string>(1020, System.Reflection.Assembly.GetExecutingAssembly()));
			return this.IsEnabledById(producer.UniqueId, producer.Enabled);
		}

		/// <summary>
		/// The override always beats the default. For example, after EnableById("a", false),
		/// IsEnabledById("a", true) returns false, while an id never set returns the value passed
		/// in.
		/// </summary>
		public virtual bool IsEnabledById(string uniqueId, bool defaultValue)
		{
			if (uniqueId == null)
				throw new ArgumentNullException(Handler.GetValue<string>(530, System.Reflection.Assembly.GetExecutingAssembly()));

			if (this.enabledStates.TryGetValue(uniqueId, out bool enabled))
				return enabled;

			return defaultValue;
		}

		internal string GetEnabledStatesString()
		{
			StringBuilder sb = new StringBuilder();
			// Entries come out in the dictionary's enumeration order. Each entry is its key, a
			// fixed separator character, then one of two characters that stands for true or false.
			foreach (var current in enabledStates)
			{
				// The delimiter goes in only before the second and later entries, so there is none
				// at the start or end. An empty dictionary gives an empty string.
				if (sb.Length > 0)
					sb.Append((char)Handler.GetValue<int>(1971, System.Reflection.Assembly.GetExecutingAssembly()));
				sb.Append(current.Key);
				sb.Append((char)Handler.GetValue<int>(345, System.Reflection.Assembly.GetExecutingAssembly()));

				sb.Append((char)(current.Value ? Handler.GetValue<int>(2728, System.Reflection.Assembly.GetExecutingAssembly()) : Handler.GetValue<int>(1924, System.Reflection.Assembly.GetExecutingAssembly())));
			}
			return sb.ToString();
		}

		public virtual void EnableById(string uniqueId, bool enable)
		{
			if (uniqueId == null)
				throw new ArgumentNullException("uniqueId");

			// Assigning through the indexer overwrites an earlier value for the same id instead of
			// throwing on a duplicate.
			this.enabledStates[uniqueId] = enable;
		}

		public virtual void Enable(Producer producer, bool enable)
		{
			if (producer == null)
				throw new ArgumentNullException("producer");
			this.EnableById(producer.UniqueId, enable);
		}

		public virtual void Enable(SubProducer producer, bool enable)
		{
			if (producer == null)
				throw new ArgumentNullException("producer");
			this.EnableById(producer.UniqueId, enable);
		}

		public virtual void Enable(Node node, bool enable)
		{
			if (node == null)
				throw new ArgumentNullException(Handler.GetValue<string>(2332, System.Reflection.Assembly.GetExecutingAssembly()));
			this.EnableById(node.PermanentModelId.ToString(Handler.GetValue<string>(2525, System.Reflection.Assembly.GetExecutingAssembly())), enable);
		}

		#endregion
	}
}
