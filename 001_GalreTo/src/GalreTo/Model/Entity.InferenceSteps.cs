using System.Collections.Generic;
using System.Xml;

namespace GalreTo.Model
{
    /// <summary>
    /// Inference steps the entity calls whose bodies are not in the tree. Each does what can be
    /// told from its callers; where nothing is left to do in this build, the doc says so.
    /// </summary>
    public sealed partial class Entity
    {
        /// <summary>
        /// Gets the key properties a project-derived entity declares itself (its keys must come
        /// from the entity it extends).
        /// </summary>
        private List<Property> OwnKeyProperties
        {
            get
            {
                List<Property> keys = new List<Property>();
                foreach (Property property in Properties)
                {
                    if (property.IsKey)
                        keys.Add(property);
                }
                return keys;
            }
        }

        /// <summary>
        /// Relation names are computed by each relation when first read; nothing is inferred ahead.
        /// </summary>
        private void InferRelationshipNames()
        {
        }

        /// <summary>
        /// Method parameter types are resolved by each parameter when first read; nothing is
        /// loaded ahead.
        /// </summary>
        private void LoadMethodsTypes()
        {
        }

        /// <summary>
        /// Condition, index and trigger elements have no node in this build: they stay in the
        /// entity's element and are saved back as written.
        /// </summary>
        private void AddCondition(XmlElement element, int index)
        {
        }

        private void AddIndex(XmlElement element)
        {
        }

        private void AddTrigger(XmlElement element)
        {
        }

        /// <summary>
        /// The inheritance level is computed by PartialInitializeLevel at the static inference
        /// step; nothing is updated when the base entity is found.
        /// </summary>
        private static void UpdateBaseEntityLevel(Entity derived, Entity baseEntity)
        {
        }

        /// <summary>
        /// A project-derived entity reaches the methods of the entity it extends through
        /// <see cref="BaseEntity"/>; none are copied.
        /// </summary>
        internal void LoadInheritedMethods()
        {
        }

        /// <summary>
        /// Rules of the base entity stay on the base entity; none are copied.
        /// </summary>
        internal static void InheritBaseRules(Entity entity)
        {
        }

        /// <summary>
        /// Each view of the base entity is merged into the derived entity's view of the same name
        /// (inheritable view properties only, see View.MergeView).
        /// </summary>
        internal static void InheritBaseViews(Entity entity)
        {
            if (entity == null || entity.BaseEntity == null)
                return;

            foreach (View baseView in entity.BaseEntity.Views)
            {
                View view = entity.Views[baseView.Name];
                if (view != null)
                    view.MergeView(baseView);
            }
        }
    }
}
