/*
 * Builds a surface tab's control, with the modeler's surface host filling the area under a
 * single-tab ribbon whose buttons store their ModelerSurfaceRibbonButtonType in Tag. A click on a
 * ribbon item is passed on through ButtonClick with the item as sender. A subscriber then hands
 * that sender to TryHandleButtonClick, which reads the Tag and runs surface-only commands on
 * Host's ModelerSurface and the focused Node. For any other command it returns false along with
 * the type.
 */
using System;
using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Modeler.Utilities;
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Surface
{
    /// <summary>
    /// A surface tab's content: the runtime's WinForms ribbon on top of the modeler's WPF surface
    /// host. Every ribbon button carries its ModelerSurfaceRibbonButtonType; the commands that
    /// only touch the surface are run here, the others are left to the main window.
    /// </summary>
    public class ModelerSurfaceRibbonHost : UserControl
    {
        /// <summary>
        /// Created and wired once in the constructor; its items are the only source of ButtonClick
        /// events.
        /// </summary>
        private readonly RibbonControl _ribbon;

        public ModelerSurfaceRibbonHost(GalreTo.Model.Design.Surface surface)
        {
            // Checked before anything is built, so a null surface never reaches
            // ModelerSurfaceHost.
            if (surface == null)
                throw new ArgumentNullException("surface");

            Host = new ModelerSurfaceHost(surface);
            Host.Dock = DockStyle.Fill;

            _ribbon = new RibbonControl();
            _ribbon.Dock = DockStyle.Top;
            _ribbon.ItemMouseClick += OnRibbonItemMouseClick;
            BuildRibbon();

            // WinForms docks controls in reverse collection order, so adding Host first lets the
            // ribbon take its top strip before the Fill host takes the rest. Reversing the two
            // adds would let the host fill the whole client area, with the ribbon laid over it.
            Controls.Add(Host);
            Controls.Add(_ribbon);
        }

        /// <summary>
        /// Assigned only in the constructor, so it is set for the control's whole life.
        /// </summary>
        public ModelerSurfaceHost Host { get; private set; }

        /// <summary>
        /// Raised with the clicked ribbon item as sender.
        /// </summary>
        public event EventHandler ButtonClick;

        /// <summary>
        /// Only clicks on RibbonItem senders are forwarded. The sender goes on unchanged because
        /// TryHandleButtonClick needs its Tag.
        /// </summary>
        private void OnRibbonItemMouseClick(object sender, MouseEventArgs e)
        {
            if (!(sender is RibbonItem))
                return;

            // Copying the delegate to a local keeps a handler removed between the null check and
            // the call from causing a null invocation.
            EventHandler handler = ButtonClick;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private void BuildRibbon()
        {
            // One tab with four panels; buttons appear in the order their types are passed to
            // CreatePanel.
            RibbonTab tab = new RibbonTab("Surface");
            tab.Panels.Add(CreatePanel("Model",
                ModelerSurfaceRibbonButtonType.AddEntity, ModelerSurfaceRibbonButtonType.AddEnumeration,
                ModelerSurfaceRibbonButtonType.AddProperty, ModelerSurfaceRibbonButtonType.AddMethod,
                ModelerSurfaceRibbonButtonType.AddView, ModelerSurfaceRibbonButtonType.AddInstance,
                ModelerSurfaceRibbonButtonType.AddEnumerationValue, ModelerSurfaceRibbonButtonType.AddProjectRule,
                ModelerSurfaceRibbonButtonType.AddProjectRelation));
            tab.Panels.Add(CreatePanel("Edit",
                ModelerSurfaceRibbonButtonType.Paste, ModelerSurfaceRibbonButtonType.Delete));
            tab.Panels.Add(CreatePanel("Layout",
                ModelerSurfaceRibbonButtonType.ArrangeGroup, ModelerSurfaceRibbonButtonType.ArrangeOverlappingGroups,
                ModelerSurfaceRibbonButtonType.ArrangeSurface, ModelerSurfaceRibbonButtonType.AutoColor,
                ModelerSurfaceRibbonButtonType.SaveLayout));
            // None of this panel's types has a case in TryHandleButtonClick. Like SaveLayout, they
            // reach its default branch and are left to the caller.
            tab.Panels.Add(CreatePanel("Project",
                ModelerSurfaceRibbonButtonType.AddProducer, ModelerSurfaceRibbonButtonType.AddSubProducer,
                ModelerSurfaceRibbonButtonType.Build, ModelerSurfaceRibbonButtonType.Import,
                ModelerSurfaceRibbonButtonType.ViewInferredModel, ModelerSurfaceRibbonButtonType.ShapeSearch,
                ModelerSurfaceRibbonButtonType.ModelSearch, ModelerSurfaceRibbonButtonType.ProjectModelGrid,
                ModelerSurfaceRibbonButtonType.NamespaceModelGrid, ModelerSurfaceRibbonButtonType.Properties));
            _ribbon.Tabs.Add(tab);
        }

        private static RibbonPanel CreatePanel(string title, params ModelerSurfaceRibbonButtonType[] types)
        {
            RibbonPanel panel = new RibbonPanel(title);
            foreach (ModelerSurfaceRibbonButtonType type in types)
            {
                RibbonButton button = new RibbonButton(GetTitle(type));
                // The enum is stored boxed in Tag. TryHandleButtonClick ignores any item whose Tag
                // is not this enum type.
                button.Tag = type;
                panel.Items.Add(button);
            }
            return panel;
        }

        // "AddEntity" -> "Add Entity"
        private static string GetTitle(ModelerSurfaceRibbonButtonType type)
        {
            // A space is inserted before an uppercase letter that follows a non-uppercase one.
            // "ArrangeOverlappingGroups" becomes "Arrange Overlapping Groups", while a run of
            // capitals such as "AB" stays unsplit. The extra capacity of 4 is only an initial
            // size.
            string name = type.ToString();
            System.Text.StringBuilder sb = new System.Text.StringBuilder(name.Length + 4);
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]) && !char.IsUpper(name[i - 1]))
                {
                    sb.Append(' ');
                }
                sb.Append(name[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Runs the clicked button's command when it only concerns the surface and returns true;
        /// otherwise returns false with the button's type for the caller to handle.
        /// </summary>
        public bool TryHandleButtonClick(object sender, EventArgs e, IWin32Window owner, out ModelerSurfaceRibbonButtonType type)
        {
            // The out value must be set on every path. A sender that is not a tagged RibbonItem
            // returns false with Undefined.
            type = ModelerSurfaceRibbonButtonType.Undefined;
            RibbonItem item = sender as RibbonItem;
            if (item == null || !(item.Tag is ModelerSurfaceRibbonButtonType))
                return false;

            type = (ModelerSurfaceRibbonButtonType)item.Tag;
            ModelerSurface surface = Host.ModelerSurface;
            // The focused object is read once per click. When it is not a Node, selected is null,
            // and that null is what the commands below receive.
            Node selected = FocusUtilities.SelectedObject as Node;
            switch (type)
            {
                case ModelerSurfaceRibbonButtonType.AddEntity:
                    surface.AddNewEntity();
                    return true;

                case ModelerSurfaceRibbonButtonType.AddEnumeration:
                    surface.AddNewEnumeration();
                    return true;

                case ModelerSurfaceRibbonButtonType.AddProperty:
                    // Property, method, view and instance commands target the Entity that
                    // GetParentNode<Entity> resolves from the selection, not the selection itself.
                    surface.AddNewProperty(Node.GetParentNode<Entity>(selected));
                    return true;

                case ModelerSurfaceRibbonButtonType.AddMethod:
                    surface.AddNewMethod(Node.GetParentNode<Entity>(selected));
                    return true;

                case ModelerSurfaceRibbonButtonType.AddView:
                    surface.AddNewView(Node.GetParentNode<Entity>(selected));
                    return true;

                case ModelerSurfaceRibbonButtonType.AddInstance:
                    surface.AddNewInstance(Node.GetParentNode<Entity>(selected));
                    return true;

                case ModelerSurfaceRibbonButtonType.AddEnumerationValue:
                    // Enumeration values target the Enumeration resolved from the selection.
                    surface.AddNewEnumerationValue(Node.GetParentNode<Enumeration>(selected));
                    return true;

                case ModelerSurfaceRibbonButtonType.AddProjectRule:
                    // Rules and relations take the raw selected Node, whatever its kind.
                    surface.AddNewRule(selected);
                    return true;

                case ModelerSurfaceRibbonButtonType.AddProjectRelation:
                    surface.AddNewRelation(selected);
                    return true;

                case ModelerSurfaceRibbonButtonType.Paste:
                    surface.PasteFromClipboard();
                    return true;

                case ModelerSurfaceRibbonButtonType.Delete:
                    surface.DeleteSelectedNode();
                    return true;

                case ModelerSurfaceRibbonButtonType.ArrangeGroup:
                    surface.RearrangeSelectedGroup();
                    return true;

                case ModelerSurfaceRibbonButtonType.ArrangeOverlappingGroups:
                    surface.MoveSelectedGroupOverlappingGroups();
                    return true;

                case ModelerSurfaceRibbonButtonType.ArrangeSurface:
                    // ArrangeSurface lays out the whole surface with the Reset option, unlike the
                    // two group commands above, which act on the selected group.
                    surface.LayoutShapes(ModelerSurfaceLayoutOptions.Reset);
                    return true;

                case ModelerSurfaceRibbonButtonType.AutoColor:
                    // AutoColor is passed null.
                    surface.AutoColor(null);
                    return true;

                // The type was already set from the Tag, so the caller receives it here to
                // dispatch the commands not handled in this switch.
                default:
                    return false;
            }
        }
    }
}
