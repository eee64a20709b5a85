/*
 * Cancelable event data for entity operations, carrying the entity instance, key, new and old
 * value dictionaries, and an affected-row count.
 */
using System;
using System.Collections;

namespace GalreTo.Runtime.Web.UI.WebControls
{
	public class EntityDataSourceEventArgs : System.ComponentModel.CancelEventArgs
	{
		/// <summary>
		/// Chains to the full constructor with zero affected rows.
		/// </summary>
		public EntityDataSourceEventArgs(GalreTo.Runtime.IGalreToEntity instance, IDictionary keys, IDictionary values, System.Collections.IDictionary oldValues) : this(instance, keys, values, oldValues, 0)
		{
		}

        public EntityDataSourceEventArgs(GalreTo.Runtime.IGalreToEntity instance, IDictionary keys, IDictionary values, System.Collections.IDictionary oldValues, int affectedRows)
		{
			// Only instance is required; keys, values and oldValues may be null.
			if (instance == null)
			{
				throw new ArgumentNullException("instance");
			}
			Instance = instance;
			Keys = keys;
			Values = values;
			OldValues = oldValues;
			AffectedRows = affectedRows;
		}

		/// <summary>
		/// Unlike the other properties, handlers can overwrite this count.
		/// </summary>
		public int AffectedRows
		{
			get;
			set;
		}

		public IDictionary Keys
		{
			get;
			private set;
		}

        public IDictionary Values
		{
			get;
			private set;
		}

        public IDictionary OldValues
		{
			get;
			private set;
		}

        public GalreTo.Runtime.IGalreToEntity Instance
		{
			get;
			private set;
		}
	}
}
