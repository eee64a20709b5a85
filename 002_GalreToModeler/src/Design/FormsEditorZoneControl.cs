namespace GalreTo.Modeler.Design
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Collections.Generic;

    using System.Windows.Forms;

    using Control = System.Windows.Forms.Control;

    using Message = System.Windows.Forms.Message;
    using System.Xml;

    using GalreTo.Model;
    using GalreTo.Model.UI;
    using GalreTo.Model.Common.Design;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Model.Design;
    using GalreTo.Modeler.Resources;
    using GalreTo.Modeler.Utilities;

    /// <summary>
    /// Represents a zone editor.
    /// </summary>
    public class FormsEditorZoneControl : System.Windows.Forms.Control
    {
		/// <summary>
		/// Proxy object that FormsEditorControl.SelectedObject receives when a zone gets focus. It
		/// copies the zone's split, ratio, name and tab flag into private fields, and every setter
		/// writes all of them back together through OnPropertyChanged.
		/// </summary>
		internal class ZoneObject : IClassNameObject, IComponentNameObject, INodeDesigner, IXmlElementOwner
		{
			ZoneSplit _split;
			double _splitRatio;
			string _className;
			string _name;
			bool _useTabs;

			/// <summary>
			/// The class name passed here becomes IClassNameObject.ClassName, so
			/// GetSelectableObjects can label related zones as "Parent Zone", "Child Zone 1" and so
			/// on instead of the zone's type name.
			/// </summary>
			internal ZoneObject(FormsEditorZoneControl zoneControl, string className)
				: this(zoneControl)
			{
				_className = className;
			}

			/// <summary>
			/// Initializes a new instance of the <see cref="ZoneObject"/> class.
			/// </summary>
			/// <param name="zoneControl">Tab zone control.</param>
			public ZoneObject(FormsEditorZoneControl zoneControl)
			{
				// Values are read once here. Later changes made directly on the Zone are not seen
				// by this proxy until a new one is built, which OnGotFocus does each time.
				this.ZoneControl = zoneControl;
				_split = this.ZoneControl.Zone.Split;
				_splitRatio = this.ZoneControl.Zone.SplitRatio;
				_name = this.ZoneControl.Zone.Name;
				_useTabs = this.ZoneControl.Zone.UseTabs;
			}

			public override string ToString()
			{
				return "ZoneObject:" + this.ZoneControl.Zone;
			}

			internal FormsEditorZoneControl ZoneControl { get; private set; }

			/// <summary>
			/// Gets or sets the zone split orientation.
			/// </summary>
			[Description("Defines the zone split orientation.")]
			[ModelLevel(ModelLevel.Major)]
			[Category("Zone")]
			[DefaultValue(ZoneSplit.None)]
			[DisplayName("Split Orientation")]
			public virtual ZoneSplit SplitOrientation
			{
				get { return _split; }
				set
				{
					// Assigning the current value returns early, so no reload happens.
					if (value == _split)
						return;

					// While the zone shows a child tab control, the split cannot change. Assigning
					// the current value is still allowed because the equality check above runs
					// first.
					if (this.ZoneControl.ChildTabControl != null)
						throw new ArgumentException("Split orientation cannot be changed if tabs are shown", "value");

					_split = value;

					this.OnPropertyChanged("SplitOrientation");
				}
			}

			/// <summary>
			/// Gets or sets the zone split ratio.
			/// </summary>
			[Description("Defines the zone split ratio.")]
			[ModelLevel(ModelLevel.Major)]
			[Category("Zone")]
			[DefaultValue(50)]
			[DisplayName("Split Ratio")]
			public virtual double SplitRatio
			{
				get { return _splitRatio; }
				set
				{
					// SplitRatio here is a percentage (50 means half), unlike the 0–1 fraction
					// that the outer control's private SplitRatio property computes from the
					// mouse.
					if (value == _splitRatio)
						return;

					// An unsplit zone has no ratio to edit, so any new value throws rather than
					// being stored.
					if (_split == ZoneSplit.None)
						throw new ArgumentException("The zone has no split defined.");

					// The check allows 0 and 100 themselves; anything outside that range throws
					// before the field changes.
					if ((value < 0) || (value > 100))
						throw new ArgumentException("Value needs to be greater than 0 and lower than 100", "value");

					_splitRatio = value;

					this.OnPropertyChanged("SplitRatio");
				}
			}

			/// <summary>
			/// Gets or sets the zone name.
			/// </summary>
			[Description("Defines the zone name.")]
			[ModelLevel(ModelLevel.Major)]
			[Category("Zone")]
			[DefaultValue(null)]
			[DisplayName("Name")]
			public virtual string Name
			{
				get { return _name; }
				set
				{
					if (value == _name)
						return;

					_name = value;

					this.OnPropertyChanged("Name");
				}
			}

			/// <summary>
			/// Gets or sets a value that indicates whether to use tabs for this zone.
			/// </summary>
			[Description("Determines if the zone uses tabs.")]
			[ModelLevel(ModelLevel.Major)]
			[Category("Zone")]
			[DefaultValue(false)]
			[DisplayName("Show Zone Tabs")]
			public virtual bool UseTabs
			{
				get { return _useTabs; }
				set
				{
					if (value == _useTabs)
						return;

					_useTabs = value;

					this.OnPropertyChanged("UseTabs");
				}
			}

			/// <summary>
			/// The name, tab setting and split are pushed back to the zone together regardless of
			/// which property changed. ChangeSplit then reloads the zones.
			/// </summary>
			private void OnPropertyChanged(string name)
			{
				// The property name is not used: name, tab flag, split and ratio are all written
				// back, and ChangeSplit then makes the parent tab control rebuild the page's
				// zones.
				this.ZoneControl.Zone.Name = _name;
				this.ZoneControl.Zone.UseTabs = _useTabs;
				this.ZoneControl.ChangeSplit(_split, _splitRatio);
			}

			string IClassNameObject.ClassName
			{
				get
				{
					// Set only by the internal constructor, which GetSelectableObjects uses to
					// label related zones.
					if (_className != null)
						return _className;

					return this.ZoneControl.Zone.GetType().Name;
				}
			}

			string IComponentNameObject.ComponentName
			{
				get { return this.ZoneControl.Zone.Name; }
			}

			Node INodeDesigner.Node
			{
				get { return this.ZoneControl.Zone; }
			}

			/// <summary>
			/// Exposes the zone's single XML element to callers that work on IXmlElementOwner.
			/// </summary>
			XmlElement[] IXmlElementOwner.Elements
			{
				get { return new XmlElement[] { this.ZoneControl.Zone.Element }; }
			}

			/// <summary>
			/// Lazily yields, in this order: the tab that holds the zone, then proxies for the
			/// parent, sibling and two child zone controls. Each item is skipped when absent, so a
			/// root terminal zone outside any tab yields nothing.
			/// </summary>
			internal IEnumerable<object> GetSelectableObjects()
			{
				Tab tab = this.ZoneControl.Zone.ParentTab;

				if (tab != null)
					yield return tab;

				FormsEditorZoneControl ctl = this.ZoneControl.ParentZoneControl;

				if (ctl != null)
					yield return new ZoneObject(ctl, "Parent Zone");

				ctl = this.ZoneControl.SiblingZoneControl;

				if (ctl != null)
					yield return new ZoneObject(ctl, "Sibling Zone");

				ctl = this.ZoneControl.Zone1Control;

				if (ctl != null)
					yield return new ZoneObject(ctl, "Child Zone 1");

				ctl = this.ZoneControl.Zone2Control;

				if (ctl != null)
					yield return new ZoneObject(ctl, "Child Zone 2");
			}
		}

		/// <summary>
		/// Gap in pixels between columns and around the column area, used by GetColumnRectange and
		/// SetCommandsControlSize.
		/// </summary>
		private const int columnPad = 8;

		private static Pen _pen = new Pen(SystemColors.WindowFrame, 1);
		private static Brush _brush = new SolidBrush(Color.Black);
		private static Pen _columnPen = new Pen(Color.LightBlue, 1);

		private SplitterControl _splitterControl;
		private FormsEditorCommandsControl _commandsControl;
		/// <summary>
		/// Orientation of the new split offered while the mouse hovers within 10 px of an edge of
		/// an unsplit zone. None when nothing is offered.
		/// </summary>
		private ZoneSplit _splitter = ZoneSplit.None;
		/// <summary>
		/// Orientation of an existing split that is being dragged between OnMouseDown and
		/// OnMouseUp. None when no drag is in progress.
		/// </summary>
		private ZoneSplit _movingSplitter = ZoneSplit.None;
		private SplitterRatioControl _splitRatioControl;
		/// <summary>
		/// Last ratio seen during a drag. OnMouseMove compares against it so the control repaints
		/// only when the ratio actually changes.
		/// </summary>
		private double _movingSplitRatio;

		#region SplitterRatioControl

		/// <summary>
		/// Small label that shows the ratio the splitter would produce. It keeps itself in the
		/// bottom-right corner of its parent zone control.
		/// </summary>
		class SplitterRatioControl : System.Windows.Forms.Label
		{
			private static Brush _brush = new SolidBrush(Color.White);

			static SplitterRatioControl()
			{
				FormsEditorZoneControl._pen = new Pen(Color.Black, 1);
			}

			public SplitterRatioControl()
			{
				this.AutoSize = true;
				this.Margin = new System.Windows.Forms.Padding(0);
				this.Padding = new System.Windows.Forms.Padding(0);
				this.TextAlign = ContentAlignment.MiddleCenter;
			}


			/// <summary>
			/// Paints a white rounded rectangle with a 5 px radius behind the text. The width and
			/// height are reduced by one so the outline stays inside the client area.
			/// </summary>
			protected override void OnPaintBackground(PaintEventArgs e)
			{
				base.OnPaintBackground(e);
				Rectangle rect = this.ClientRectangle;
				rect = new Rectangle(rect.Location, new Size(rect.Size.Width - 1, rect.Size.Height - 1));
				FormUtilities.FillRoundedRectangle(e.Graphics, rect, _brush, 5, FormsEditorZoneControl._pen);

			}

			/// <summary>
			/// AutoSize resizes the label whenever SplitterControl.UpdateLocation changes its text.
			/// Re-anchoring here keeps its bottom-right corner flush with the parent's, whatever
			/// the text width.
			/// </summary>
			protected override void OnSizeChanged(EventArgs e)
			{
				base.OnSizeChanged(e);
				this.Location = new Point(this.Parent.Width - this.Width, this.Parent.Height - this.Height);
			}
		}
		#endregion



		#region SplitterControl

		/// <summary>
		/// Thin dotted bar that follows the cursor across an unsplit zone to preview where a new
		/// split would go.
		/// </summary>
		class SplitterControl : Control
		{
			/// <summary>
			/// Thickness in pixels of the preview bar across the split direction.
			/// </summary>
			const int splitterSize = 4;
			FormsEditorZoneControl _zoneControl;

			public SplitterRatioControl RatioControl;

			/// <summary>
			/// WM_NCHITTEST is answered with -1 (HTTRANSPARENT), so the bar never takes the mouse.
			/// Moves and clicks over it reach the zone control underneath, which keeps tracking the
			/// edge hover and can start the split.
			/// </summary>
			protected override void DefWndProc(ref Message m)
			{
				if (m.Msg == TreeViewListNativeMethods.WM_NCHITTEST)
				{
					m.Result = new IntPtr(-1);
					return;
				}
				base.DefWndProc(ref m);

			}

			public SplitterControl(FormsEditorZoneControl zoneControl)
			{
				_zoneControl = zoneControl;

				// A horizontal split spans the full zone width at 4 px high; a vertical one spans
				// the full height at 4 px wide. The size is fixed at creation, and a new bar is
				// created each time Splitter changes.
				if (_zoneControl.Splitter == ZoneSplit.Horizontal)
					this.Size = new Size(_zoneControl.Width, splitterSize);
				else
					this.Size = new Size(splitterSize, _zoneControl.Height);

				this.UpdateLocation();
			}

			public void UpdateLocation()
			{
				// Uses the live cursor position rather than event coordinates, so the method can
				// be called from any mouse handler after Splitter has been set.
				Point pos = Cursor.Position;
				Point localPos = _zoneControl.PointToClient(pos);

				if (_zoneControl.Splitter == ZoneSplit.Horizontal)
					this.Location = new Point(0, localPos.Y);
				else
					this.Location = new Point(localPos.X, 0);

				if (this.RatioControl != null)
				{
					// The ratio label is hidden while the cursor is within 2 px of it, so it never
					// covers the point being aimed at.
					Rectangle visibleRect = this.RatioControl.ClientRectangle;
					visibleRect.Inflate(2, 2);

					this.RatioControl.Visible = !visibleRect.Contains(this.RatioControl.PointToClient(pos));
					// The "%" custom format multiplies by 100, so a ratio of 0.37 displays as
					// "37.00%".
					this.RatioControl.Text = _zoneControl.SplitRatio.ToString("00.00%");
				}
			}

			protected override void OnPaint(PaintEventArgs e)
			{
				ControlPaint.DrawFocusRectangle(e.Graphics, this.ClientRectangle);
			}
		}

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="FormsEditorZoneControl"/> class.
		/// </summary>
		/// <param name="tabControl">Parent tab control.</param>
		/// <param name="zone">The GalreTo Entities zone model associated with this control.</param>
		public FormsEditorZoneControl(FormsEditorTabControl tabControl, Zone zone)
		{
			// Both arguments are required. FormControl and every menu action go through
			// ParentTabControl, and all drawing and layout read Zone.
			if (tabControl == null)
				throw new ArgumentNullException("tabControl");

			if (zone == null)
				throw new ArgumentNullException("zone");

			this.ParentTabControl = tabControl;
			this.Zone = zone;
			InitializeComponent();
			this.contextMenuStrip.ImageList = SR.FormsEditorImages;
			// Menu captions are chosen from the current global options. The Collapse and Hide Zone
			// Names handlers later toggle by checking whether the caption contains "Hide", so the
			// caption doubles as the state.
			if (Options.Current.HideZoneEditor)
			{
				this.toolStripMenuItemCollapse.Text = "Show Zones Editor";
			}
			else
			{
				this.toolStripMenuItemCollapse.Text = "Hide Zones Editor";
			}
			if (Options.Current.HideZoneNames)
			{
				this.toolStripMenuItemHideZoneNames.Text = "Show Zones Names";
			}
			else
			{
				this.toolStripMenuItemHideZoneNames.Text = "Hide Zones Names";
			}

			// Click handlers are wired here rather than in InitializeComponent. Only the menu's
			// Opening handler is attached by the designer code.
			this.toolStripMenuItemCollapse.ImageIndex = FormsEditor.ImageIndexCollapseZones;
			this.toolStripMenuItemCollapse.Click += this.OnToolStripMenuItemCollapse_Click;
			this.toolStripMenuItemSplitH.ImageIndex = FormsEditor.ImageIndexSplitH;
			this.toolStripMenuItemSplitH.Click += this.OnToolStripMenuItemSplitH_Click;
			this.toolStripMenuItemSplitV.ImageIndex = FormsEditor.ImageIndexSplitV;
			this.toolStripMenuItemSplitV.Click += this.OnToolStripMenuItemSplitV_Click;
			this.toolStripMenuItemMergeParent.ImageIndex = FormsEditor.ImageIndexMergeParent;
			this.toolStripMenuItemMergeParent.Click += this.OnToolStripMenuItemMergeParent_Click;
			this.toolStripMenuItemShowZoneTab.ImageIndex = FormsEditor.ImageIndexAddTab;
			this.toolStripMenuItemShowZoneTab.Click += this.OnToolStripMenuItemShowZoneTab_Click;
			this.toolStripMenuItemAddColumn.ImageIndex = FormsEditor.ImageIndexAddColumn;
			this.toolStripMenuItemAddColumn.Click += this.OnToolStripMenuItemAddColumn_Click;
			this.toolStripMenuItemRemoveColumn.ImageIndex = FormsEditor.ImageIndexRemoveColumn;
			this.toolStripMenuItemRemoveColumn.Click += this.OnToolStripMenuItemRemoveColumn_Click;
			this.toolStripMenuItemHideZoneNames.ImageIndex = FormsEditor.ImageIndexZoneNames;
			this.toolStripMenuItemHideZoneNames.Click += this.OnToolStripMenuItemHideZoneNames_Click;
			this.toolStripMenuItemAddCommand.ImageIndex = FormsEditor.ImageIndexAddCommand;
			this.toolStripMenuItemAddCommand.Click += this.OnToolStripMenuItemAddCommand_Click;
			this.toolStripMenuItemAddZoneCommand.ImageIndex = FormsEditor.ImageIndexAddZoneCommand;
			this.toolStripMenuItemAddZoneCommand.Click += this.OnToolStripMenuItemAddZoneCommand_Click;
			this.toolStripMenuItemRemoveCommand.ImageIndex = FormsEditor.ImageIndexRemoveCommand;
			this.toolStripMenuItemRemoveCommand.Click += this.OnToolStripMenuItemRemoveCommand_Click;
			this.toolStripMenuItemRemoveField.ImageIndex = FormsEditor.ImageIndexRemoveField;
			this.toolStripMenuItemRemoveField.Click += this.OnToolStripMenuItemRemoveField_Click;
			this.toolStripMenuItemRemoveAllFields.ImageIndex = FormsEditor.ImageIndexRemoveAllFields;
			this.toolStripMenuItemRemoveAllFields.Click += this.OnToolStripMenuItemRemoveAllFields_Click;
    

			// A tab control is created only for unsplit zones that use tabs. It fills the zone,
			// and LoadColumns below then does nothing for it unless the zone is terminal.
			if (this.Zone.UseTabs && (this.Zone.Split == ZoneSplit.None))
				AddChildTabControl();

			this.BackColor = Color.White;
			this.LoadColumns();
		}

		/// <summary>
		/// Rebuilds the commands strip from Zone.Commands. With no commands the control is dropped
		/// and left null, which GetColumnRectange relies on to use the full height.
		/// </summary>
		internal void ReloadCommands()
		{
			if (_commandsControl != null)
				this.Controls.Remove(_commandsControl);

			_commandsControl = null;

			if (this.Zone.Commands.Count == 0)
				return;

			// The strip is sized and placed before it is added, so it appears at the bottom-right
			// on its first layout.
			_commandsControl = new FormsEditorCommandsControl(this.FormControl, this.Zone);
			this.SetCommandsControlSize();
			this.Controls.Add(_commandsControl);
		}

		/// <summary>
		/// Searches this zone's commands first, then recurses into child zone 1 and child zone 2,
		/// returning the first command control under the screen point or null.
		/// </summary>
		public FormsEditorCommandControl GetCommandControlAt(Point screenPoint)
		{
			if (_commandsControl != null)
			{
				FormsEditorCommandControl ctlCmd = _commandsControl.GetCommandControlAt(screenPoint);

				if (ctlCmd != null)
					return ctlCmd;
			}

			if (this.Zone1Control != null)
			{
				FormsEditorCommandControl ctlCmd = this.Zone1Control.GetCommandControlAt(screenPoint);

				if (ctlCmd != null)
					return ctlCmd;
			}

			if (this.Zone2Control != null)
			{
				FormsEditorCommandControl ctlCmd = this.Zone2Control.GetCommandControlAt(screenPoint);

				if (ctlCmd != null)
					return ctlCmd;
			}

			return null;
		}

		/// <summary>
		/// The new tab control is docked to fill the zone and is given this zone control as its
		/// owner.
		/// </summary>
		private void AddChildTabControl()
		{
			this.ChildTabControl = new FormsEditorTabControl(this);
			this.ChildTabControl.Dock = DockStyle.Fill;
			this.Controls.Add(this.ChildTabControl);
		}

		#region size maintenance

		private void SetCommandsControlSize()
		{
			if (_commandsControl == null)
				return;

			// This call's result is discarded; the commands strip is positioned from its preferred
			// size below.
			this.GetColumnRectange(0);

			// Width is capped at the zone width less 16 px of margins, and height is left
			// unbounded so the strip can wrap onto more rows.
			_commandsControl.MaximumSize = new Size(this.Width - 16 /* margins */, int.MaxValue);

			Size size = _commandsControl.GetPreferredSize(_commandsControl.MaximumSize);

			// Anchors the strip to the bottom-right corner inside the column padding. For example,
			// a 351×294 zone and a 120×30 strip give a location of (223, 256).
			_commandsControl.Location = new Point(this.Width - columnPad - size.Width, this.Height - columnPad - size.Height);
		}

		/// <summary>
		/// Only terminal zones hold columns; split or tabbed parents return without touching their
		/// children.
		/// </summary>
		private void LoadColumns()
		{
			if (!this.Zone.IsTerminal)
				return;

			// Existing column and command controls are removed before rebuilding. ReloadCommands
			// must run before the columns are placed because GetColumnRectange measures the
			// commands strip to find the column height.
			FormUtilities.RemoveControlsOfType(this, new Type[] { typeof(FormsEditorColumnControl) });
			FormUtilities.RemoveControlsOfType(this, new Type[] { typeof(FormsEditorCommandsControl) });
			this.ReloadCommands();

			foreach (Column column in this.Zone.Columns)
			{
				FormsEditorColumnControl ctl = new FormsEditorColumnControl(this, column);
				Rectangle rect = this.GetColumnRectange(column.Index);
				ctl.Location = rect.Location;
				ctl.Size = rect.Size;
				this.Controls.Add(ctl);
			}
		}

		/// <summary>
		/// Re-applies column rectangles, the commands strip position and the child tab control size
		/// after a resize. Layout is suspended while doing so to avoid intermediate layouts.
		/// </summary>
		internal void UpdateSizes()
		{
			this.SuspendLayout();
			foreach (FormsEditorColumnControl ctl in FormUtilities.EnumerateChildControls<FormsEditorColumnControl>(this))
			{
				Rectangle rect = this.GetColumnRectange(ctl.Column.Index);
				ctl.Location = rect.Location;
				ctl.Size = rect.Size;
			}

			this.SetCommandsControlSize();

			if (this.ChildTabControl != null)
				this.ChildTabControl.ForceResize();

			this.ResumeLayout();
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			this.UpdateSizes();
		}

		#endregion

		/// <summary>
		/// Passes this zone so the new command belongs to it. The Add Form Command handler below
		/// passes null instead.
		/// </summary>
		private void OnToolStripMenuItemAddZoneCommand_Click(object sender, EventArgs e)
		{
			this.FormControl.AddCommand(this);
		}

		private void OnToolStripMenuItemAddCommand_Click(object sender, EventArgs e)
		{
			this.FormControl.AddCommand(null);
		}

		private void OnToolStripMenuItemRemoveCommand_Click(object sender, EventArgs e)
		{
			// The command was stored in the item's Tag by contextMenuStrip_Opening when the menu
			// opened.
			Command cmd = (Command)((ToolStripMenuItem)sender).Tag;
			this.FormControl.RemoveCommand(cmd);
		}

		private void OnToolStripMenuItemRemoveField_Click(object sender, EventArgs e)
		{
			// The column control is looked up before the field is removed from the model, and then
			// it reloads its field controls from the updated column.
			Field field = (Field)((ToolStripMenuItem)sender).Tag;
			Column column = field.Column;
			FormsEditorColumnControl ctl = this.FindColumnControl(column);
			column.Fields.Remove(field);
			ctl.ReloadColumns();
		}

		private void OnToolStripMenuItemRemoveAllFields_Click(object sender, EventArgs e)
		{
			Column column = (Column)((ToolStripMenuItem)sender).Tag;
			FormsEditorColumnControl ctl = this.FindColumnControl(column);
			column.Fields.Clear();
			ctl.ReloadColumns();
		}

		private void OnToolStripMenuItemHideZoneNames_Click(object sender, EventArgs e)
		{
			// The caption doubles as the current state. The new mode is applied through the form's
			// tabs control so every zone is affected, not only this one.
			if (this.toolStripMenuItemHideZoneNames.Text.Contains("Hide"))
			{
				this.toolStripMenuItemHideZoneNames.Text = "Show Zones Names";
				this.FormControl.FormControl.TabsControl.ChangeZoneNameMode(true);
			}
			else
			{
				this.toolStripMenuItemHideZoneNames.Text = "Hide Zones Names";
				this.FormControl.FormControl.TabsControl.ChangeZoneNameMode(false);
			}
		}

		private void OnToolStripMenuItemRemoveColumn_Click(object sender, EventArgs e)
		{
			Column column = (Column)((ToolStripMenuItem)sender).Tag;
			// The column comes from the Tag set in contextMenuStrip_Opening, which only enables
			// this item for columns with an index above 0. The whole column set is then rebuilt.
			this.Zone.Columns.Remove(column);
			this.LoadColumns();
		}

		private void OnToolStripMenuItemAddColumn_Click(object sender, EventArgs e)
		{
			// A new empty column is appended to the model, and every column control is rebuilt so
			// the widths are shared again.
			Column column = new Column();
			this.Zone.Columns.Add(column);
			this.LoadColumns();
		}

		private void OnToolStripMenuItemShowZoneTab_Click(object sender, EventArgs e)
		{
			// Toggles the model flag, then swaps the child controls to match. Showing tabs clears
			// every child control, columns and commands included, before the tab control is added;
			// hiding tabs removes the tab control and rebuilds the columns.
			this.Zone.UseTabs = !this.Zone.UseTabs;

			if (this.ChildTabControl == null)
			{
				this.Controls.Clear();
				this.AddChildTabControl();
			}
			else
			{
				this.Controls.Remove(this.ChildTabControl);
				this.ChildTabControl = null;
				this.LoadColumns();
			}
		}

		/// <summary>
		/// Tabs can be toggled only on an unsplit zone that is not itself inside a tab. When tabs
		/// are already on, they can be turned off only if there is at most one tab and no tab's
		/// zone is split.
		/// </summary>
		private bool EnableShowZoneTab
		{
			get
			{
				if ((this.Zone.Split != ZoneSplit.None) || (this.Zone.ParentTab != null))
					return false;

				bool enable = true;

				if (this.Zone.UseTabs)
				{
					if (this.Zone.Tabs.Count > 1)
						enable = false;
					else
					{
						foreach (Tab tab in this.Zone.Tabs)
						{
							if (tab.Zone.Split != ZoneSplit.None)
							{
								enable = false;
								break;
							}
						}
					}
				}

				return enable;
			}
		}

		/// <summary>
		/// Runs each time the menu opens. It sets which items are enabled from the zone and the
		/// point under the cursor, and stores the column, field or command found there in the
		/// item's Tag for the click handlers.
		/// </summary>
		private void contextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			this.toolStripMenuItemMergeParent.Enabled = this.Zone.ParentZone != null;

			this.toolStripMenuItemShowZoneTab.Enabled = EnableShowZoneTab;
			this.toolStripMenuItemShowZoneTab.Text = this.Zone.UseTabs ? "Hide Zone Tabs" : "Show Zone Tabs";

			this.toolStripMenuItemAddColumn.Enabled = (this.Zone.Split == ZoneSplit.None) && !this.Zone.UseTabs;

			Point mousePosition = Cursor.Position;
			// GetColumnAt works in client coordinates, while GetFieldAt and GetCommandAt below
			// take screen coordinates.
			Column columnAt = this.GetColumnAt(this.PointToClient(mousePosition));

			// Column 0 is never removable, so a terminal zone always keeps at least one column.
			this.toolStripMenuItemRemoveColumn.Enabled = (columnAt != null) && (columnAt.Index > 0);

			if (this.toolStripMenuItemRemoveColumn.Enabled)
				this.toolStripMenuItemRemoveColumn.Tag = columnAt;

			Field fieldAt = this.GetFieldAt(mousePosition);
			this.toolStripMenuItemRemoveField.Enabled = fieldAt != null;

			if (this.toolStripMenuItemRemoveField.Enabled)
				this.toolStripMenuItemRemoveField.Tag = fieldAt;

			this.toolStripMenuItemRemoveAllFields.Enabled = (columnAt != null) && (columnAt.Fields.Count > 0);

			if (this.toolStripMenuItemRemoveAllFields.Enabled)
				this.toolStripMenuItemRemoveAllFields.Tag = columnAt;

			Command commandAt = this.FormControl.GetCommandAt(mousePosition);
			this.toolStripMenuItemRemoveCommand.Enabled = commandAt != null;

			if (this.toolStripMenuItemRemoveCommand.Enabled)
				this.toolStripMenuItemRemoveCommand.Tag = commandAt;

			// Commands and new splits are offered only on terminal zones.
			this.toolStripMenuItemAddZoneCommand.Enabled = this.Zone.IsTerminal;

			this.toolStripMenuItemSplitH.Enabled = this.Zone.IsTerminal;
			this.toolStripMenuItemSplitV.Enabled = this.Zone.IsTerminal;
		}

		private void OnToolStripMenuItemMergeParent_Click(object sender, EventArgs e)
		{
			if (this.Zone.ParentZone != null)
			{
				// Merging means unsplitting the parent zone back to a 50 percent ratio, which
				// removes this zone and its sibling when the page is reloaded.
				FormsEditorZoneControl ctl = this.ParentTabControl.FindZoneControl(this.Zone.ParentZone);
				ctl.ChangeSplit(ZoneSplit.None, 50);
			}
		}

		/// <summary>
		/// Menu splits always start at 50 percent; dragging the split line changes it afterwards.
		/// </summary>
		private void OnToolStripMenuItemSplitV_Click(object sender, EventArgs e)
		{
			this.ChangeSplit(ZoneSplit.Vertical, 50);
		}

		private void OnToolStripMenuItemSplitH_Click(object sender, EventArgs e)
		{
			this.ChangeSplit(ZoneSplit.Horizontal, 50);
		}

		private void OnToolStripMenuItemCollapse_Click(object sender, EventArgs e)
		{
			if (this.toolStripMenuItemCollapse.Text.Contains("Hide"))
			{
				this.toolStripMenuItemCollapse.Text = "Show Zones Editor";
				this.FormControl.FormControl.TabsControl.ChangeZoneMarginMode(true);
			}
			else
			{
				this.toolStripMenuItemCollapse.Text = "Hide Zones Editor";
				this.FormControl.FormControl.TabsControl.ChangeZoneMarginMode(false);
			}
		}

		#region Finders
		/// <summary>
		/// Searches each column control of this zone only, without descending into child zones, and
		/// returns the first match or null.
		/// </summary>
		public FormsEditorFieldControl FindFieldControl(Field field)
		{
			if (field == null)
				throw new ArgumentNullException("field");

			// look in all the columns
			foreach (FormsEditorColumnControl ctl in FormUtilities.EnumerateChildControls<FormsEditorColumnControl>(this))
			{
				// look in the column
				FormsEditorFieldControl ctlField = ctl.FindFieldControl(field);

				if (ctlField != null)
					return ctlField;
			}

			return null;
		}

		public FormsEditorColumnControl FindColumnControl(Column column)
		{
			if (column == null)
				throw new ArgumentNullException("column");

			// look in all the columns
			foreach (FormsEditorColumnControl ctl in FormUtilities.EnumerateChildControls<FormsEditorColumnControl>(this))
			{
				// look in the column
				if (ctl.Column == column)
					return ctl;
			}

			return null;
		}

		public FormsEditorColumnControl GetColumnControlAt(Point screenPoint)
		{
			// look in all the columns
			foreach (FormsEditorColumnControl ctl in FormUtilities.EnumerateChildControls<FormsEditorColumnControl>(this))
			{
				// Points are converted into each column's client coordinates, so callers pass
				// screen coordinates.
				if (ctl.ClientRectangle.Contains(ctl.PointToClient(screenPoint)))
					return ctl;
			}

			return null;
		}

		/// <summary>
		/// Depth-first: child zone controls are searched before this zone, so the innermost
		/// terminal zone under the point wins. A child tab control is searched last.
		/// </summary>
		public FormsEditorZoneControl GetTerminalZoneControlAt(Point screenPoint)
		{
			foreach (FormsEditorZoneControl ctl in FormUtilities.EnumerateChildControls<FormsEditorZoneControl>(this))
			{
				FormsEditorZoneControl ctlTerminal = ctl.GetTerminalZoneControlAt(screenPoint);

				if (ctlTerminal != null)
					return ctlTerminal;
			}

			if (this.Zone.IsTerminal)
			{
				if (this.ClientRectangle.Contains(this.PointToClient(screenPoint)))
					return this;
			}

			if (this.ChildTabControl != null)
				return this.ChildTabControl.GetTerminalZoneControlAt(screenPoint);

			return null;
		}

		/// <summary>
		/// Searches descendants only, so passing this control's own Zone returns null unless that
		/// zone also appears further down.
		/// </summary>
		public FormsEditorZoneControl FindZoneControl(Zone zone)
		{
			if (zone == null)
				throw new ArgumentNullException("zone");

			// look in all the child zones
			foreach (FormsEditorZoneControl ctl in FormUtilities.EnumerateChildControls<FormsEditorZoneControl>(this))
			{
				if (ctl.Zone == zone)
				{
					return ctl;
				}

				FormsEditorZoneControl ctlZone = ctl.FindZoneControl(zone);

				if (ctlZone != null)
					return ctlZone;
			}

			return null;
		}

		/// <summary>
		/// Walks up through nested zone controls until a TabPage is found. It returns null when the
		/// chain ends in any other kind of parent.
		/// </summary>
		public TabPage ParentPage
		{
			get
			{
				TabPage page = this.Parent as TabPage;

				if (page != null)
					return page;

				FormsEditorZoneControl zone = this.Parent as FormsEditorZoneControl;
				return zone != null ? zone.ParentPage : null;
			}
		}

		public FormsEditorZoneControl ParentZoneControl
		{
			get { return this.Parent as FormsEditorZoneControl; }
		}

		public FormsEditorZoneControl SiblingZoneControl
		{
			get
			{
				FormsEditorZoneControl parentCtl = this.Parent as FormsEditorZoneControl;

				// A control whose parent is not a zone control has no sibling; null is returned.
				if (parentCtl == null)
					return parentCtl;

				// Returns the first child of the parent that is not this control. A split parent
				// holds two zone controls, so that is the other half.
				foreach (FormsEditorZoneControl ctl in FormUtilities.EnumerateChildControls<FormsEditorZoneControl>(parentCtl))
				{
					if (!this.Equals(ctl))
						return ctl;
				}

				return null;
			}
		}

		public FormsEditorZoneControl Zone1Control
		{
			get
			{
				foreach (FormsEditorZoneControl ctl in FormUtilities.EnumerateChildControls<FormsEditorZoneControl>(this))
				{
					// Child controls are matched to the model's Zone1 by reference. Zone2Control
					// below does the same for Zone2.
					if (ctl.Zone != null && ctl.Zone == this.Zone.Zone1)
						return ctl;
				}

				return null;
			}
		}

		public FormsEditorZoneControl Zone2Control
		{
			get
			{
				foreach (FormsEditorZoneControl ctl in FormUtilities.EnumerateChildControls<FormsEditorZoneControl>(this))
				{
					if (ctl.Zone != null && ctl.Zone == this.Zone.Zone2)
						return ctl;
				}

				return null;
			}
		}
		#endregion

		public FormsEditorTabControl ChildTabControl { get; internal set; }

		public FormsEditorTabControl ParentTabControl { get; private set; }

		public FormsEditorControl FormControl
		{
			get { return this.ParentTabControl.FormControl; }
		}

		/// <summary>
		/// Writes the split to the model and asks the parent tab control to rebuild the zones of
		/// the page containing this control. The ratio is a percentage, so callers scale the 0–1
		/// mouse ratio by 100.
		/// </summary>
		private void ChangeSplit(ZoneSplit split, double ratio)
		{
			this.Zone.Split = split;
			this.Zone.SplitRatio = ratio;
			this.ParentTabControl.ReloadZones(this.ParentPage, this.Zone);
		}

		#region inherited

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);

			// Each focus creates a fresh ZoneObject, so the property grid always sees the zone's
			// current values.
			if (this.FormControl != null)
				this.FormControl.SelectedObject = new ZoneObject(this);

			this.Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			this.Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);

			// Leaving the control drops any edge-hover split preview, which removes the preview
			// bar and ratio label.
			this.Cursor = Cursors.Default;
			this.Splitter = ZoneSplit.None;
		}

		/// <summary>
		/// Converts the cursor position into a 0–1 fraction along the active splitter: the hover
		/// preview first, otherwise the split being dragged, and 0 when neither is active. For
		/// example, the cursor at Y 74 in a 200 px high zone gives 0.37.
		/// </summary>
		private double SplitRatio
		{
			get
			{
				Point mousePos = this.PointToClient(Cursor.Position);
				double ratio;

				switch (this.Splitter)
				{
					case ZoneSplit.Horizontal:
						ratio = (double)mousePos.Y / (double)this.Height;
						break;
					case ZoneSplit.Vertical:
						ratio = (double)mousePos.X / (double)this.Width;
						break;
					default:
						switch (this.MovingSplitter)
						{
							case ZoneSplit.Horizontal:
								ratio = (double)mousePos.Y / (double)this.Height;
								break;
							case ZoneSplit.Vertical:
								ratio = (double)mousePos.X / (double)this.Width;
								break;
							default:
								return 0;

						}
						break;

				}

				// Shift snaps to hundredths and caps the result at 0.99.
				if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift)
				{
					ratio = Math.Round(ratio, 2);
					if (ratio >= 1)
						ratio = 0.99;
				}

				// Control snaps to a tenth using the integer part of one plus ten times the ratio,
				// so 0.37 gives (int)4.7 = 4 and becomes 0.4. Anything reaching 1 is capped at
				// 0.9. When both keys are held, Shift is applied first.
				if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
				{

					ratio = Math.Round(((int)(1 + (ratio * 10)) / (double)10), 2);
					if (ratio >= 1)
						ratio = 0.9;
				}

				// The cursor can be outside the control during a drag, so the result is clamped to
				// the range 0 to 1.
				if (ratio < 0)
					ratio = 0;
				else if (ratio > 1)
					ratio = 1;

				return ratio;
			}
		}

		private ZoneSplit MovingSplitter
		{
			get { return _movingSplitter; }
			set
			{
				// Only a real change triggers a repaint, which draws or clears the drag line in
				// OnPaint.
				if (_movingSplitter == value)
					return;

				_movingSplitter = value;
				this.Invalidate();
			}
		}

		private ZoneSplit Splitter
		{
			get { return _splitter; }
			// Every change removes any existing preview bar and ratio label. A new pair is created
			// only for a non-None value, and the label is attached to the bar so UpdateLocation
			// can refresh its text.
			set
			{
				if (_splitter == value)
					return;

				_splitter = value;

				FormUtilities.RemoveControlsOfType(this, new Type[] { typeof(SplitterControl), typeof(SplitterRatioControl) });

				if (_splitter != ZoneSplit.None)
				{
					_splitterControl = new SplitterControl(this);
					this.Controls.Add(_splitterControl);
					_splitterControl.BringToFront();

					_splitRatioControl = new SplitterRatioControl();
					this.Controls.Add(_splitRatioControl);
					_splitterControl.RatioControl = _splitRatioControl;
					_splitterControl.RatioControl.BringToFront();
				}
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			// Commits a drag with the zone's existing orientation and the ratio at release, turned
			// into a percentage. Because ChangeSplit reloads the page, the child controls are then
			// made visible again.
			if (this.MovingSplitter != ZoneSplit.None)
			{
				this.ChangeSplit(this.Zone.Split, 100 * this.SplitRatio);
				this.MovingSplitter = ZoneSplit.None;

				// show child controls again
				foreach (Control ctl in this.Controls)
				{
					ctl.Visible = true;
				}
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);

			// Only the left button starts a split or a drag; the right button is left to the
			// context menu.
			if (e.Button != MouseButtons.Left)
				return;

			// Taking focus selects this zone's ZoneObject through OnGotFocus before any split
			// change happens.
			this.Focus();

			switch (this.Splitter)
			{
				case ZoneSplit.Horizontal:
				case ZoneSplit.Vertical:
					// An edge-hover preview is active, so clicking creates the split at the
					// previewed position.
					this.ChangeSplit(this.Splitter, 100 * this.SplitRatio);
					break;
				default:
					if (this.Zone.Split != ZoneSplit.None)
					{
						// The 2 px split line is inflated by 2 px on each side, giving a band of
						// about 6 px that counts as grabbing the existing split.
						Rectangle rect = this.GetSplitRectangle();
						rect.Inflate(2, 2);

						if (rect.Contains(e.Location))
						{
							this.Cursor = this.Zone.Split == ZoneSplit.Horizontal ? System.Windows.Forms.Cursors.HSplit : System.Windows.Forms.Cursors.VSplit;
							this.MovingSplitter = this.Zone.Split;
							// Child controls are hidden for the whole drag so the dotted line
							// drawn in OnPaint is not covered by columns or child zones.
							_movingSplitRatio = this.SplitRatio;

							// hide child controls while the splitter moves
							foreach (Control ctl in this.Controls)
							{
								ctl.Visible = false;
							}
						}
					}
					break;
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			// Edge previews are offered only on unsplit, untabbed zones while the zone editor is
			// shown. Within 10 px of the left or right edge a horizontal bar is offered, and
			// within 10 px of the top or bottom a vertical bar.
			if ((this.Zone.Split == ZoneSplit.None) && !Options.Current.HideZoneEditor && (!Zone.UseTabs))
			{
				Rectangle rect = this.ClientRectangle;

				if ((e.Location.X - rect.Left) <= 10)
				{
					this.Cursor = System.Windows.Forms.Cursors.PanEast;
					this.Splitter = ZoneSplit.Horizontal;
					// Splitter is assigned before UpdateLocation, so the bar it creates exists
					// before it is moved to the cursor.
					_splitterControl.UpdateLocation();
				}
				else if ((rect.Right - e.Location.X) <= 10)
				{
					this.Cursor = System.Windows.Forms.Cursors.PanWest;
					this.Splitter = ZoneSplit.Horizontal;
					_splitterControl.UpdateLocation();
				}
				else if ((e.Location.Y - rect.Top) <= 10)
				{
					this.Cursor = System.Windows.Forms.Cursors.PanSouth;
					this.Splitter = ZoneSplit.Vertical;
					_splitterControl.UpdateLocation();
				}
				else if ((rect.Bottom - e.Location.Y) <= 10)
				{
					this.Cursor = System.Windows.Forms.Cursors.PanNorth;
					this.Splitter = ZoneSplit.Vertical;
					_splitterControl.UpdateLocation();
				}
				else
				{
					this.Cursor = System.Windows.Forms.Cursors.Default;
					this.Splitter = ZoneSplit.None;
				}
			}
			else if (this.Zone.Split != ZoneSplit.None)
			{
				if (this.MovingSplitter != ZoneSplit.None)
				{
					double newRatio = this.SplitRatio;

					// Repaints only when the snapped ratio changes, so small mouse moves inside
					// one Shift or Control step cause no redraw.
					if (_movingSplitRatio != newRatio)
					{
						this.Invalidate();
						_movingSplitRatio = newRatio;
					}
				}
				else
				{
					// Outside a drag, the cursor changes to a split cursor over the grab band. It
					// is not reset when the mouse moves away from the band.
					Rectangle rect = this.GetSplitRectangle();
					rect.Inflate(2, 2);

					if (rect.Contains(e.Location))
					{
						if (this.Zone.Split == ZoneSplit.Horizontal)
							this.Cursor = System.Windows.Forms.Cursors.HSplit;
						else
							this.Cursor = System.Windows.Forms.Cursors.VSplit;
					}
				}
			}
		}

		public int LeftPosition { get; private set; }

		public int TopPosition { get; private set; }

		public Zone Zone { get; private set; }

		#endregion

		#region helpers
		/// <summary>
		/// Takes a screen point and returns the model field under it, or null when no field control
		/// is there.
		/// </summary>
		public Field GetFieldAt(Point screenPosition)
		{
			FormsEditorFieldControl fieldCtl = this.GetFieldControlAt(screenPosition);

			if (fieldCtl == null)
				return null;

			return fieldCtl.Field;
		}

		public FormsEditorFieldControl GetFieldControlAt(Point screenPosition)
		{
			// look in all the columns
			foreach (FormsEditorColumnControl ctl in FormUtilities.EnumerateChildControls<FormsEditorColumnControl>(this))
			{
				// look in the column
				FormsEditorFieldControl ctlField = ctl.GetFieldControlAt(screenPosition);

				if (ctlField != null)
					return ctlField;
			}

			return null;
		}

		/// <summary>
		/// Takes a client point and tests it against the rectangles computed by GetColumnRectange,
		/// so it works from the model even when column controls are not yet laid out.
		/// </summary>
		Column GetColumnAt(Point position)
		{
			// look in all the columns
			foreach (Column column in this.Zone.Columns)
			{
				if (this.GetColumnRectange(column.Index).Contains(position))
					return column;
			}

			return null;
		}

		/// <summary>
		/// Columns start below the caption text when zone names are shown, and at the top padding
		/// when they are hidden.
		/// </summary>
		private int GetGroupBoxTitleOffset()
		{
			return FormsEditorZoneControl.HideZoneName(this.Zone) ? 0 :
				this.Font.Height;
		}

		/// <summary>
		/// Columns share the width equally, with columnPad between them and at both edges. For
		/// example, a 351 px wide zone with two columns gives (351 - 24) / 2 = 163 px per column,
		/// and column 1 starts at 8 + 171 = 179. The height is the zone height less the commands
		/// strip, twice the padding, the caption offset and 2 px.
		/// </summary>
		private Rectangle GetColumnRectange(int columnIndex)
		{
			int offset = this.GetGroupBoxTitleOffset();
			int columnCount = this.Zone.Columns.Count;
			int width = (this.Width - ((columnCount + 1) * columnPad)) / columnCount;
			int x = columnPad + (columnIndex * (width + columnPad));

			Point location = new Point(x, columnPad + offset);
			int height;

			if (this.Zone.Commands.Count == 0)
			{
				height = this.Height;
			}
			else
			{
				// The commands strip is measured at the same maximum width that
				// SetCommandsControlSize uses, so columns end where the strip begins.
				Size size = _commandsControl.GetPreferredSize(new Size(this.Width - 16 /* margins */, int.MaxValue));
				height = this.Height - size.Height;
			}

			Size size2 = new Size(width, height - columnPad - columnPad - offset - 2);
			return new Rectangle(location, size2);
		}

		#endregion

		/// <summary>
		/// Returns a 2 px band across the client area at the position
		/// FormsEditorTabControl.GetZoneSplitRatio gives for the zone. An unsplit zone gets the
		/// whole client rectangle.
		/// </summary>
		private Rectangle GetSplitRectangle()
		{
			Rectangle rect = this.ClientRectangle;

			switch (this.Zone.Split)
			{
				case ZoneSplit.Horizontal:
					rect.Y = (int)(rect.Top + (rect.Height * FormsEditorTabControl.GetZoneSplitRatio(this.Zone)));
					rect.Height = 2;
					break;
				case ZoneSplit.Vertical:
					rect.X = (int)(rect.Left + (rect.Width * FormsEditorTabControl.GetZoneSplitRatio(this.Zone)));
					rect.Width = 2;
					break;
			}

			return rect;
		}

		/// <summary>
		/// The global option hides every zone name. Hiding the zone editor hides names only on
		/// non-terminal zones, so terminal zones keep their group box titles.
		/// </summary>
		internal static bool HideZoneName(Zone zone)
		{
			if (Options.Current.HideZoneNames)
				return true;

			if (!zone.IsTerminal && Options.Current.HideZoneEditor)
				return true;

			return false;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);

			if (!HideZoneName(this.Zone))
			{
				String caption = "'" + this.Zone.Name + "' zone";
				Size tSize = e.Graphics.MeasureString(caption, this.Font).ToSize();

				// A split or tabbed parent shows its caption in grey. With tabs it is placed at
				// the top-right corner so it does not overlap the tab strip; otherwise it is drawn
				// from the top-left of the client area.
				if (!this.Zone.IsTerminal)
				{
					Rectangle tRect = this.ClientRectangle;
					if (this.Zone.UseTabs)
					{
						tRect = new Rectangle(tRect.Right - tSize.Width - 2, tRect.Top + 2, tSize.Width + 2, tSize.Height + 2);
					}
					ControlPaint.DrawStringDisabled(e.Graphics, caption, this.Font, Color.Transparent, tRect, StringFormat.GenericDefault);
				}
			}

			if (this.Zone.IsTerminal)
			{
				// Terminal zones draw a group box inset by 2 px, with the zone name as its title
				// unless names are hidden.
				Rectangle rect = this.ClientRectangle;
				rect.Inflate(-2, -2);

				if (HideZoneName(this.Zone))
				{
					GroupBoxRenderer.DrawGroupBox(e.Graphics, rect, System.Windows.Forms.VisualStyles.GroupBoxState.Normal);
				}
				else
				{
					GroupBoxRenderer.DrawGroupBox(e.Graphics, rect, this.Zone.Name, this.Font, System.Windows.Forms.VisualStyles.GroupBoxState.Normal);
				}
			}
			else
			{
				// Non-terminal zones draw a raised 3D border, or a flat one when the zone editor
				// is hidden.
				ControlPaint.DrawBorder3D(e.Graphics, this.ClientRectangle, Options.Current.HideZoneEditor ? Border3DStyle.Flat : Border3DStyle.Raised);
			}

			if (this.Focused)
			{
				ControlPaint.DrawFocusRectangle(e.Graphics, this.ClientRectangle);
			}

			if (this.Zone.Split != ZoneSplit.None)
			{
				Rectangle rect = this.GetSplitRectangle();

				// A focused zone draws its split line as a dotted focus rectangle; otherwise a
				// solid line is drawn with the shared pen.
				if (this.Focused)
				{
					ControlPaint.DrawFocusRectangle(e.Graphics, rect);
				}
				else if (this.Zone.Split == ZoneSplit.Horizontal)
				{
					e.Graphics.DrawLine(_pen, rect.X, rect.Y, rect.X + rect.Width, rect.Y);
				}
				else
				{
					e.Graphics.DrawLine(_pen, rect.X, rect.Y, rect.X, rect.Y + rect.Height);
				}
			}

			Point mousePos = this.PointToClient(Cursor.Position);

			// While a split is being dragged, a dotted line is drawn at the live cursor position
			// instead of at the stored ratio.
			switch (this.MovingSplitter)
			{
				case ZoneSplit.Horizontal:
				case ZoneSplit.Vertical:
					Rectangle rect;
					if (this.MovingSplitter == ZoneSplit.Horizontal)
					{
						rect = new Rectangle(0, mousePos.Y, this.ClientRectangle.Width, 2);
					}
					else
					{
						rect = new Rectangle(mousePos.X, 0, 2, this.ClientRectangle.Height);
					}
					ControlPaint.DrawFocusRectangle(e.Graphics, rect);
					break;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		private ToolStripMenuItem toolStripMenuItemCollapse;
		private ToolStripMenuItem toolStripMenuItemSplitH;
		private ToolStripMenuItem toolStripMenuItemSplitV;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem toolStripMenuItemMergeParent;
		private ToolStripMenuItem toolStripMenuItemShowZoneTab;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem toolStripMenuItemAddColumn;
		private ToolStripMenuItem toolStripMenuItemRemoveColumn;
		private ToolStripMenuItem toolStripMenuItemHideZoneNames;
		private ToolStripMenuItem toolStripMenuItemAddCommand;
		private ToolStripMenuItem toolStripMenuItemRemoveCommand;
		private ToolStripSeparator toolStripSeparator3;
		internal ContextMenuStrip contextMenuStrip;
		private ToolStripMenuItem toolStripMenuItemAddZoneCommand;
		private ToolStripMenuItem toolStripMenuItemRemoveField;
		private ToolStripMenuItem toolStripMenuItemRemoveAllFields;
		private ToolStripSeparator toolStripSeparator4;

		/// <summary>
		/// Builds the context menu. Captions set here are replaced in the constructor and in
		/// contextMenuStrip_Opening, and only the Opening event is wired here.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItemSplitH = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemSplitV = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemMergeParent = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemShowZoneTab = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItemAddColumn = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemRemoveColumn = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItemAddCommand = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemAddZoneCommand = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemRemoveCommand = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItemCollapse = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemHideZoneNames = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItemRemoveField = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItemRemoveAllFields = new System.Windows.Forms.ToolStripMenuItem();
			this.contextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemSplitH,
            this.toolStripMenuItemSplitV,
            this.toolStripMenuItemMergeParent,
            this.toolStripMenuItemShowZoneTab,
            this.toolStripSeparator2,
            this.toolStripMenuItemAddColumn,
            this.toolStripMenuItemRemoveColumn,
            this.toolStripSeparator1,
            this.toolStripMenuItemRemoveField,
            this.toolStripMenuItemRemoveAllFields,
            this.toolStripSeparator4,
            this.toolStripMenuItemAddCommand,
            this.toolStripMenuItemAddZoneCommand,
            this.toolStripMenuItemRemoveCommand,
            this.toolStripSeparator3,
            this.toolStripMenuItemCollapse,
            this.toolStripMenuItemHideZoneNames});
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Size = new System.Drawing.Size(269, 292);
			this.contextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip_Opening);
			// 
			// toolStripMenuItemSplitH
			// 
			this.toolStripMenuItemSplitH.Name = "toolStripMenuItemSplitH";
			this.toolStripMenuItemSplitH.Size = new System.Drawing.Size(268, 22);
			this.toolStripMenuItemSplitH.Text = "Split Zone Horizontally";
			// 
			// toolStripMenuItemSplitV
			// 
			this.toolStripMenuItemSplitV.Name = "toolStripMenuItemSplitV";
			this.toolStripMenuItemSplitV.Size = new System.Drawing.Size(268, 22);
			this.toolStripMenuItemSplitV.Text = "Split Zone Vertically";
			// 
			// toolStripMenuItemMergeParent
			// 
			this.toolStripMenuItemMergeParent.Name = "toolStripMenuItemMergeParent";
			this.toolStripMenuItemMergeParent.Size = new System.Drawing.Size(268, 22);
			this.toolStripMenuItemMergeParent.Text = "Unsplit Zone And Merge With Parent";
			// 
			// toolStripMenuItemShowZoneTab
			// 
			this.toolStripMenuItemShowZoneTab.Name = "toolStripMenuItemShowZoneTab";
			this.toolStripMenuItemShowZoneTab.Size = new System.Drawing.Size(268, 22);
			this.toolStripMenuItemShowZoneTab.Text = "Show Zone Tabs";
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(265, 6);
			// 
			// toolStripMenuItemAddColumn
			// 
			this.toolStripMenuItemAddColumn.Name = "toolStripMenuItemAddColumn";
			this.toolStripMenuItemAddColumn.Size = new System.Drawing.Size(268, 22);
			this.toolStripMenuItemAddColumn.Text = "Add Column";
			// 
			// toolStripMenuItemRemoveColumn
			// 
			this.toolStripMenuItemRemoveColumn.Name = "toolStripMenuItemRemoveColumn";
			this.toolStripMenuItemRemoveColumn.Size = new System.Drawing.Size(268, 22);
			this.toolStripMenuItemRemoveColumn.Text = "Remove Column";
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(265, 6);
			// 
			// toolStripMenuItemAddCommand
			// 
			this.toolStripMenuItemAddCommand.Name = "toolStripMenuItemAddCommand";
			this.toolStripMenuItemAddCommand.Size = new System.Drawing.Size(268, 22);
			this.toolStripMenuItemAddCommand.Text = "Add Form Command";
			// 
			// toolStripMenuItemAddZoneCommand
			// 
			this.toolStripMenuItemAddZoneCommand.Name = "toolStripMenuItemAddZoneCommand";
			this.toolStripMenuItemAddZoneCommand.Size = new System.Drawing.Size(268, 22);
			this.toolStripMenuItemAddZoneCommand.Text = "Add Zone Command";
			// 
			// toolStripMenuItemRemoveCommand
			// 
			this.toolStripMenuItemRemoveCommand.Name = "toolStripMenuItemRemoveCommand";
			this.toolStripMenuItemRemoveCommand.Size = new System.Drawing.Size(268, 22);
			this.toolStripMenuItemRemoveCommand.Text = "Remove Command";
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(265, 6);
			// 
			// toolStripMenuItemCollapse
			// 
			this.toolStripMenuItemCollapse.Name = "toolStripMenuItemCollapse";
			this.toolStripMenuItemCollapse.Size = new System.Drawing.Size(268, 22);
			this.toolStripMenuItemCollapse.Text = "Collapse Zones";
			// 
			// toolStripMenuItemHideZoneNames
			// 
			this.toolStripMenuItemHideZoneNames.Name = "toolStripMenuItemHideZoneNames";
			this.toolStripMenuItemHideZoneNames.Size = new System.Drawing.Size(268, 22);
			this.toolStripMenuItemHideZoneNames.Text = "Hide Zone Names";
			// 
			// toolStripMenuItemRemoveField
			// 
			this.toolStripMenuItemRemoveField.Name = "toolStripMenuItemRemoveField";
			this.toolStripMenuItemRemoveField.Size = new System.Drawing.Size(268, 22);
			this.toolStripMenuItemRemoveField.Text = "Remove Field";
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(265, 6);
			// 
			// toolStripMenuItemRemoveAllFields
			// 
			this.toolStripMenuItemRemoveAllFields.Name = "toolStripMenuItemRemoveAllFields";
			this.toolStripMenuItemRemoveAllFields.Size = new System.Drawing.Size(268, 22);
			this.toolStripMenuItemRemoveAllFields.Text = "Remove All Column Fields";
			// 
			// FormsEditorZoneControl
			// 
			this.ContextMenuStrip = this.contextMenuStrip;
			this.Size = new System.Drawing.Size(351, 294);
			this.contextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
