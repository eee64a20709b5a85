/*
 * Adds a toolbar menu that lists an entity grid part's end-user views and lets the user switch
 * between them by postback. AddMenuItems builds one item per view, ticks the view the grid
 * currently shows, and gives each other item a postback command. GetShownView then parses a later
 * postback to find the chosen view, so the command string built in one must match the parsing in
 * the other.
 */
namespace GalreTo.Runtime.SharePoint.WebControls
{
    using System;
    using System.Collections.Generic;
    using System.Security;
    using System.Security.Permissions;
    using System.Web;
    using System.Web.UI;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using GalreTo.Runtime;
    using GalreTo.Runtime.SharePoint.Resources;
    using GalreTo.Runtime.Web.Utilities;

    public class ViewsToolBarMenu : ToolBarMenuButton
    {
        public ViewsToolBarMenu()
        {
        }

        public EntityGridPart EntityGridPart
        {
            get;
            set;
        }

        public override string Text
        {
            get
            {
                return SR.GetString("toolbarViews");
            }
        }

        /// <summary>
        /// Expects command target "__page" and arguments "&lt;this type's FullName&gt;,&lt;view
        /// key&gt;". For "...ViewsToolBarMenu,AllItems" the first comma splits off the name
        /// AllItems, and any later commas stay in the name. A mismatch returns null; only a null
        /// part throws.
        /// </summary>
        public static GalreToViewDescriptor GetShownView(EntityGridPart part)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            if (part.Entity == null)
            {
                return null;
            }

            string target = WebUtilities.GetCommandTarget();
            if (string.Compare(target, "__page", StringComparison.OrdinalIgnoreCase) != 0)
            {
                return null;
            }

            string arguments = WebUtilities.GetCommandArguments();
            if (string.IsNullOrEmpty(arguments))
            {
                return null;
            }

            int pos = arguments.IndexOf(',');
            if (pos < 0)
            {
                return null;
            }

            if (string.Compare(arguments.Substring(0, pos), typeof(ViewsToolBarMenu).FullName, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return null;
            }

            string name = arguments.Substring(pos + 1);
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            return part.Entity.GetView(name);
        }

        private static bool IsSameView(string viewName, GalreToViewDescriptor view)
        {
            // Keys match ignoring case under the current culture, and two null strings also
            // compare as equal.
            if (string.Compare(viewName, view.Key, StringComparison.CurrentCultureIgnoreCase) == 0)
            {
                return true;
            }
            // An empty or null view name counts as the view flagged Default, so a grid with no
            // explicit view name ticks its default view.
            if (string.IsNullOrEmpty(viewName) &&
                (view.Options & ViewOptions.Default) == ViewOptions.Default)
            {
                return true;
            }

            return false;
        }

        protected override void AddMenuItems()
        {
            base.AddMenuItems();
            if (this.EntityGridPart == null || this.EntityGridPart.Entity == null)
            {
                return;
            }

            // The copy lets the sort below reorder views without touching the entity's own
            // collection.
            List<GalreToViewDescriptor> views = new List<GalreToViewDescriptor>(this.EntityGridPart.Entity.EndUserViews);

            // With one view or none there is nothing to switch to, so no items are added.
            if (views.Count > 1)
            {
                views.Sort();
                MenuItemTemplate item;

                foreach (GalreToViewDescriptor view in views)
                {
                    item = new MenuItemTemplate();
                    item.Text = view.EndUserDisplayName;
                    if (IsSameView(EntityGridPart.ViewName, view))
                    {
                        // The current view gets a check mark and no postback command.
                        item.ImageUrl = "/_layouts/images/CHKMRK.GIF";
                    }
                    else
                    {
                        item.ImageUrl = view.EndUserIconUrl;
                        item.ClientOnClickUsingPostBackEvent = "__page," + typeof(ViewsToolBarMenu).FullName + "," + view.Key;
                    }
                    this.MenuTemplateControl.Controls.Add(item);

                }
            }
        }
    }
}
