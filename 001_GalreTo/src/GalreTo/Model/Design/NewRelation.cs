/*
 * A modal Windows Forms dialog that links two persistent entities through a pair of their
 * properties and lets the user choose a relation kind and delete/save cascades. The constructors
 * resolve the project and both entities, replace any entity or property that SupportsEntity or
 * SupportsProperty rejects with null, and fill the two property combo boxes through
 * RefreshProperty. Every change of type, property or relation kind goes through ResetAll,
 * ResetPhrase and ResetDefaultType. Together they recompute the radio captions, which relation
 * kinds are enabled, the OK button and the cascade lists from the shared fields _entity,
 * _relatedEntity, _property and _relatedProperty. When the form closes with OK,
 * NewRelation_FormClosing attaches detached properties, rewrites property type names, sets or
 * clears relations and then applies cascades, in that order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Design
{
   /// <summary>
   /// Represents a dialog used to create a new GalreTo Entities model relation.
   /// </summary>
   public class NewRelation : Form
   {
      /// <summary>
      /// Required for the lifetime of the dialog; ChooseEntity shows the type picker over it and
      /// looks the chosen entity up by name in its Entities.
      /// </summary>
      private Project _project;
      /// <summary>
      /// Source-side entity; while null, comboProperty stays empty and disabled. buttonType_Click
      /// can replace it, so after OK it may differ from the constructor argument.
      /// </summary>
      private Entity _entity;
      private Entity _relatedEntity;
      /// <summary>
      /// Selected source property, overwritten through an out argument on every comboProperty
      /// selection change and again when the dialog closes with OK.
      /// </summary>
      private Property _property;
      private Property _relatedProperty;
      /// <summary>
      /// radioNone can be enabled only when this is true and the many-to-many option is enabled at
      /// the same time.
      /// </summary>
      private bool _allowNone;
      private IContainer components;
      private Button buttonOk;
      private Button buttonCancel;
      private Label labelText;
      private Label labelDescription;
      /// <summary>
      /// All five relation radio buttons share radioRelation_CheckedChanged, so any check change
      /// triggers a full ResetPhrase.
      /// </summary>
      private RadioButton radioManyToOne;
      private RadioButton radioOneToMany;
      private RadioButton radioOneToOne;
      private RadioButton radioManyToMany;
      /// <summary>
      /// Holds, in order, an &lt;Unspecified&gt; marker, a &lt;New Property...&gt; marker and then
      /// the related entity's supported properties sorted by name.
      /// </summary>
      private ComboBox comboRelated;
      private Label label8;
      private RadioButton radioNone;
      private Label labelCascade;
      private GroupBox groupBoxCascade;
      private Label label11;
      private ComboBox comboCascadeSaveBoth;
      private Label labelCascadeSave;
      private ComboBox comboCascadeDeleteBoth;
      private TextBox textBoxRelatedProperty;
      private Label label1;
      private Button buttonNewRelatedType;
      private Button buttonNewType;
      private TextBox textBoxProperty;
      private Label labelProperty;
      private Label label6;
      private ComboBox comboProperty;
      private Label label10;

      /// <summary>
      /// Initializes a new instance of the <see cref="NewRelation"/> class.
      /// </summary>
      /// <param name="relatedEntity">The related entity.</param>
      /// <param name="property">The property.</param>
      /// <param name="relatedProperty">The related property.</param>
      public NewRelation(Entity relatedEntity, Property property, Property relatedProperty)
         : this(relatedEntity, property, relatedProperty, false)
      {
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="NewRelation"/> class.
      /// </summary>
      /// <param name="relatedEntity">The related entity.</param>
      /// <param name="property">The property.</param>
      /// <param name="relatedProperty">The related property.</param>
      /// <param name="allowNone">true to allow unspecified relation.</param>
      public NewRelation(Entity relatedEntity, Property property, Property relatedProperty, bool allowNone)
         : this(GetProject(relatedEntity), GetEntity(property), relatedEntity, property, relatedProperty, allowNone)
      {
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="NewRelation"/> class.
      /// </summary>
      /// <param name="project">The project.</param>
      /// <param name="entity">The entity.</param>
      /// <param name="relatedEntity">The related entity.</param>
      /// <param name="property">The property.</param>
      /// <param name="relatedProperty">The related property.</param>
      /// <param name="allowNone">true to allow unspecified relation.</param>
      public NewRelation(Project project, Entity entity, Entity relatedEntity, Property property, Property relatedProperty, bool allowNone)
      {
         // Only the project is mandatory; entity, relatedEntity and both properties may be null
         // and leave that side of the dialog blank.
         if (project == null)
            throw new ArgumentNullException("project");

         Icon = GalreTo.Model.Design.ImageLibrary.GalreToIcon;

         //
         // The InitializeComponent() call is required for Windows Forms designer support.
         //
         InitializeComponent();

         // Unsupported inputs are not rejected but dropped to null. For example, a light-weight
         // related entity opens the dialog with an empty destination type box and a disabled
         // comboRelated.
         if (entity != null && !SupportsEntity(entity))
            entity = null;
         if (relatedEntity != null && !SupportsEntity(relatedEntity))
            relatedEntity = null;
         if (property != null && !SupportsProperty(property))
            property = null;
         if (relatedProperty != null && !SupportsProperty(relatedProperty))
            relatedProperty = null;

         // The fields are assigned only after filtering, so no later step ever sees an entity or
         // property that failed SupportsEntity or SupportsProperty.
         _project = project;
         _allowNone = allowNone;
         _entity = entity;
         _relatedEntity = relatedEntity;
         _property = property;
         _relatedProperty = relatedProperty;

         // Setting the text raises textBoxType_TextChanged, which already resets the radios and
         // refills comboProperty. The explicit calls below repeat that work once both sides are
         // known.
         if (_entity != null)
            textBoxProperty.Text = _entity.ClrFullTypeName;

         if (_relatedEntity != null)
            textBoxRelatedProperty.Text = _relatedEntity.ClrFullTypeName;

         // Property and both private marker classes expose Name, so one DisplayMember serves every
         // item in these combos.
         comboRelated.DisplayMember = comboProperty.DisplayMember = "Name";

         // The cascade combos show CascadeTypeCombo.NameDisplayText, which builds text such as
         // "Delete Orders before Customer".
         comboCascadeDeleteBoth.DisplayMember = comboCascadeSaveBoth.DisplayMember = "NameDisplayText";

         // Radios are cleared before ResetPhrase so that the enablement and OK state are computed
         // from a clean selection.
         ResetAll();
         ResetPhrase();

         // Selecting _property afterwards raises comboProperty_SelectedIndexChanged, which writes
         // the selection back into _property through RefreshNewPropertyEntry.
         RefreshProperty(comboProperty, _entity, _property);

         // comboProperty.Enabled was set by ResetPhrase from _entity != null, so no selection is
         // attempted when the source side is blank.
         if (_property != null && comboProperty.Enabled)
            comboProperty.SelectedItem = _property;

         RefreshProperty(comboRelated, _relatedEntity, _relatedProperty);

         if (_relatedProperty != null && comboRelated.Enabled)
            comboRelated.SelectedItem = _relatedProperty;
      }

      /// <summary>
      /// Needed by the constructor chain, which can only call static code. It throws for a null
      /// entity and throws ArgumentException for an entity with no project.
      /// </summary>
      private static Project GetProject(Entity one)
      {
         if (one == null)
            throw new ArgumentNullException("one");

         if (one.Project == null)
            throw new ArgumentException(null, "one");

         return one.Project;
      }

      /// <summary>
      /// Supplies the owning entity of the source property as the source entity. A null property or
      /// one with no entity throws before the main constructor runs.
      /// </summary>
      private static Entity GetEntity(Property property)
      {
         if (property == null)
            throw new ArgumentNullException("property");

         if (property.Entity == null)
            throw new ArgumentException(null, "property");

         return property.Entity;
      }

      #region Public Static Methods

      /// <summary>
      /// Determines if the specified entity is supported.
      /// </summary>
      /// <param name="entity">The entity.</param>
      /// <returns>true if the specified entity is supported; otherwise, false.</returns>
      public static bool SupportsEntity(Entity entity)
      {
         // Only entities that are persistent and not light-weight qualify. A null argument throws
         // instead of returning false, so callers test for null first, as the constructor does.
         if (entity == null)
            throw new ArgumentNullException("entity");

         if (!entity.IsPersistent || entity.IsLightWeight)
            return false;

         return true;
      }

      /// <summary>
      /// Determines if the specified property is supported.
      /// </summary>
      /// <param name="property">The property.</param>
      /// <returns>true if the specified property is supported; otherwise, false.</returns>
      public static bool SupportsProperty(Property property)
      {
         if (property == null)
            throw new ArgumentNullException("property");

         // Only persistent, non-metadata properties qualify. The same test filters the constructor
         // arguments and the items listed by RefreshProperty; null throws.
         if (!property.IsPersistent || property.IsMetaData)
            return false;

         return true;
      }

      #endregion

      /// <summary>
      /// Gets the property.
      /// </summary>
      public Property Property
      {
         // Read after ShowDialog returns. After OK it holds what FormClosing resolved, which is
         // null when the source side was left <Unspecified>.
         get
         {
            return _property;
         }
      }

      /// <summary>
      /// Gets the related property.
      /// </summary>
      public Property RelatedProperty
      {
         get
         {
            return _relatedProperty;
         }
      }

      /// <summary>
      /// Gets the entity.
      /// </summary>
      public Entity Entity
      {
         // Can differ from the entity passed in if the user picked another source type with the
         // browse button.
         get
         {
            return _entity;
         }
      }

      /// <summary>
      /// Gets the related entity.
      /// </summary>
      public Entity RelatedEntity
      {
         get
         {
            return _relatedEntity;
         }
      }

      #region Public Static Methods

      /// <summary>
      /// Determines if relation can be created in the specified project.
      /// </summary>
      /// <param name="project">The project.</param>
      /// <returns>true if relation can be created; otherwise false.</returns>
      public static bool CanCreate(Project project)
      {
         // Builds a TypeNameForm restricted to the project without showing it. A relation can be
         // created exactly when that form's IsEmpty is false.
         if (project == null)
            throw new ArgumentNullException("project");

         TypeNameForm form = new TypeNameForm(project, null, TypeNameControlOptions.Project);
         return !form.IsEmpty;
      }

      #endregion

      #region Private Methods

      /// <summary>
      /// True only when both entities exist, both combos have a selection and at least one side is
      /// the &lt;Unspecified&gt; marker.
      /// </summary>
      private bool IsTypeSpecified
      {
         get
         {
            if (_entity == null || _relatedEntity == null)
               return false;

            if (this.comboProperty.SelectedIndex < 0 || this.comboRelated.SelectedIndex < 0)
               return false;

            return this.comboProperty.SelectedItem is UnspecifiedCascade || this.comboRelated.SelectedItem is UnspecifiedCascade;
         }
      }

      /// <summary>
      /// True only when both entities exist and both combos have a selection that is not the
      /// &lt;Unspecified&gt; marker.
      /// </summary>
      private bool IsAttachedEntities
      {
         get
         {
            if (_entity == null || _relatedEntity == null)
               return false;

            if (this.comboProperty.SelectedIndex < 0 || this.comboRelated.SelectedIndex < 0)
               return false;

            if (this.comboProperty.SelectedItem is UnspecifiedCascade || this.comboRelated.SelectedItem is UnspecifiedCascade)
               return false;

            return true;
         }
      }

      /// <summary>
      /// True when both entities exist and both combos have any selection, &lt;Unspecified&gt;
      /// included.
      /// </summary>
      private bool IsAttachedProperties
      {
         get
         {
            if (_entity == null || _relatedEntity == null)
               return false;

            return this.comboProperty.SelectedIndex >= 0 && this.comboRelated.SelectedIndex >= 0;
         }
      }

      /// <summary>
      /// Fills the specified combo box with the properties suitable for creating a new relation.
      /// </summary>
      /// <param name="combo"></param>
      /// <param name="entity"></param>
      /// <param name="property"></param>
      private void RefreshProperty(ComboBox combo, Entity entity, Property property)
      {
         // Clearing first lets this run after every type change without duplicating entries. With
         // a null entity the combo is left empty.
         combo.Items.Clear();

         if (entity == null)
            return;

         // These two markers always come first. ResetDefaultType later removes or reinserts the
         // <Unspecified> marker at index 0 depending on the other combo.
         combo.Items.Add(new UnspecifiedCascade());
         combo.Items.Add(new NewPropertyEntry());

         List<Property> list = new List<Property>();
         bool found = false;
         foreach (Property p in entity.Properties)
         {
            if (!SupportsProperty(p))
               continue;

            list.Add(p);

            // found records whether the property to preselect is already among the entity's own
            // properties, compared with IsEquivalent.
            if (p.IsEquivalent(property))
               found = true;
         }

         // A detached property the loop did not find is appended so it can be shown and selected.
         // GetSelectedProperty adds it to the entity only when the dialog is confirmed.
         if (!found && property != null && property.IsDetached)
            list.Add(property);

         // Only the property entries are sorted by Name; the two markers were added directly to
         // the combo and stay on top.
         list.Sort(new DataBinderComparer<Property>("Name"));

         foreach (Property p in list)
            combo.Items.Add(p);
      }

      /// <summary>
      /// Central refresh, rerun after every selection change. It derives captions, enabled states,
      /// the OK button and the cascade lists from the current fields and combo selections.
      /// </summary>
      private void ResetPhrase()
      {
         if (_entity != null && _relatedEntity != null)
            this.Text = "Relation between " + _entity.Name + " and " + _relatedEntity.Name;
         else
            this.Text = "Relation";

         // Captions use the current fields, so they follow each property or type the user picks.
         radioManyToMany.Text = GetPhrase(_entity, _relatedEntity, _property, _relatedProperty, RelationType.ManyToMany);
         radioManyToOne.Text = GetPhrase(_entity, _relatedEntity, _property, _relatedProperty, RelationType.ManyToOne);
         radioOneToMany.Text = GetPhrase(_entity, _relatedEntity, _property, _relatedProperty, RelationType.OneToMany);
         radioOneToOne.Text = GetPhrase(_entity, _relatedEntity, _property, _relatedProperty, RelationType.OneToOne);
         radioNone.Text = GetPhrase(_entity, _relatedEntity, _property, _relatedProperty, RelationType.None);

         // Example: source <Unspecified> and destination a real property. IsAttachedProperties is
         // true, IsAttachedEntities false and IsTypeSpecified true, so many-to-many and
         // many-to-one are enabled while one-to-one and one-to-many are disabled.
         radioManyToMany.Enabled = IsAttachedProperties && (IsAttachedEntities || IsTypeSpecified);
         // None is offered only when the caller allowed it and many-to-many is currently
         // available.
         radioNone.Enabled = _allowNone && radioManyToMany.Enabled;
         radioOneToOne.Enabled = IsAttachedEntities;
         radioOneToMany.Enabled = IsAttachedProperties && !(comboProperty.SelectedItem is UnspecifiedCascade);
         radioManyToOne.Enabled = IsAttachedProperties && !(comboRelated.SelectedItem is UnspecifiedCascade);

         // A disabled option is unchecked so it cannot be committed. Unchecking a checked button
         // raises CheckedChanged, which re-enters ResetPhrase before this pass continues.
         if (!radioOneToOne.Enabled)
            radioOneToOne.Checked = false;

         if (!radioManyToOne.Enabled)
            radioManyToOne.Checked = false;

         if (!radioOneToMany.Enabled)
            radioOneToMany.Checked = false;

         // OK needs a checked relation kind and at least one combo with a selection.
         this.buttonOk.Enabled = (radioManyToMany.Checked || radioNone.Checked || radioManyToOne.Checked || radioOneToOne.Checked || radioOneToMany.Checked) && (comboProperty.SelectedItem != null || comboRelated.SelectedItem != null);

         // Each property combo depends only on whether its entity is known, not on the other side.
         this.comboProperty.Enabled = _entity != null;
         this.comboRelated.Enabled = _relatedEntity != null;

         // Cascade controls are active only when both sides name real properties and OK is
         // enabled.
         this.label11.Enabled = IsAttachedEntities && this.buttonOk.Enabled;
         this.labelCascadeSave.Enabled = this.label11.Enabled;

         this.comboCascadeDeleteBoth.Enabled = this.label11.Enabled;
         this.comboCascadeSaveBoth.Enabled = this.label11.Enabled;

         // The lists are rebuilt only while enabled. Clearing drops the previous choice, so every
         // refresh leaves the cascade selection empty and SetCascade then changes nothing.
         // Constructor order is after, then before, so the second entry cascades _property before
         // _relatedProperty.
         if (this.comboCascadeDeleteBoth.Enabled)
         {
            this.comboCascadeDeleteBoth.Items.Clear();
            this.comboCascadeDeleteBoth.Items.Add(new CascadeTypeCombo("Delete", CascadeType.None, null, null));
            this.comboCascadeDeleteBoth.Items.Add(new CascadeTypeCombo("Delete", CascadeType.Before, _relatedProperty, _property));
            this.comboCascadeDeleteBoth.Items.Add(new CascadeTypeCombo("Delete", CascadeType.Before, _property, _relatedProperty));
            this.comboCascadeDeleteBoth.Items.Add(new CascadeTypeCombo("Delete", CascadeType.After, _relatedProperty, _property));
            this.comboCascadeDeleteBoth.Items.Add(new CascadeTypeCombo("Delete", CascadeType.After, _property, _relatedProperty));
         }

         if (this.comboCascadeSaveBoth.Enabled)
         {
            this.comboCascadeSaveBoth.Items.Clear();
            this.comboCascadeSaveBoth.Items.Add(new CascadeTypeCombo("Save", CascadeType.None, null, null));
            this.comboCascadeSaveBoth.Items.Add(new CascadeTypeCombo("Save", CascadeType.Before, _relatedProperty, _property));
            this.comboCascadeSaveBoth.Items.Add(new CascadeTypeCombo("Save", CascadeType.Before, _property, _relatedProperty));
            this.comboCascadeSaveBoth.Items.Add(new CascadeTypeCombo("Save", CascadeType.After, _relatedProperty, _property));
            this.comboCascadeSaveBoth.Items.Add(new CascadeTypeCombo("Save", CascadeType.After, _property, _relatedProperty));
         }
      }

      /// <summary>
      /// Gets the sentence describing the relation between two properties or entities.
      /// </summary>
      /// <param name="entity">The source entity.</param>
      /// <param name="relatedEntity">The related entity.</param>
      /// <param name="property">The source property.</param>
      /// <param name="relatedProperty">The related property.</param>
      /// <param name="type">The type of the relation.</param>
      /// <returns>The sentence describing the relation.</returns>
      public static string GetPhrase(Entity entity, Entity relatedEntity, Property property, Property relatedProperty, RelationType type)
      {
         // Each side falls back from a property name, to a phrase about an entity, to an
         // unspecified marker.
         string sourceTypeName;
         string sourcePropertyName;
         if (property != null)
         {
            sourceTypeName = property.Name;
            sourcePropertyName = property.Name;
         }
         else if (relatedEntity != null)
         {
            sourceTypeName = "instance of " + relatedEntity.Name + " type";
            sourcePropertyName = "instance of " + relatedEntity.Name + " objects";
         }
         else
         {
            sourceTypeName = "<Unspecified>";
            sourcePropertyName = "[Unspecified]";
         }

         string destinationTypeName;
         string destinationPropertyName;
         if (relatedProperty != null)
         {
            destinationTypeName = relatedProperty.Name;
            destinationPropertyName = relatedProperty.Name;
         }
         else if (entity != null)
         {
            destinationTypeName = "instance of " + entity.Name + " type";
            destinationPropertyName = "instance of " + entity.Name + " objects";
         }
         else
         {
            destinationTypeName = "<Unspecified>";
            destinationPropertyName = "[Unspecified]";
         }

         // Example: property Orders, no related property, entity Customer and OneToMany give "List
         // each Orders instance in instance of Customer objects".
         switch (type)
         {
            case RelationType.OneToOne:
               return "List each " + sourceTypeName + " instance in " + destinationTypeName;
            case RelationType.OneToMany:
               return "List each " + sourceTypeName + " instance in " + destinationPropertyName;
            case RelationType.ManyToOne:
               return "List each " + destinationTypeName + " instance in " + sourcePropertyName;
            case RelationType.ManyToMany:
               return sourcePropertyName + " collection of " + destinationPropertyName;
            case RelationType.Embedded:
               return "Embedds to the destination.";
            case RelationType.Undefined:
               return "The relation is undefined.";
            case RelationType.None:
               return "No relation is defined.";
            default:
               // ResetPhrase passes only the five kinds that have radio buttons; any other value
               // reaching here raises NotSupportedException.
               throw new NotSupportedException();
         }
      }

      private void radioRelation_CheckedChanged(object sender, EventArgs e)
      {
         // This runs for the button being unchecked as well as for the one being checked, so
         // switching kinds refreshes twice.
         ResetPhrase();
      }

      private void GetSelectedProperty(ComboBox combo, Entity entity, out Property property)
      {
         // The result is null for <Unspecified>, for no selection and for the <New Property...>
         // marker, because the as-cast yields null for non-Property items.
         property = null;
         if (combo.SelectedItem is UnspecifiedCascade)
            return;

         Property selected = combo.SelectedItem as Property;
         if (selected != null)
         {
            // Adding here is the step that makes a property created in the dialog part of the
            // entity, and it happens only on confirmation.
            if (selected.IsDetached)
               entity.Properties.Add(selected);

            property = selected;
         }
      }

      private void SetProperty(Property property, Property relatedProperty)
      {
         // Each of the four Set* methods tests its own radio, so at most one of them rewrites type
         // names, and none does when None is checked. Here each side is typed as the other entity.
         if (!this.radioOneToOne.Checked)
            return;

         if (property != null)
            property.TypeName = _relatedEntity.ClrFullTypeName;

         if (relatedProperty != null)
            relatedProperty.TypeName = _entity.ClrFullTypeName;
      }

      private void SetCollectionProperty(Property property, Property relatedProperty)
      {
         // One-to-many: the source property holds one related entity, while the related property
         // holds the source entity's Set type.
         if (!this.radioOneToMany.Checked)
            return;

         if (property != null)
            property.TypeName = _relatedEntity.ClrFullTypeName;

         if (relatedProperty != null)
            relatedProperty.TypeName = _entity.Set.ClrFullTypeName;
      }

      private void SetRelatedCollectionProperty(Property property, Property relatedProperty)
      {
         // Many-to-one: the mirror of SetCollectionProperty, with the source property holding the
         // related entity's Set type.
         if (!this.radioManyToOne.Checked)
            return;

         if (property != null)
            property.TypeName = _relatedEntity.Set.ClrFullTypeName;

         if (relatedProperty != null)
            relatedProperty.TypeName = _entity.ClrFullTypeName;
      }

      private void SetCollectionCollectionProperty(Property property, Property relatedProperty)
      {
         // Many-to-many: both sides hold the other entity's Set type.
         if (!this.radioManyToMany.Checked)
            return;

         if (property != null)
            property.TypeName = _relatedEntity.Set.ClrFullTypeName;

         if (relatedProperty != null)
            relatedProperty.TypeName = _entity.Set.ClrFullTypeName;
      }

      private bool ResetRelation(Property property, Property relatedProperty)
      {
         // With None or nothing checked, existing relations on both properties are cleared and
         // marked None. The false result tells the caller to skip cascades.
         if (!this.radioOneToOne.Checked && !this.radioOneToMany.Checked && !this.radioManyToOne.Checked && !this.radioManyToMany.Checked)
         {
            if (property != null)
            {
               property.ClearRelations();
               property.RelationType = RelationType.None;
            }
            if (relatedProperty != null)
            {
               relatedProperty.ClearRelations();
               relatedProperty.RelationType = RelationType.None;
            }

            return false;
         }

         // set the relations
         if (property != null)
         {
            // A property is linked to the other property when both are chosen. Otherwise it is
            // linked to the opposite entity, so a one-sided relation still names its target.
            if (relatedProperty != null)
               property.SetRelation(relatedProperty);
            else
               property.SetRelation(_relatedEntity);
         }
         else if (relatedProperty != null)
         {
            relatedProperty.SetRelation(_entity);
         }

         return true;
      }

      private void SetCascade()
      {
         // Only enabled combos apply. A None choice or an empty selection leaves the existing
         // cascade values untouched.
         if (this.comboCascadeDeleteBoth.Enabled)
         {
            CascadeTypeCombo selection = (CascadeTypeCombo)this.comboCascadeDeleteBoth.SelectedItem;

            if (selection != null && selection.CascadeType != CascadeType.None)
            {
               // The property that acts first receives the cascade type, and the other side is
               // reset to None so only one direction cascades.
               if (selection.PropertyBefore != null)
                  selection.PropertyBefore.CascadeDelete = selection.CascadeType;

               if (selection.PropertyAfter != null)
                  selection.PropertyAfter.CascadeDelete = CascadeType.None;
            }
         }

         if (this.comboCascadeSaveBoth.Enabled)
         {
            CascadeTypeCombo selection = (CascadeTypeCombo)this.comboCascadeSaveBoth.SelectedItem;

            if (selection != null && selection.CascadeType != CascadeType.None)
            {
               if (selection.PropertyBefore != null)
                  selection.PropertyBefore.CascadeSave = selection.CascadeType;

               if (selection.PropertyAfter != null)
                  selection.PropertyAfter.CascadeSave = CascadeType.None;
            }
         }
      }

      private Entity ChooseEntity(string typeName)
      {
         // The picker opens on the current type name. On cancel null is returned and the callers
         // keep the current entity.
         TypeNameForm form = new TypeNameForm(_project, null, TypeNameControlOptions.None);
         form.TypeName = typeName;
         if (form.ShowDialog(this) == DialogResult.OK)
            return _project.Entities[form.TypeName];
         return null;
      }

      private void buttonType_Click(object sender, EventArgs e)
      {
         Entity entity = ChooseEntity(_entity != null ? _entity.ClrFullTypeName : null);

         if (entity != null)
         {
            // The previous property belonged to the old entity, so it is dropped. Setting the text
            // then raises textBoxType_TextChanged, which refills comboProperty with nothing
            // preselected.
            _entity = entity;
            _property = null;
            textBoxProperty.Text = entity.ClrFullTypeName;
         }
      }

      private void buttonRelatedType_Click(object sender, EventArgs e)
      {
         Entity entity = ChooseEntity(_relatedEntity != null ? _relatedEntity.ClrFullTypeName : null);

         if (entity != null)
         {
            // Same as the source side: the related property is dropped and the text change
            // triggers the refill of comboRelated.
            _relatedEntity = entity;
            _relatedProperty = null;
            textBoxRelatedProperty.Text = entity.ClrFullTypeName;
         }
      }

      private void textBoxType_TextChanged(object sender, EventArgs e)
      {
         // Radios are reset and the phrase recomputed before the combo is refilled for the new
         // entity.
         ResetAll();
         ResetPhrase();
         RefreshProperty(comboProperty, _entity, _property);
      }

      private void textBoxRelatedType_TextChanged(object sender, EventArgs e)
      {
         ResetAll();
         ResetPhrase();
         RefreshProperty(comboRelated, _relatedEntity, _relatedProperty);
      }

      private void ResetAll()
      {
         // Unchecking a button that was checked raises CheckedChanged and therefore ResetPhrase.
         radioManyToMany.Checked = false;
         radioManyToOne.Checked = false;
         radioNone.Checked = false;
         radioOneToMany.Checked = false;
         radioOneToOne.Checked = false;
      }

      private void ResetDefaultType()
      {
         // Keeps both sides from being <Unspecified> at once: when one side picks the marker it is
         // removed from the other combo; otherwise it is restored at index 0.
         if (this.comboProperty.SelectedItem is UnspecifiedCascade)
            RemoveDefaultType(this.comboRelated);
         else
            SetDefaultType(this.comboRelated);

         if (this.comboRelated.SelectedItem is UnspecifiedCascade)
            RemoveDefaultType(this.comboProperty);
         else
            SetDefaultType(this.comboProperty);
      }

      private object FindDefaultType(ComboBox combo)
      {
         // Matched by type, not by reference, because RefreshProperty creates a new marker
         // instance on every refill.
         foreach (object item in combo.Items)
            if (item is UnspecifiedCascade)
               return item;
         return null;
      }

      private void SetDefaultType(ComboBox combo)
      {
         object defaul = FindDefaultType(combo);
         // Inserts only when absent, so repeated refreshes never add a second marker.
         if (defaul == null)
            combo.Items.Insert(0, new UnspecifiedCascade());
      }

      private void RemoveDefaultType(ComboBox combo)
      {
         object defaul = FindDefaultType(combo);
         if (defaul != null)
            combo.Items.Remove(defaul);
      }

      private void RefreshNewPropertyEntry(ComboBox combo, Entity entity, out Property property)
      {
         property = null;
         bool changed = false;
         // Choosing <New Property...> opens NewPropertyName. On OK the combo is refilled with the
         // new property; on cancel the selection is cleared.
         if (combo.SelectedItem is NewPropertyEntry)
         {
            if (entity == null)
               return;

            NewPropertyName form = new NewPropertyName(entity);

            if (form.ShowDialog(this) == DialogResult.OK && form.Property != null)
            {
               property = form.Property;
               changed = true;
               // Passing the new property lets RefreshProperty append it even if it is still
               // detached from the entity.
               RefreshProperty(combo, entity, property);
            }
            else
               combo.SelectedIndex = -1;
         }
         else if (combo.SelectedItem is UnspecifiedCascade)
            property = null;
         else
            property = (Property)combo.SelectedItem;

         // Reset only after the selection is settled, so enablement reflects the final choice.
         ResetAll();
         ResetPhrase();
         ResetDefaultType();

         // Reselection is needed because the refill cleared the combo. It raises
         // SelectedIndexChanged once more, and that pass takes the plain cast branch.
         if (changed)
            combo.SelectedItem = property;
      }

      private bool CheckSameSelectedProperty(ComboBox other)
      {
         // Both combos can hold the same Property only when both sides use the same entity. In
         // that case the other combo is cleared so one property is never related to itself.
         Property property = comboProperty.SelectedItem as Property;
         if (property != null && property.Equals(comboRelated.SelectedItem))
         {
            other.SelectedIndex = -1;
            return false;
         }
         return true;
      }

      private void comboProperty_SelectedIndexChanged(object sender, EventArgs e)
      {
         // De-duplication runs before the selection is processed. Clearing the other combo raises
         // that combo's own handler first.
         CheckSameSelectedProperty(comboRelated);
         RefreshNewPropertyEntry(comboProperty, _entity, out _property);
      }

      private void comboRelated_SelectedIndexChanged(object sender, EventArgs e)
      {
         CheckSameSelectedProperty(comboProperty);
         RefreshNewPropertyEntry(comboRelated, _relatedEntity, out _relatedProperty);
      }

      private void NewRelation_FormClosing(object sender, FormClosingEventArgs e)
      {
         // Only user-initiated or unspecified closes commit. Closes for other reasons, such as
         // application shutdown, leave the model unchanged.
         if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
         {
            if (this.DialogResult == DialogResult.OK)
            {
               // Confirmation is requested before any change. Choosing Cancel sets e.Cancel, which
               // keeps the dialog open with all selections intact.
               if (_property != null && _property.Relations.Count > 0)
               {
                  if (MessageBox.Show(this, "Property '" + _property.Name + "' already defines relations with " + _property.Entity.ClrFullTypeName + ". Do you want to replace these?", Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                  {
                     e.Cancel = true;
                     return;
                  }
               }
               if (_relatedProperty != null && _relatedProperty.Relations.Count > 0)
               {
                  if (MessageBox.Show(this, "Property '" + _relatedProperty.Name + "' already defines relations with " + _relatedProperty.Entity.ClrFullTypeName + ". Do you want to replace these?", Text, MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                  {
                     e.Cancel = true;
                     return;
                  }
               }

               // get the selected properties
               GetSelectedProperty(comboProperty, _entity, out _property);
               // The properties are resolved first so that detached ones are attached before their
               // types and relations are written.
               GetSelectedProperty(comboRelated, _relatedEntity, out _relatedProperty);

               // set the types
               SetProperty(_property, _relatedProperty);
               // Only the setter matching the checked radio acts; the others return at once.
               SetCollectionProperty(_property, _relatedProperty);
               SetRelatedCollectionProperty(_property, _relatedProperty);
               SetCollectionCollectionProperty(_property, _relatedProperty);

               // define relation, then set the cascades
               if (ResetRelation(_property, _relatedProperty))
                  SetCascade();
            }
         }
      }

      /// <summary>
      /// Disposes the designer container when present, before the base form cleanup.
      /// </summary>
      protected override void Dispose(bool disposing)
      {
         if (disposing && components != null)
            components.Dispose();
         base.Dispose(disposing);
      }

      /// <summary>
      /// Designer-generated layout. Besides positions and captions, it wires every event handler
      /// this dialog depends on and starts OK disabled.
      /// </summary>
      private void InitializeComponent()
      {
         this.buttonOk = new System.Windows.Forms.Button();
         this.buttonCancel = new System.Windows.Forms.Button();
         this.labelText = new System.Windows.Forms.Label();
         this.labelDescription = new System.Windows.Forms.Label();
         this.radioOneToOne = new System.Windows.Forms.RadioButton();
         this.radioOneToMany = new System.Windows.Forms.RadioButton();
         this.radioManyToOne = new System.Windows.Forms.RadioButton();
         this.radioManyToMany = new System.Windows.Forms.RadioButton();
         this.comboRelated = new System.Windows.Forms.ComboBox();
         this.label8 = new System.Windows.Forms.Label();
         this.radioNone = new System.Windows.Forms.RadioButton();
         this.labelCascade = new System.Windows.Forms.Label();
         this.groupBoxCascade = new System.Windows.Forms.GroupBox();
         this.comboCascadeSaveBoth = new System.Windows.Forms.ComboBox();
         this.labelCascadeSave = new System.Windows.Forms.Label();
         this.comboCascadeDeleteBoth = new System.Windows.Forms.ComboBox();
         this.label11 = new System.Windows.Forms.Label();
         this.textBoxRelatedProperty = new System.Windows.Forms.TextBox();
         this.label1 = new System.Windows.Forms.Label();
         this.buttonNewRelatedType = new System.Windows.Forms.Button();
         this.buttonNewType = new System.Windows.Forms.Button();
         this.textBoxProperty = new System.Windows.Forms.TextBox();
         this.labelProperty = new System.Windows.Forms.Label();
         this.label6 = new System.Windows.Forms.Label();
         this.comboProperty = new System.Windows.Forms.ComboBox();
         this.label10 = new System.Windows.Forms.Label();
         this.groupBoxCascade.SuspendLayout();
         this.SuspendLayout();
         // 
         // buttonOk
         // 
         this.buttonOk.AccessibleName = "OK";
         this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
         this.buttonOk.Enabled = false;
         this.buttonOk.Location = new System.Drawing.Point(174, 348);
         this.buttonOk.Name = "buttonOk";
         this.buttonOk.Size = new System.Drawing.Size(75, 23);
         this.buttonOk.TabIndex = 23;
         this.buttonOk.Text = "OK";
         this.buttonOk.UseVisualStyleBackColor = true;
         // 
         // buttonCancel
         // 
         this.buttonCancel.AccessibleName = "Cancel";
         this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
         this.buttonCancel.Location = new System.Drawing.Point(255, 348);
         this.buttonCancel.Name = "buttonCancel";
         this.buttonCancel.Size = new System.Drawing.Size(75, 23);
         this.buttonCancel.TabIndex = 24;
         this.buttonCancel.Text = "Cancel";
         this.buttonCancel.UseVisualStyleBackColor = true;
         // 
         // labelText
         // 
         this.labelText.AutoSize = true;
         this.labelText.Location = new System.Drawing.Point(12, 145);
         this.labelText.Name = "labelText";
         this.labelText.Size = new System.Drawing.Size(558, 13);
         this.labelText.TabIndex = 8;
         this.labelText.Text = "This will set default cascade save and undo to After on relation with the specif" +
    "ied property.";
         // 
         // labelDescription
         // 
         this.labelDescription.AutoSize = true;
         this.labelDescription.Location = new System.Drawing.Point(12, 100);
         this.labelDescription.Name = "labelDescription";
         this.labelDescription.Size = new System.Drawing.Size(142, 13);
         this.labelDescription.TabIndex = 6;
         this.labelDescription.Text = "Chose a cascade type:";
         // 
         // radioOneToOne
         // 
         this.radioOneToOne.AccessibleName = "One to one";
         this.radioOneToOne.AutoSize = true;
         this.radioOneToOne.Location = new System.Drawing.Point(174, 252);
         this.radioOneToOne.Name = "radioOneToOne";
         this.radioOneToOne.Size = new System.Drawing.Size(76, 17);
         this.radioOneToOne.TabIndex = 16;
         this.radioOneToOne.TabStop = true;
         this.radioOneToOne.Text = "One to one";
         this.radioOneToOne.UseVisualStyleBackColor = true;
         this.radioOneToOne.CheckedChanged += new System.EventHandler(this.radioRelation_CheckedChanged);
         // 
         // radioOneToMany
         // 
         this.radioOneToMany.AccessibleName = "One to many";
         this.radioOneToMany.AutoSize = true;
         this.radioOneToMany.Location = new System.Drawing.Point(174, 225);
         this.radioOneToMany.Name = "radioOneToMany";
         this.radioOneToMany.Size = new System.Drawing.Size(87, 17);
         this.radioOneToMany.TabIndex = 15;
         this.radioOneToMany.TabStop = true;
         this.radioOneToMany.Text = "One to many";
         this.radioOneToMany.UseVisualStyleBackColor = true;
         this.radioOneToMany.CheckedChanged += new System.EventHandler(this.radioRelation_CheckedChanged);
         // 
         // radioManyToOne
         // 
         this.radioManyToOne.AccessibleName = "Many to one";
         this.radioManyToOne.AutoSize = true;
         this.radioManyToOne.Location = new System.Drawing.Point(174, 279);
         this.radioManyToOne.Name = "radioManyToOne";
         this.radioManyToOne.Size = new System.Drawing.Size(83, 17);
         this.radioManyToOne.TabIndex = 18;
         this.radioManyToOne.TabStop = true;
         this.radioManyToOne.Text = "Many to one";
         this.radioManyToOne.UseVisualStyleBackColor = true;
         this.radioManyToOne.CheckedChanged += new System.EventHandler(this.radioRelation_CheckedChanged);
         // 
         // radioManyToMany
         // 
         this.radioManyToMany.AccessibleName = "Undefined";
         this.radioManyToMany.AutoSize = true;
         this.radioManyToMany.Location = new System.Drawing.Point(174, 171);
         this.radioManyToMany.Name = "radioManyToMany";
         this.radioManyToMany.Size = new System.Drawing.Size(78, 17);
         this.radioManyToMany.TabIndex = 12;
         this.radioManyToMany.TabStop = true;
         this.radioManyToMany.Text = "Undefined";
         this.radioManyToMany.UseVisualStyleBackColor = true;
         this.radioManyToMany.CheckedChanged += new System.EventHandler(this.radioRelation_CheckedChanged);
         // 
         // comboRelated
         // 
         this.comboRelated.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.comboRelated.FormattingEnabled = true;
         this.comboRelated.Location = new System.Drawing.Point(174, 118);
         this.comboRelated.Name = "comboRelated";
         this.comboRelated.Size = new System.Drawing.Size(156, 21);
         this.comboRelated.TabIndex = 5;
         this.comboRelated.SelectedIndexChanged += new System.EventHandler(this.comboRelated_SelectedIndexChanged);
         // 
         // label8
         // 
         this.label8.Location = new System.Drawing.Point(12, 19);
         this.label8.Name = "label8";
         this.label8.Size = new System.Drawing.Size(142, 23);
         this.label8.TabIndex = 7;
         this.label8.Text = "Chose a type:";
         // 
         // radioNone
         // 
         this.radioNone.AccessibleName = "None";
         this.radioNone.AutoSize = true;
         this.radioNone.Location = new System.Drawing.Point(174, 198);
         this.radioNone.Name = "radioNone";
         this.radioNone.Size = new System.Drawing.Size(54, 17);
         this.radioNone.TabIndex = 13;
         this.radioNone.TabStop = true;
         this.radioNone.Text = "None";
         this.radioNone.UseVisualStyleBackColor = true;
         this.radioNone.CheckedChanged += new System.EventHandler(this.radioRelation_CheckedChanged);
         // 
         // labelCascade
         // 
         this.labelCascade.Location = new System.Drawing.Point(6, 40);
         this.labelCascade.Name = "labelCascade";
         this.labelCascade.Size = new System.Drawing.Size(97, 23);
         this.labelCascade.TabIndex = 0;
         this.labelCascade.Text = "Chose a Cascade:";
         // 
         // groupBoxCascade
         // 
         this.groupBoxCascade.Controls.Add(this.labelCascadeSave);
         this.groupBoxCascade.Controls.Add(this.comboCascadeSaveBoth);
         this.groupBoxCascade.Controls.Add(this.label11);
         this.groupBoxCascade.Controls.Add(this.labelCascade);
         this.groupBoxCascade.Controls.Add(this.comboCascadeDeleteBoth);
         this.groupBoxCascade.Location = new System.Drawing.Point(174, 164);
         this.groupBoxCascade.Name = "groupBoxCascade";
         this.groupBoxCascade.Size = new System.Drawing.Size(396, 102);
         this.groupBoxCascade.TabIndex = 9;
         this.groupBoxCascade.TabStop = false;
         this.groupBoxCascade.Text = "Property definition";
         // 
         // comboCascadeSaveBoth
         // 
         this.comboCascadeSaveBoth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.comboCascadeSaveBoth.FormattingEnabled = true;
         this.comboCascadeSaveBoth.Location = new System.Drawing.Point(109, 64);
         this.comboCascadeSaveBoth.Name = "comboCascadeSaveBoth";
         this.comboCascadeSaveBoth.Size = new System.Drawing.Size(281, 21);
         this.comboCascadeSaveBoth.TabIndex = 4;
         // 
         // labelCascadeSave
         // 
         this.labelCascadeSave.AutoSize = true;
         this.labelCascadeSave.Location = new System.Drawing.Point(7, 67);
         this.labelCascadeSave.Name = "labelCascadeSave";
         this.labelCascadeSave.Size = new System.Drawing.Size(97, 23);
         this.labelCascadeSave.TabIndex = 3;
         this.labelCascadeSave.Text = "Create/Update:";
         // 
         // comboCascadeDeleteBoth
         // 
         this.comboCascadeDeleteBoth.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.comboCascadeDeleteBoth.FormattingEnabled = true;
         this.comboCascadeDeleteBoth.Location = new System.Drawing.Point(109, 37);
         this.comboCascadeDeleteBoth.Name = "comboCascadeDeleteBoth";
         this.comboCascadeDeleteBoth.Size = new System.Drawing.Size(281, 21);
         this.comboCascadeDeleteBoth.TabIndex = 2;
         // 
         // label11
         // 
         this.label11.AutoSize = true;
         this.label11.Location = new System.Drawing.Point(7, 13);
         this.label11.Name = "label11";
         this.label11.Size = new System.Drawing.Size(97, 23);
         this.label11.TabIndex = 1;
         this.label11.Text = "Deletes and Undo:";
         // 
         // textBoxRelatedProperty
         // 
         this.textBoxRelatedProperty.AccessibleName = "Destination property type";
         this.textBoxRelatedProperty.Location = new System.Drawing.Point(174, 76);
         this.textBoxRelatedProperty.Name = "textBoxRelatedProperty";
         this.textBoxRelatedProperty.ReadOnly = true;
         this.textBoxRelatedProperty.Size = new System.Drawing.Size(385, 20);
         this.textBoxRelatedProperty.TabIndex = 5;
         this.textBoxRelatedProperty.TextChanged += new System.EventHandler(this.textBoxRelatedType_TextChanged);
         // 
         // label1
         // 
         this.label1.AutoSize = true;
         this.label1.Location = new System.Drawing.Point(12, 57);
         this.label1.Name = "label1";
         this.label1.Size = new System.Drawing.Size(114, 13);
         this.label1.TabIndex = 4;
         this.label1.Text = "Destination property:";
         // 
         // buttonNewRelatedType
         // 
         this.buttonNewRelatedType.AccessibleName = "Browse...";
         this.buttonNewRelatedType.Location = new System.Drawing.Point(116, 74);
         this.buttonNewRelatedType.Name = "buttonNewRelatedType";
         this.buttonNewRelatedType.Size = new System.Drawing.Size(52, 23);
         this.buttonNewRelatedType.TabIndex = 6;
         this.buttonNewRelatedType.Text = "...";
         this.buttonNewRelatedType.UseVisualStyleBackColor = true;
         this.buttonNewRelatedType.Click += new System.EventHandler(this.buttonRelatedType_Click);
         // 
         // buttonNewType
         // 
         this.buttonNewType.AccessibleName = "Browse...";
         this.buttonNewType.Location = new System.Drawing.Point(116, 18);
         this.buttonNewType.Name = "buttonNewType";
         this.buttonNewType.Size = new System.Drawing.Size(52, 23);
         this.buttonNewType.TabIndex = 3;
         this.buttonNewType.Text = "...";
         this.buttonNewType.UseVisualStyleBackColor = true;
         this.buttonNewType.Click += new System.EventHandler(this.buttonType_Click);
         // 
         // textBoxProperty
         // 
         this.textBoxProperty.AccessibleName = "Source property type";
         this.textBoxProperty.Location = new System.Drawing.Point(174, 20);
         this.textBoxProperty.Name = "textBoxProperty";
         this.textBoxProperty.ReadOnly = true;
         this.textBoxProperty.Size = new System.Drawing.Size(385, 20);
         this.textBoxProperty.TabIndex = 2;
         this.textBoxProperty.TextChanged += new System.EventHandler(this.textBoxType_TextChanged);
         // 
         // labelProperty
         // 
         this.labelProperty.AutoSize = true;
         this.labelProperty.Location = new System.Drawing.Point(12, 1);
         this.labelProperty.Name = "labelProperty";
         this.labelProperty.Size = new System.Drawing.Size(103, 13);
         this.labelProperty.TabIndex = 1;
         this.labelProperty.Text = "Source property type:";
         // 
         // label6
         // 
         this.label6.Location = new System.Drawing.Point(12, 122);
         this.label6.Name = "label6";
         this.label6.Size = new System.Drawing.Size(142, 13);
         this.label6.TabIndex = 0;
         this.label6.Text = "Destination property:";
         // 
         // comboProperty
         // 
         this.comboProperty.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
         this.comboProperty.FormattingEnabled = true;
         this.comboProperty.Location = new System.Drawing.Point(174, 39);
         this.comboProperty.Name = "comboProperty";
         this.comboProperty.Size = new System.Drawing.Size(156, 21);
         this.comboProperty.TabIndex = 2;
         this.comboProperty.SelectedIndexChanged += new System.EventHandler(this.comboProperty_SelectedIndexChanged);
         // 
         // label10
         // 
         this.label10.Location = new System.Drawing.Point(12, 176);
         this.label10.Name = "label10";
         this.label10.Size = new System.Drawing.Size(142, 13);
         this.label10.TabIndex = 10;
         this.label10.Text = "Relation type:";
         // 
         // NewRelation
         // 
         this.AcceptButton = this.buttonOk;
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.CancelButton = this.buttonCancel;
         this.ClientSize = new System.Drawing.Size(578, 376);
         this.Controls.Add(this.label10);
         this.Controls.Add(this.comboProperty);
         this.Controls.Add(this.label6);
         this.Controls.Add(this.buttonNewRelatedType);
         this.Controls.Add(this.textBoxRelatedProperty);
         this.Controls.Add(this.label1);
         this.Controls.Add(this.buttonNewType);
         this.Controls.Add(this.textBoxProperty);
         this.Controls.Add(this.labelProperty);
         this.Controls.Add(this.groupBoxCascade);
         this.Controls.Add(this.radioNone);
         this.Controls.Add(this.label8);
         this.Controls.Add(this.comboRelated);
         this.Controls.Add(this.radioManyToMany);
         this.Controls.Add(this.radioManyToOne);
         this.Controls.Add(this.radioOneToMany);
         this.Controls.Add(this.radioOneToOne);
         this.Controls.Add(this.labelDescription);
         this.Controls.Add(this.labelText);
         this.Controls.Add(this.buttonCancel);
         this.Controls.Add(this.buttonOk);
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "ChooseCascade";
         this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
         this.Text = "Relation";
         this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NewRelation_FormClosing);
         this.groupBoxCascade.ResumeLayout(false);
         this.groupBoxCascade.PerformLayout();
         this.ResumeLayout(false);
         this.PerformLayout();

      }
      #endregion

      #region Private Class


      /// <summary>
      /// One entry of a cascade combo. It pairs a cascade type with the property that acts first
      /// (PropertyBefore) and the one reset to None (PropertyAfter).
      /// </summary>
      private class CascadeTypeCombo
      {
         private CascadeType _cascadeType;
         private Property _propertyAfter;
         private Property _propertyBefore;
         private string _name;

         public CascadeTypeCombo(string name, CascadeType cascadeType, Property propertyAfter, Property propertyBefore)
         {
            this.Name = name;
            this.CascadeType = cascadeType;
            this.PropertyAfter = propertyAfter;
            this.PropertyBefore = propertyBefore;
         }

         public CascadeType CascadeType
         {
            get
            {
               return _cascadeType;
            }
            private set
            {
               _cascadeType = value;
            }
         }

         public Property PropertyAfter
         {
            get
            {
               return _propertyAfter;
            }
            private set
            {
               _propertyAfter = value;
            }
         }

         public Property PropertyBefore
         {
            get
            {
               return _propertyBefore;
            }
            private set
            {
               _propertyBefore = value;
            }
         }

         public string Name
         {
            get
            {
               return _name;
            }
            private set
            {
               _name = value;
            }
         }

         /// <summary>
         /// Example: name Delete, type Before, PropertyBefore Orders and PropertyAfter Customer
         /// display "Delete Orders before Customer". The None entry shows "Cascade delete", and a
         /// missing property yields "[cascade error]".
         /// </summary>
         public string NameDisplayText
         {
            get
            {
               if (this.CascadeType == CascadeType.None)
                  return "Cascade " + _name.ToLowerInvariant();

               if (PropertyBefore != null && PropertyAfter != null)
               {
                  return _name + " " + PropertyBefore.Name + " " + CascadeType.ToString().ToLowerInvariant() + " " + PropertyAfter.Name;
               }

               return "[cascade error]";
            }
         }
      }


      /// <summary>
      /// Marker item whose selection RefreshNewPropertyEntry detects by type to start creating a
      /// property.
      /// </summary>
      private class NewPropertyEntry
      {
         public string Name
         {
            get
            {
               return "<New Property...>";
            }
         }
      }

      /// <summary>
      /// Marker item meaning "no property on this side"; a new instance is created on each refill,
      /// and the code recognises it by type.
      /// </summary>
      private class UnspecifiedCascade
      {
         public string Name
         {
            get
            {
               return "<Unspecified>";
            }
         }
      }

      #endregion
   }

}
