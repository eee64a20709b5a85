/*
 * Shows the tabs of either a whole form or a single zone as a tab strip in a forms designer, with
 * one editable tab page per model Tab plus a trailing "new tab" page. Each real page holds a tree
 * of zone controls built recursively from the zone's splits and laid out from each zone's split
 * ratio. ReloadZones disposes and rebuilds one page's tree, first recording the selected Tab of
 * every tab control under this one and re-applying those selections afterwards. Selecting the
 * trailing page creates a new Tab, and the context menu removes one. The lookup methods search the
 * zone control trees for fields, zones and commands.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Control = System.Windows.Forms.Control;
using System.Drawing;
using GalreTo.Model.UI;
using GalreTo.Modeler.Resources;
using GalreTo.Modeler.Utilities;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Design
{
    public class FormsEditorTabControl : TabControl
    {
        /// <summary>
        /// Margin in pixels kept on every side of child zones by SetZonesSize; it drops to 0 when
        /// Options.Current.HideZoneEditor is set.
        /// </summary>
        internal const int ZoneEditorPad = 4;

        /// <summary>
        /// Assigned only by the zone constructor; while it is non-null, Tabs reads the zone's tabs
        /// instead of the form's.
        /// </summary>
        private FormsEditorZoneControl _zoneControl;
        private IContainer components;

        /// <summary>
        /// Designtime for new zone model.
        /// </summary>
        public FormsEditorTabControl(FormsEditorFormControl formsEditor)
        {
            if (formsEditor == null)
            {
                throw new ArgumentNullException("formsEditor");
            }

            // FormControl must be set before Construct, because LoadTabs reads Tabs, which falls
            // back to FormControl.Form.Tabs when there is no zone control.
            FormControl = formsEditor.FormControl;

            Construct();
        }

        /// <summary>
        /// Designtime.
        /// </summary>
        public FormsEditorTabControl(FormsEditorZoneControl zoneControl)
        {
            if (zoneControl == null)
            {
                throw new ArgumentNullException("zoneControl");
            }

            // Must be assigned before Construct so that Tabs resolves to this zone's tab
            // collection during LoadTabs.
            _zoneControl = zoneControl;
            FormControl = zoneControl.FormControl;

            Construct();
        }

        private void Construct()
        {
            // The image list is assigned before LoadTabs so that the ImageIndex of the trailing
            // "new tab" page refers to it.
            ImageList = SR.FormsEditorImages;

            InitializeComponent();

            Padding = new System.Drawing.Point(0, 0);
            Margin = new Padding(0);

            LoadTabs();

            // One menu item is created here and reused; OnMenuOpening retargets its text and Tag
            // to the tab under the cursor each time the menu opens.
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.ImageList = SR.FormsEditorImages;
            menu.Opening += OnMenuOpening;
            ContextMenuStrip = menu;
            _removeTab = menu.Items.Add("Remove This Tab");
            _removeTab.ImageIndex = FormsEditor.ImageIndexRemoveTab;
            _removeTab.Click += OnRemoveFormTabClick;
        }

        #region Mouse

        /// <summary>
        /// The point is in client coordinates. Returns the first page whose header rectangle
        /// contains it, or null when the point is not over any header.
        /// </summary>
        public TabPage GetTabAt(Point point)
        {
            for (int i = 0; i < TabPages.Count; i++)
            {
                if (GetTabRect(i).Contains(point))
                {
                    return TabPages[i];
                }
            }

            return null;
        }

        /// <summary>
        /// The "new tab" page is recognised only by its ImageIndex, so a real page must not be
        /// given that image index.
        /// </summary>
        public static bool IsNewTabPage(TabPage page)
        {
            if (page == null)
            {
                return false;
            }

            return (page.ImageIndex == FormsEditor.ImageIndexNewTab);
        }

        private ToolStripItem _removeTab;

        private void OnMenuOpening(object sender ,CancelEventArgs e)
        {
            // Cursor.Position is in screen coordinates and is converted so GetTabRect can test it.
            TabPage tabPage = GetTabAt(PointToClient(Cursor.Position));

            if (tabPage == null || IsNewTabPage(tabPage))
            {
                e.Cancel = true;
                return;
            }

            // Removal needs at least two real tabs plus the trailing page, and the first tab can
            // never be removed. With one real tab the page count is 2, so the item is disabled and
            // the menu is cancelled.
            _removeTab.Enabled = (TabPages.Count > 2 && TabPages.IndexOf(tabPage) > 0);
            if (!_removeTab.Enabled)
            {
                e.Cancel = true;
                return;
            }

            _removeTab.Text = "Remove '" + tabPage.Text.ToString(System.Globalization.CultureInfo.CurrentCulture) + "' Tab";
            // The page is stored on the item so the click handler knows which tab to remove.
            _removeTab.Tag = tabPage;
        }

        private void OnRemoveFormTabClick(object sender, EventArgs e)
        {
            // The Tab model is removed from Tabs before the page itself is removed, so the model
            // and the pages stay in step.
            TabPage tabPage = (TabPage)(((ToolStripMenuItem)sender).Tag);
            Tab tab = (Tab)tabPage.Tag;
            Tabs.Remove(tab);
            TabPages.Remove(tabPage);
        }

        #endregion

        #region GetCommandControlAt

        /// <summary>
        /// Takes a screen point and searches only the selected page. The first zone control that
        /// reports a command control wins.
        /// </summary>
        public FormsEditorCommandControl GetCommandControlAt(Point screenPoint)
        {
            if (SelectedTab == null)
            {
                return null;
            }

            foreach (FormsEditorZoneControl zoneControl in FormUtilities.EnumerateChildControls<FormsEditorZoneControl>(SelectedTab))
            {
                FormsEditorCommandControl commandControl = zoneControl.GetCommandControlAt(screenPoint);

                if (commandControl != null)
                {
                    return commandControl;
                }
            }

            return null;
        }

        #endregion

        #region GetTerminalZoneControlAt
        /// <summary>
        /// Same search as GetCommandControlAt, but it asks each top-level zone control for the
        /// deepest zone under the screen point.
        /// </summary>
        public FormsEditorZoneControl GetTerminalZoneControlAt(Point screenPoint)
        {
            if (SelectedTab == null)
            {
                return null;
            }

            foreach (FormsEditorZoneControl zoneControl in FormUtilities.EnumerateChildControls<FormsEditorZoneControl>(SelectedTab))
            {
                FormsEditorZoneControl targetZoneControl = zoneControl.GetTerminalZoneControlAt(screenPoint);

                if (targetZoneControl != null)
                {
                    return targetZoneControl;
                }
            }

            return null;
        }
        #endregion

        #region FindFieldControl & FindZoneControl

        /// <summary>
        /// Unlike the point lookups, this searches every page, not just the selected one. It
        /// returns null for a null field or when no zone control owns the field.
        /// </summary>
        public FormsEditorFieldControl FindFieldControl(Field field)
        {
            if (field == null)
            {
                return null;
            }

            foreach (TabPage tabPage in this.TabPages)
            {
                foreach (FormsEditorZoneControl zoneControl in FormUtilities.EnumerateChildControls<FormsEditorZoneControl>(tabPage))
                {
                    FormsEditorFieldControl fieldControl = zoneControl.FindFieldControl(field);
                    if (fieldControl != null)
                    {
                        return fieldControl;
                    }
                }
            }

            return null;
        }

        public FormsEditorZoneControl FindZoneControl(Zone zone)
        {
            if (zone == null)
            {
                return null;
            }

            foreach (TabPage tabPage in this.TabPages)
            {
                foreach (FormsEditorZoneControl zoneControl in FormUtilities.EnumerateChildControls<FormsEditorZoneControl>(tabPage))
                {
                    // The top-level zone control is checked itself before its descendants are
                    // searched.
                    if (zoneControl.Zone == zone)
                    {
                        return zoneControl;
                    }

                    FormsEditorZoneControl fieldControl = zoneControl.FindZoneControl(zone);

                    if (fieldControl != null)
                    {
                        return fieldControl;
                    }
                }
            }

            return null;
        }

        #endregion

        public FormsEditorControl FormControl { get; private set; }

        #region ChangeZoneMarginMode &  ChangeZoneNameMode
        ///<summary>
        /// Should we hide the area around a zone
        /// </summary>
        /// <param name="hide">True to hide the area around a zone</param>
        public void ChangeZoneMarginMode(bool hide)
        {
            // The option is global, but only the selected page is rebuilt here. Other pages pick
            // up the change when selecting them triggers OnSelectedIndexChanged.
            Options.Current.HideZoneEditor = hide;
            this.ReloadZones(this.SelectedTab, null);
        }

        ///<summary>
        /// Should we hide the zone names
        /// </summary>
        /// <param name="hide">True to hide the zone names</param>

        public void ChangeZoneNameMode(bool hide)
        {
            Options.Current.HideZoneNames = hide;
            this.ReloadZones(this.SelectedTab, null);
        }

        #endregion

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            if (this.SelectedTab != null)
            {
                // Focusing the strip makes the selected page's Tab the selected object in the form
                // editor.
                FormControl.SelectedObject = this.SelectedTab.Tag;
            }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);

            // Every selection change rebuilds the zone tree of the newly selected page.
            this.ReloadZones(this.SelectedTab, null);
        }

        protected override void OnSelected(TabControlEventArgs e)
        {
            base.OnSelected(e);

            // on ajoute une nouvelle page
            if (IsNewTabPage(e.TabPage) && TabPages.Count > 1)
            {
                this.AddNewPage();
                return;
            }

            FormControl.SelectedObject = e.TabPage.Tag;
        }

        private TabCollection Tabs
        {
            get
            {
                if (_zoneControl != null)
                {
                    return _zoneControl.Zone.Tabs;
                }
                return FormControl.Form.Tabs;
            }
        }

        internal void ForceResize()
        {
            ItemSize = ItemSize;
        }

        private void RemovePage(TabPage page)
        {
        }

        private void LoadTabs()
        {
            // Pages follow the order of Tabs, each tagged with its Tab; the "new tab" page is
            // appended last.
            this.TabPages.Clear();

            foreach (Tab tab in Tabs)
            {
                TabPage page = new TabPage(tab.Name);
                page.Tag = tab;

                this.TabPages.Add(page);
                ReloadZones(page, null);
            }

            AddNewPageTab();
        }

        private void AddNewPageTab()
        {
            // This page gets no Tag and no text, so ReloadZones leaves it empty and IsNewTabPage
            // identifies it by image.
            TabPage page = new TabPage();
            page.ToolTipText = "Add New Tab";
            page.ImageIndex = FormsEditor.ImageIndexNewTab;
            this.TabPages.Add(page);
        }

        private void AddNewPage()
        {
            // The trailing page is removed first so the count and the names cover real tabs only.
            // For example, with "Tab 1", "Tab 2" and the trailing page, the count becomes 2 and
            // the proposed name is "Tab 3", which GetUniqueName then checks against the existing
            // names, ignoring case.
            this.TabPages.RemoveAt(TabPages.Count - 1);
            string name = "Tab " + (TabPages.Count + 1);
            List<string> names = new List<string>();

            foreach (TabPage page in TabPages)
            {
                names.Add(page.Text);
            }

            name = ConvertUtilities.GetUniqueName(names, name, StringComparison.OrdinalIgnoreCase);

            Tab tab = new Tab();
            tab.Name = name;
            // The model Tab is added before its page is created so the page's Tag refers to a Tab
            // already in the collection.
            Tabs.Add(tab);

            TabPage tabPage = new TabPage(tab.Name);
            tabPage.Tag = tab;
            this.TabPages.Add(tabPage);

            ReloadZones(tabPage, null);

            // The "new tab" page is re-appended so it stays last.
            AddNewPageTab();

            this.SelectedTab = tabPage;
        }

        internal void ReloadZones(TabPage page, Zone focusOnZone)
        {
            if(page == null)
            {
                return;
            }

            // Selections are captured from the whole control tree before this page's controls are
            // disposed, so nested tab controls inside the page get their selected tab back after
            // the rebuild.
            List<Tab> selectedTabs = GetSelectedTabs();
                
            // The controls are copied to an array first because Clear empties the collection that
            // would otherwise be enumerated during Dispose.
            Control[] oldControls = page.Controls.Cast<Control>().ToArray();
            page.Controls.Clear();
            foreach (Control oldControl in oldControls)
            {
                oldControl.Dispose();
            }

            // The untagged "new tab" page stops here, so it is left empty.
            if (page.Tag == null)
            {
                return;
            }

            Zone zone = ((Tab)page.Tag).Zone;
            // The root zone control fills the page; ReloadZones below adds its split children
            // recursively.
            FormsEditorZoneControl zoneControl = new FormsEditorZoneControl(this, zone);
            zoneControl.Dock = DockStyle.Fill;
            page.Controls.Add(zoneControl);

            ReloadZones(this, zoneControl, zone);

            ApplySelectedTabs(this, selectedTabs);

            if (focusOnZone != null)
            {
                // Searches all pages for the zone to focus; nothing happens if it is not found.
                Control FindFormsEditorZoneControl = FindZoneControl(focusOnZone);

                if (FindFormsEditorZoneControl != null)
                {
                    FindFormsEditorZoneControl.Focus();
                }
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);

            TabPage tabPage = SelectedTab;

            // Layout is only recomputed for a tagged selected page; the 'as' cast below yields
            // null for anything else, and SetZonesSize ignores null.
            if (tabPage == null || tabPage.Tag == null || Controls.Count == 0)
            {
                return;
            }

            FormsEditorZoneControl zoneControl = tabPage.Controls[0] as FormsEditorZoneControl;

            SetZonesSize(zoneControl);
        }

        private List<Tab> GetSelectedTabs()
        {
            List<Tab> list = new List<Tab>();
            AddSelectedTabs(this, list);
            return list;
        }

        /// <summary>
        /// Walks depth-first from the given control and collects the Tag of the selected page of
        /// each TabControl found, including this one. Untagged pages are skipped, so the list never
        /// holds null.
        /// </summary>
        private static void AddSelectedTabs(Control control, List<Tab> list)
        {
            TabControl tabControl = control as TabControl;

            if (tabControl != null && tabControl.SelectedTab != null)
            {
                Tab tab = tabControl.SelectedTab.Tag as Tab;

                if (tab != null)
                {
                    list.Add(tab);
                }
            }

            foreach (Control child in control.Controls)
            {
                AddSelectedTabs(child, list);
            }            
        }

        private static void ApplySelectedTabs(Control control, List<Tab> list)
        {
            TabControl tabControl = control as TabControl;

            if (tabControl != null)
            {
                foreach (TabPage tabPage in tabControl.TabPages)
                {
                    Tab tab = tabPage.Tag as Tab;

                    // Because the list has no nulls, untagged pages never match. In each tab
                    // control, the first page whose Tab appears in the list is selected.
                    if (list.IndexOf(tab) >= 0)
                    {
                        tabControl.SelectedTab = tabPage;
                        break;
                    }
                }
            }

            foreach (Control child in control.Controls)
            {
                ApplySelectedTabs(child, list);
            }
        }

        /// <summary>
        /// Converts the zone's percentage split to a fraction clamped to [0, 1]. For example, 30
        /// gives 0.3, -5 gives 0 and 150 gives 1.
        /// </summary>
        internal static double GetZoneSplitRatio(Zone zone)
        {
            double ratio = zone.SplitRatio;

            if (ratio < 0)
            {
                return 0;
            }

            if (ratio > 100)
            {
                return 1;
            }

            return ratio / 100;
        }

        private static void SetZonesSize(FormsEditorZoneControl zone0)
        {
            if (zone0 == null)
            {
                return;
            }

            // Recursion stops at zones that lack either child control.
            FormsEditorZoneControl zone1 = zone0.Zone1Control;
            FormsEditorZoneControl zone2 = zone0.Zone2Control;

            if (zone1 == null || zone2 == null)
            {
                return;
            }

            SetZonesSize(zone1, zone2, zone0, zone0.Zone);
        }

        private static void SetZonesSize(FormsEditorZoneControl zone1, FormsEditorZoneControl zone2, Control parent, Zone zone)
        {
            // Example, vertical: a parent of 200x100 with pad 4, name height 13 and ratio 0.3
            // places zone1 at (4,17) with size 52x79 and zone2 at (64,17) with size 132x79.
            // Horizontal splits use the height in the same way.
            int pad = Options.Current.HideZoneEditor ? 0 : ZoneEditorPad;
            int nameSize = FormsEditorZoneControl.HideZoneName(zone) ? 0 : parent.Font.Height;
            double ratio = GetZoneSplitRatio(zone);

            if (zone.Split == ZoneSplit.Vertical)
            {
                zone1.Location = new System.Drawing.Point(pad, pad + nameSize);
                zone1.Size = new System.Drawing.Size((int)(parent.Width * ratio - 2 * pad),
                    parent.Height - 2 * pad - nameSize);

                zone2.Location = new System.Drawing.Point((int)(pad + parent.Width * ratio), pad + nameSize);
                zone2.Size = new System.Drawing.Size(parent.Width - zone2.Location.X - pad, parent.Height - 2 * pad - nameSize);
            }
            else
            {
                zone1.Location = new System.Drawing.Point(pad, pad + nameSize);
                zone1.Size = new System.Drawing.Size((parent.Width - 2 * pad),
                    (int)(parent.Height * ratio - 2 * pad) - nameSize);

                zone2.Location = new System.Drawing.Point(pad, (int)(pad + parent.Height * ratio));
                zone2.Size = new System.Drawing.Size(parent.Width - 2 * pad, parent.Height - zone2.Location.Y - pad);
            }

            // Grandchildren are laid out after their parents are sized, because each child's
            // rectangle is derived from its parent's Width and Height.
            SetZonesSize(zone1);
            SetZonesSize(zone2);
        }

        /// <summary>
        /// Builds the child zone controls of each split zone depth-first; a zone with Split None is
        /// a leaf and ends the recursion.
        /// </summary>
        private static void ReloadZones(FormsEditorTabControl tabControl, FormsEditorZoneControl parent, Zone zone)
        {
            if (zone.Split == ZoneSplit.None)
            {
                return;
            }

            FormsEditorZoneControl zone1 = new FormsEditorZoneControl(tabControl, zone.Zone1);
            parent.Controls.Add(zone1);

            FormsEditorZoneControl zone2 = new FormsEditorZoneControl(tabControl, zone.Zone2);
            parent.Controls.Add(zone2);

            // Children are added to the parent and sized before recursing, so their own children
            // are laid out against the final dimensions.
            SetZonesSize(zone1, zone2, parent, zone);

            ReloadZones(tabControl, zone1, zone1.Zone);
            ReloadZones(tabControl, zone2, zone2.Zone);
        }

        protected override void Dispose(bool disposing)
        {
            // Only the component container is disposed here; the base class handles the tab pages
            // and their controls.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
