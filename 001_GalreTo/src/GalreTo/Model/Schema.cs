#if Product
using System;
using System.Xml;

using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics;

using GalreTo.Model.Persistence;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Naming;
using System.Windows.Forms;
using System.Globalization;
using GalreTo.Model.Design;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Utilities;
using System.Collections.Generic;

namespace GalreTo.Model
{
	/// <summary>
	/// Defines a database schema.
	/// </summary>
	[DebuggerDisplay("{DisplayName}")]
	public sealed class Schema : KeyNode<string>, IDisplayNamedObject, IEditableNamedObject, INamedObject
	{
		internal const string XmlElementName = "schema";

		/// <summary>
		/// Initializes a new instance of the <see cref="Schema"/> class.
		/// </summary>
		public Schema()
		{
			this.name = UndefinedName;

			RecomputeUniqueIds();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Schema"/> class.
		/// </summary>
		/// <param name="store">Store.</param>
		/// <param name="index">Schema index.</param>
		/// <param name="element">Schema XML element.</param>
		internal Schema(Store store, int index, XmlElement element)
			: base(store, index, element)
		{
		}

        /// <summary>
        /// Gets the unique name that identifies a node.
        /// </summary>
        /// <value></value>
        /// <returns>The unique name that identifies a node.</returns>
        public override string Key
        {
            get
            {
                return this.Name;
            }
        }

		/// <summary>
		/// Called when a new child node is about to be added to the underlying XML node.
		/// </summary>
		/// <param name="child">The child node.</param>
		/// <returns><c>true</c> if the child node is included in one of this node's collections, <c>false</c> if it has to be managed by the base class.</returns>
		protected internal override bool AddingChildNode(Node child)
		{
			Entity entity = child as Entity;

			if (entity != null)
			{
				this.Entities.Add(entity);
				return true;
			}

			return base.AddingChildNode(child);
		}

		/// <summary>
		/// Called when a child node is being removed from the underlying XML node.
		/// </summary>
		/// <param name="child">The child node.</param>
		/// <returns><c>true</c> if the child node is included in one of this node's collection, <c>false</c> if it has to be managed by the base class.</returns>
		protected internal override bool RemovingChildNode(Node child)
		{
			Entity entity = child as Entity;

			if (entity != null)
			{
				this.Entities.Remove(entity);
				return true;
			}

			return base.RemovingChildNode(child);
		}

		private int containerIndex = 0;

		internal override int GetNextIndex(Node child)
		{
			return containerIndex++;
		}

		#region INamedObject Members

		/// <summary>
		/// Gets <see cref="Store" /> instance.
		/// </summary>
		[Category("Model")]
		public Store Store
		{
			get
			{
                return (Store)this.ModelParent;
			}
		}

		/// <summary>
		/// Gets the name of the object as it should be displayed in a tree view.
		/// </summary>
		[Category("Document Object Model")]
		public string DisplayName
		{
			get
			{
				return this.Name;
			}
		}

		#endregion INamedObject Members

		#region Properties

		/// <inheritdoc/>
		public override string ElementName
		{
			get
			{
				return Model.Schema.XmlElementName;
			}
		}

		/// <inheritdoc/>
		public override string ModelId
		{
			get
			{
				return this.Name;
			}
		}

		/// <inheritdoc/>
		public override NodeType NodeType
		{
			get
			{
				return NodeType.Schema;
			}
		}

		#region tables

		private TableCollection tables;

		/// <summary>
		/// Gets the <see cref="Schema"/>'s <see cref="Table"/> collection.
		/// </summary>
		/// <value></value>
		[Category("Model")]
		public TableCollection Tables
		{
			get
			{
				if (this.tables == null && !this.IsDetached)
				{
					this.tables = new TableCollection(null);

					foreach (Table table in Project.Database.Tables)
					{
						if (String.Compare(table.Schema, this.Name, StringComparison.OrdinalIgnoreCase) == 0)
							this.tables.Add(table);
					}
				}

				return this.tables;
			}
		}

		#endregion

		#region views

		private Persistence.ViewCollection views;

		/// <summary>
		/// Gets the <see cref="Schema"/>'s view collection.
		/// </summary>
		/// <value></value>
		[Category("Model")]
		public Persistence.ViewCollection Views
		{
			get
			{
				if (this.views == null && !IsDetached)
				{
					this.views = new Persistence.ViewCollection(null);

					foreach (Persistence.View view in Project.Database.Views)
					{
						if (String.Compare(view.Schema, this.Name, StringComparison.OrdinalIgnoreCase) == 0)
							this.views.Add(view);
					}
				}

				return this.views;
			}
		}

		#endregion

        #region entities

        private EntityCollection entities;

        /// <summary>
        /// Gets the <see cref="Schema"/>'s <see cref="Entity"/> collection.
        /// </summary>
        /// <value></value>
        [Category("Model")]
        public EntityCollection Entities
        {
            get
            {
                if (this.entities == null && !IsDetached)
                {
                    this.entities = new EntityCollection(null);

                    foreach (Entity entity in this.Project.Entities)
                    {
                        if (String.Compare(entity.Schema, this.Name, StringComparison.OrdinalIgnoreCase) == 0)
                            this.entities.Add(entity);
                    }
                }

                return this.entities;
            }
        }

        #endregion

		#region name

		private string name;

		/// <summary>
		/// Gets or sets the name of the <see cref="Schema"/>.
		/// </summary>
		[Category("Model")]
		[Description("Defines the schema name.")]
		[DisplayName("Name")]
		[ModelValue(AlwaysWrite = true)]
		[ModelLevel(ModelLevel.Referenced)]
		public string Name
		{
			get
			{
				if (this.name == null)
				{
					this.name = XmlUtilities.GetAttribute(this.Element, ModelConstants.NameAttribute, (string)null);

					if (this.name == null)
					{
						Project.Throw(this.Project, new CodeFluentException(this, ModelMessages.Format(NodeMessages.AttributeMissing, ModelConstants.NameAttribute, Node.GetElementXml(this.Element))));
						return null;
					}

					this.name = String.Format(CultureInfo.CurrentCulture, name, this.Project.DefaultNamespace, this.OriginName, this.RelativeOriginName);

					RecomputeUniqueIds();
				}

				return this.name;
			}
			set
			{
				if (this.Name == value)
					return;

				if (String.IsNullOrEmpty(value))
					throw new ArgumentNullException(ModelConstants.NameAttribute, NodeMessages.InvalidNameCantBeEmpty);

				this.name = value;

				XmlUtilities.SetAttribute(this.Element, ModelConstants.NameAttribute, value);

				RecomputeUniqueIds();
			}
		}

		#endregion
		#endregion
	}
}
#endif
