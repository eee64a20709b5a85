/*
 * Shows a dialog listing the membership properties an entity is expected to have, shows which
 * entity property fills each one, and lets the user map or auto-create the missing ones. The
 * constructor sorts the given list by canonical name, adds a clickable button column at index 4,
 * and calls Reload, which rebuilds both the rows and the _existing map. Clicking a row's button
 * opens an associate dialog, and the two auto-create buttons fill NewProperty on unmapped entries.
 * UpdateControls then re-enables the buttons from the current mappings.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Model.Security;

namespace GalreTo.Modeler.Design
{
	internal partial class MembershipProperties : Form
	{
		/// <summary>
		/// Orders entries by CanonicalName using string.CompareTo, which compares with the current
		/// culture.
		/// </summary>
		private class TypePropertyComparer : IComparer<MembershipEntities.TypeProperty>
		{
			public TypePropertyComparer()
			{
			}

			int IComparer<MembershipEntities.TypeProperty>.Compare(MembershipEntities.TypeProperty x, MembershipEntities.TypeProperty y)
			{
				return x.CanonicalName.CompareTo(y.CanonicalName);
			}
		}

		private ListViewExtender _extender;
		private Entity _entity;
		private List<MembershipEntities.TypeProperty> _properties;
		private Dictionary<string, Property> _existing;
		private MembershipEntities _membership;

		public MembershipProperties(MembershipEntities membership, Entity entity, List<MembershipEntities.TypeProperty> properties)
		{
			_membership = membership;
			_entity = entity;
			_properties = properties;
			// List.Sort works in place, so the caller's list is reordered as well.
			_properties.Sort(new TypePropertyComparer());

			InitializeComponent();
			this.Icon = ImageLibrary.CodeFluentIcon;

			_extender = new ListViewExtender(this.listViewProperties);

            // Index 4 is the action column, whose cell reads "Create" on rows without a mapped
            // property.
            ListViewButtonColumn columnMap = new ListViewButtonColumn(4);
            columnMap.Click += new EventHandler<ListViewColumnMouseEventArgs>(OnButtonActionClick);
			columnMap.FixedWidth = true;
            _extender.AddColumn(columnMap);

			this.Reload();
		}

		/// <summary>
		/// Checks in a fixed order. An assigned NewProperty wins even when entity is null.
		/// Otherwise a null entity yields null. The user key, user name, email and role name types
		/// use their dedicated lookups, and every other type is matched by canonical name, expected
		/// type and expected UI type.
		/// </summary>
		internal static Property GetExistingProperty(Entity entity, bool requiresUniqueEmail, MembershipEntities.TypeProperty property)
		{
			if (property.NewProperty != null)
			{
				return property.NewProperty;
			}

			if (entity == null)
			{
				return null;
			}

			if(property.PropertyType == DirectoryPropertyType.UserKey)
			{
				return DirectoryUser.GetUserKeyProperty(entity, false);
			}
			
			if(property.PropertyType == DirectoryPropertyType.UserName)
			{
				return DirectoryUser.GetUserNameProperty(entity, false);
			}
			
			if(property.PropertyType == DirectoryPropertyType.Email)
			{
				return DirectoryUser.GetEmailProperty(entity, requiresUniqueEmail, false);
			}
			
			if(property.PropertyType == DirectoryPropertyType.RoleName)
			{
				return DirectoryRole.GetRoleNameProperty(entity, false);
			}
			
			return DirectoryUser.GetProperty(entity, property.CanonicalName, property.ExpectedType, property.ExpectedUIType, false);
		}

		private void Reload()
		{
			// Rebuilt on each reload and keyed by canonical name. Dictionary.Add below throws if
			// two listed properties share a canonical name.
			_existing = new Dictionary<string, Property>();
			this.listViewProperties.Items.Clear();
		
			foreach (MembershipEntities.TypeProperty property in _properties)
			{
				bool mandatory = _membership.IsMandatory(property);

				// Subitems are added in column order: name, type, mandatory mark, entity property,
				// action. OnButtonActionClick relies on indices 3 and 4.
				ListViewItem item = new ListViewItem(property.CanonicalName);
				item.Tag = property;

				if (!string.IsNullOrEmpty(property.ExpectedType))
				{
					item.SubItems.Add(property.ExpectedType);
				}
				else
				{
					item.SubItems.Add(string.Empty);
				}

				if (mandatory)
				{
					item.SubItems.Add("X");
				}
				else
				{
					item.SubItems.Add(string.Empty);
				}

				Property existingProp = GetExistingProperty(_entity, _membership._options.RequiresUniqueEmail, property);
				
				ListViewItem.ListViewSubItem subItem;
				if (existingProp != null)
				{
					_existing.Add(property.CanonicalName, existingProp);
					subItem = item.SubItems.Add(existingProp.Name);
					item.SubItems.Add("");
				}
				else
				{
					subItem = item.SubItems.Add("<none>");
					item.SubItems.Add("Create");

					if (mandatory)
					{
						subItem.BackColor = Color.Red;
						subItem.ForeColor = Color.White;
					}
				}

				this.listViewProperties.Items.Add(item);
			}

			UpdateControls();
		}

		/// <summary>
		/// Stores the new Property only on the TypeProperty, where GetExistingProperty will find
		/// it. The name defaults to the canonical name, and key, user name and role name take an
		/// option default with a fixed fallback.
		/// </summary>
		private void AutoCreate(MembershipEntities.TypeProperty property)
		{
			Options current = Options.Current;

			property.NewProperty = new Property();
			string name = property.CanonicalName;

			if (property.PropertyType == DirectoryPropertyType.UserKey)
			{
				name = current.DefaultMembershipKeyName;
				if (string.IsNullOrEmpty(name))
				{
					name = "Id";
				}

				property.NewProperty.TypeName = _membership.Project.DefaultKeyPropertyTypeName;
				property.NewProperty.IsKey = true;
			}

			else if (property.PropertyType == DirectoryPropertyType.UserName)
			{
				name = current.DefaultMembershipUserName;
				if (string.IsNullOrEmpty(name))
				{
					name = "UserName";
				}

				property.NewProperty.IsCollectionKey = true;
			}

			else if (property.PropertyType == DirectoryPropertyType.RoleName)
			{
				name = current.DefaultMembershipRoleName;
				if (string.IsNullOrEmpty(name))
				{
					name = "Name";
				}

				property.NewProperty.IsCollectionKey = true;
			}
			else if (property.PropertyType == DirectoryPropertyType.GroupKey)
			{
				property.NewProperty.IsKey = true;
			}
			else if (property.PropertyType == DirectoryPropertyType.GroupName)
			{
				property.NewProperty.IsKey = true;
			}
			else if (property.PropertyType == DirectoryPropertyType.Email)
			{
				property.NewProperty.EditorIsUnique = true;
			}


			property.NewProperty.Name = name;

			// Any non-null ExpectedType, even an empty one, replaces the key type name set above.
			if (property.ExpectedType != null)
			{
				property.NewProperty.TypeName = property.ExpectedType;
			}
		}

		/// <summary>
		/// Mapped rows ignore the click. For unmapped rows, Cancel changes nothing, Retry
		/// auto-creates, and any other result takes the associate dialog's selection.
		/// </summary>
		private void OnButtonActionClick(object sender, ListViewColumnMouseEventArgs e)
		{
			MembershipEntities.TypeProperty property = (MembershipEntities.TypeProperty)e.Item.Tag;
			if (_existing.ContainsKey(property.CanonicalName))
			{
				return;
			}

			MembershipPropertyAssociate associate = new MembershipPropertyAssociate(_entity, _existing, property);
			DialogResult result = associate.ShowDialog(this);
			if (result == DialogResult.Cancel)
			{
				return;
			}

			if (result == DialogResult.Retry)
			{
				AutoCreate(property);
			}
			else
			{
				property.NewProperty = associate.SelectedProperty;
			}
			
			// Uses the indexer because the key is known to be absent, and a later Reload would add
			// it again from NewProperty.
			_existing[property.CanonicalName] = property.NewProperty;

			// Updates only the clicked row in place, clearing its entity property and action cells
			// and restoring its colors, instead of doing a full Reload.
			foreach (ListViewItem item in this.listViewProperties.Items)
			{
				if (property.Equals(item.Tag))
				{
					item.SubItems[3].Text = "";
					item.SubItems[3].BackColor = item.BackColor;
					item.SubItems[3].ForeColor = item.ForeColor;
					item.SubItems[4].Text = "";
					break;
				}
			}

			UpdateControls();
		}
		
		private void UpdateControls()
		{
			// Enabled while fewer properties are mapped than listed. For example, with 5 listed
			// and 3 mapped, the button stays enabled.
			this.buttonAutoCreateAll.Enabled = !(_properties.Count == _existing.Count);
			// GetExistingProperty sees NewProperty, so mappings made in this dialog count as
			// filled.
			this.buttonAutoCreateMandatory.Enabled = HasMandatoryPropertiesLeft(_membership, _entity, _membership._options.RequiresUniqueEmail, _properties);
		}

		private void listViewProperties_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateControls();
		}

		/// <summary>
		/// Returns true at the first mandatory property that has no resolved property, and returns
		/// false for an empty list.
		/// </summary>
		internal static bool HasMandatoryPropertiesLeft(MembershipEntities membership, Entity entity, bool requiresUniqueEmail, List<MembershipEntities.TypeProperty> properties)
		{
			foreach (MembershipEntities.TypeProperty property in properties)
			{
				if (membership.IsMandatory(property))
				{
					Property existing = GetExistingProperty(entity, requiresUniqueEmail, property);
					if (existing == null)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// With all false, only mandatory properties are considered. Already mapped ones are
		/// skipped, and Reload runs only when at least one property was created, so the rows and
		/// _existing pick up the new NewProperty values.
		/// </summary>
		private void AutoCreate(bool all)
		{
			int count = 0;
			foreach (MembershipEntities.TypeProperty property in _properties)
			{
				if (all || _membership.IsMandatory(property))
				{
					Property existing;
					if (!_existing.TryGetValue(property.CanonicalName, out existing))
					{
						AutoCreate(property);
						count++;
					}
				}
			}

			if (count > 0)
			{
				this.Reload();
			}
		}

		private void buttonAutoCreateMandatory_Click(object sender, EventArgs e)
		{
			AutoCreate(false);
		}

		private void buttonAutoCreateAll_Click(object sender, EventArgs e)
		{
			AutoCreate(true);
		}
	}
}
