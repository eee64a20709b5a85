/*
 * Editor part for an EntityFormPart that adds a form-chooser button and a drop-down for the part's
 * tab display mode. AddOptions creates the drop-down, SafeSyncChanges copies the part's current
 * mode into it, and SafeApplyChanges writes the chosen mode back, so AddOptions must run before
 * either of the other two.
 */
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using GalreTo.Runtime.SharePoint.WebControls;
using GalreTo.Runtime.Web.UI.WebControls;
using GalreTo.Runtime.SharePoint.Resources;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class EntityFormEditorPart : EntityEditorPart
    {
        private EnumDropDownList _tabsAsGroups;

        protected override void SafeCreateChildControls()
        {
            base.SafeCreateChildControls();

            AddChooseFormButton(this);
        }

        protected internal static void ClearWebPartTempFields(WebPart wp)
        {
            EntityFormPart entityPart = wp as EntityFormPart;
            if (entityPart != null)
            {
                // Copies CustomForms into TempStore; any other web part type is ignored.
                entityPart.TempStore = entityPart.CustomForms;
            }
        }

        protected override void AddOptions(IList<Control> optionControls)
        {
            base.AddOptions(optionControls);

            _tabsAsGroups = new EnumDropDownList();
            _tabsAsGroups.EnumTypeName = typeof(TabDisplayMode).AssemblyQualifiedName;

            // A display mapping for the fr-FR culture is registered only when the resources hold a
            // string keyed by TabDisplayMode's full name; otherwise the list has no culture
            // entries.
            EnumCulture culture = new EnumCulture();
            culture.Name = "fr-FR";
            string mappings = SR.GetStringWithDefault(culture.Culture, typeof(TabDisplayMode).FullName, null);
            if (mappings != null)
            {
                culture.Mappings = mappings;
                _tabsAsGroups.Cultures.Add(culture);
            }

            optionControls.Add(_tabsAsGroups);
        }

        protected EntityFormPart EntityPart
        {
            get
            {
                // A direct cast, so editing a part that is not an EntityFormPart throws
                // InvalidCastException here.
                return (EntityFormPart)WebPartToEdit;
            }
        }

        protected override bool ShowActionsMenu
        {
            get
            {
                return false;
            }
        }

        public override void SafeSyncChanges()
        {
            base.SafeSyncChanges();

            _tabsAsGroups.Value = EntityPart.TabDisplayMode.ToString();
            _tabsAsGroups.DataBind();
        }

        public override bool SafeApplyChanges()
        {
            // If the base apply fails, the method returns before the tab mode is touched, leaving
            // the part unchanged by this editor.
            if (!base.SafeApplyChanges())
                return false;

            TabDisplayMode value = (TabDisplayMode)_tabsAsGroups.TypedValue;

            EntityPart.TabDisplayMode = value;

            return true;
        }

    }
}
