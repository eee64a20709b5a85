/*
 * Toolbar menu button for an entity grid part that lists the entity's end-user methods plus a
 * "show all pages" item. AddMenuItems builds the items; each clickable item posts back an argument
 * of the form "__page,<this type's full name>,<value>", where the value is either a method key or
 * the part's StorageKey. GetShownMethod and IsShowAllPagesCommand parse that posted argument on
 * the next request to tell which command was chosen. Render relies on _pages having been created
 * by AddMenuItems and hides it when the part's current method is not paged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint.WebControls;
using System.Web.UI;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.Utilities;
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Represents the toolbar methods menu.
    /// </summary>
    public class MethodsToolBarMenu : ToolBarMenuButton
    {
        /// <summary>
        /// The "show all pages" item, created in AddMenuItems and hidden later in Render.
        /// </summary>
        private MenuItemTemplate _pages;

        /// <summary>
        /// Gets or sets the entity grid part.
        /// </summary>
        /// <value>The entity grid part.</value>
        public EntityGridPart EntityGridPart
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <value></value>
        public override string Text
        {
            get
            {
                return GalreTo.Runtime.SharePoint.Resources.SR.GetString("toolbarMethods");
            }
        }

        /// <summary>
        /// Renders this instance.
        /// </summary>
        /// <param name="output">The <see cref="T:System.Web.UI.HtmlTextWriter"/> object that receives the server control content.</param>
        protected override void Render(HtmlTextWriter output)
        {
            if (EntityGridPart != null && EntityGridPart.Entity != null)
            {
                GalreToMethodDescriptor method;
                // An empty MethodName stands for the entity's load-all method, matching how
                // IsSameMethod picks the checked item.
                if (!string.IsNullOrEmpty(EntityGridPart.MethodName))
                {
                    method = EntityGridPart.Entity.GetMethod(EntityGridPart.MethodName);
                }
                else
                {
                    method = EntityGridPart.Entity.LoadAllMethod;
                }
                if (method != null)
                {
                    // Showing all pages has no meaning for a method without the Paged option, so
                    // the item is hidden.
                    if ((method.Options & MethodOptions.Paged) != MethodOptions.Paged)
                    {
                        this._pages.Visible = false;
                    }
                }
            }
            base.Render(output);
        }

        /// <summary>
        /// Determines whether [is show all pages command] [the specified part].
        /// </summary>
        /// <param name="part">The part.</param>
        /// <returns>
        /// 	<c>true</c> if [is show all pages command] [the specified part]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsShowAllPagesCommand(EntityGridPart part)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            string commandTarget = WebUtilities.GetCommandTarget();
            // Only postbacks targeted at "__page" can carry a menu command.
            if (string.Compare(commandTarget, "__page", StringComparison.OrdinalIgnoreCase) != 0)
            {
                return false;
            }

            string arguments = WebUtilities.GetCommandArguments();
            if (string.IsNullOrEmpty(arguments))
            {
                return false;
            }

            // The split is at the first comma; the type's full name has none, so for
            // "GalreTo.Runtime.SharePoint.WebControls.MethodsToolBarMenu,abc" the container is the
            // type name and the rest is "abc".
            int index = arguments.IndexOf(',');
            if (index < 0)
            {
                return false;
            }

            string container = arguments.Substring(0, index);
            // Rejects commands raised by other menus that use the same "__page" target.
            if (string.Compare(container, typeof(MethodsToolBarMenu).FullName, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return false;
            }

            Guid key = ConvertUtilities.ToGuid(arguments.Substring(index + 1));
            // Text that converts to Guid.Empty, such as a posted method key that converts that
            // way, is not a show-all command.
            if (key == Guid.Empty)
            {
                return false;
            }

            // Matches only the grid part whose StorageKey was written into the item in
            // AddMenuItems, so other grids on the page ignore the command.
            return key == part.StorageKey;
        }

        /// <summary>
        /// Gets a method descriptor from toolbar arguments.
        /// </summary>
        /// <param name="part">The part.</param>
        /// <returns></returns>
        public static GalreToMethodDescriptor GetShownMethod(EntityGridPart part)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            if (part.Entity == null)
            {
                return null;
            }

            string commandTarget = WebUtilities.GetCommandTarget();
            if (string.Compare(commandTarget, "__page", StringComparison.OrdinalIgnoreCase) != 0)
            {
                return null;
            }

            string arguments = WebUtilities.GetCommandArguments();
            if (string.IsNullOrEmpty(arguments))
            {
                return null;
            }

            int index = arguments.IndexOf(',');
            if (index < 0)
            {
                return null;
            }

            string container = arguments.Substring(0, index);
            if (string.Compare(container, typeof(MethodsToolBarMenu).FullName, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return null;
            }

            // Everything after the first comma is the method key, so a key that itself contains
            // commas is kept whole.
            string methodKey = arguments.Substring(index + 1);
            if (string.IsNullOrEmpty(methodKey))
            {
                return null;
            }

            return part.Entity.GetMethod(methodKey);
        }

        private static bool IsSameMethod(string methodName, GalreToMethodDescriptor method)
        {
            // The key comparison ignores case.
            if (string.Compare(methodName, method.Key, true) == 0)
            {
                return true;
            }
            // With no method name set, the method carrying the LoadAll option counts as the
            // current one.
            if (string.IsNullOrEmpty(methodName))
            {
                if ((method.Options & MethodOptions.LoadAll) == MethodOptions.LoadAll)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the menu items.
        /// </summary>
        protected override void AddMenuItems()
        {
            base.AddMenuItems();

            if (this.EntityGridPart == null || this.EntityGridPart.Entity == null)
            {
                return;
            }

            int itemsCount = 0;

            // A copy is sorted, so the entity's own EndUserMethods sequence is left as it is.
            List<GalreToMethodDescriptor> list = new List<GalreToMethodDescriptor>(this.EntityGridPart.Entity.EndUserMethods);
            if (list.Count > 1)
            {
                // Counts the methods that would get an item: all of them when the grid uses the
                // query string, otherwise only those with no non-paging parameters. For example,
                // three methods with 0, 2 and 0 such parameters and no query string give 2, so two
                // items are shown.
                int visibleCount = 0;
                foreach (GalreToMethodDescriptor method in list)
                {
                    if (!this.EntityGridPart.UseQueryString)
                    {
                        if (method.NonPagingParametersCount == 0)
                        {
                            visibleCount++;
                        }
                    }
                    else
                    {
                        visibleCount++;
                    }
                }

                // With only one usable method a choice menu adds nothing, so no method items are
                // made.
                if (visibleCount > 1)
                {
                    list.Sort();

                    // methods
                    foreach (GalreToMethodDescriptor method in list)
                    {
                        if (this.EntityGridPart.UseQueryString || method.NonPagingParametersCount <= 0)
                        {
                            MenuItemTemplate item = new MenuItemTemplate();
                            item.Text = method.EndUserDisplayName;

                            // The current method gets a check mark and no postback, so selecting
                            // it does not post again.
                            if (IsSameMethod(this.EntityGridPart.MethodName, method))
                            {
                                item.ImageUrl = "/_layouts/images/CHKMRK.GIF";
                            }
                            else
                            {
                                item.ImageUrl = method.EndUserIconUrl;
                                item.ClientOnClickUsingPostBackEvent = "__page," + typeof(MethodsToolBarMenu).FullName + "," + method.Key;
                            }

                            this.MenuTemplateControl.Controls.Add(item);
                            itemsCount++;
                        }
                    }
                }
            }

            // The separator appears only when method items come before it.
            if (itemsCount > 0)
            {
                // separator
                MenuSeparatorTemplate separator = new MenuSeparatorTemplate();
                this.MenuTemplateControl.Controls.Add(separator);
            }

            // show ALL
            this._pages = new MenuItemTemplate(Resources.SR.GetString("showAllPages"));
            // A check mark marks that paging is already off for this grid.
            if (this.EntityGridPart.NoPaging)
            {
                this._pages.ImageUrl = "/_layouts/images/CHKMRK.GIF";
            }
            // The part's StorageKey is the value IsShowAllPagesCommand later compares against.
            this._pages.ClientOnClickUsingPostBackEvent =  "__page," + typeof(MethodsToolBarMenu).FullName + "," + this.EntityGridPart.StorageKey.ToString();
            this.MenuTemplateControl.Controls.Add(this._pages);
        }
    }
}
