/*
 * Hosts a WPF modeler surface inside a Windows Forms ElementHost and exposes it to UI Automation
 * as a provider with the MultipleView pattern, one view per ModelerSurfaceLayout value. WndProc
 * answers WM_GETOBJECT with this object, so automation clients reach the GetPropertyValue,
 * CurrentView and SetCurrentView members here. Switching views goes through ChangeLayout. It first
 * saves the shape layout from the current surface, then builds a new layout-specific surface over
 * the same model Surface. Finally it restores that saved state, optionally lays the shapes out,
 * and raises ModelerSurfaceChanging and ModelerSurfaceChanged around the swap.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using GalreTo.Model.Design;
using GalreTo.Modeler.Utilities;

using System.Windows.Automation;
using System.Windows.Automation.Provider;

namespace GalreTo.Modeler.Surface
{
    public class ModelerSurfaceHost : ElementHost, IRawElementProviderSimple, IMultipleViewProvider
    {
        private const int ProviderOptionUseComThreading = 32;
        private ModelerSurface _modelerSurface;

        /// <summary>
        /// The surface argument is required. The host always starts in the namespaces layout, and
        /// ChangeLayout replaces that surface later.
        /// </summary>
        public ModelerSurfaceHost(GalreTo.Model.Design.Surface surface)
        {
            if (surface == null)
                throw new ArgumentNullException("surface");

            Surface = surface;
            ModelerSurface = (ModelerSurface)new NamespacesSurface(surface);
            SetClientSizeCore(1, 1);
        }

        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                // UI Automation sends WM_GETOBJECT to find a window's provider, so answering it
                // with this object makes the interface members below visible to automation
                // clients. Every other message goes to ElementHost.
                case NativeMethods.WM_GETOBJECT:

                    m.Result = AutomationInteropProvider.ReturnRawElementProvider(m.HWnd, m.WParam, m.LParam, this);

                    break;

                default:
                    base.WndProc(ref m);
                    break;
            }
        }

        #region IRawElementProviderSimple Members

        /// <summary>
        /// MultipleView is the only pattern supported. Null tells UI Automation that any other
        /// pattern is not supported.
        /// </summary>
        object IRawElementProviderSimple.GetPatternProvider(int patternId)
        {
            if (patternId == MultipleViewPattern.Pattern.Id)
            {
                return this;
            }

            return null;
        }

        /// <summary>
        /// The name is read from the current surface's model Surface, so it follows layout swaps.
        /// Returning null for other properties leaves them unset by this provider.
        /// </summary>
        object IRawElementProviderSimple.GetPropertyValue(int propertyId)
        {
            if (propertyId == AutomationElementIdentifiers.NameProperty.Id)
            {
                return _modelerSurface.Surface.Name;
            }

            if (propertyId == AutomationElementIdentifiers.ClassNameProperty.Id)
            {
                return "SurfaceHost";
            }

            if (propertyId == AutomationElementIdentifiers.LocalizedControlTypeProperty.Id)
            {
                return "surface-host";
            }

            return null;
        }

        IRawElementProviderSimple IRawElementProviderSimple.HostRawElementProvider
        {
            get
            {
                IntPtr hwnd = Handle;

                if (hwnd != IntPtr.Zero)
                {
                    return AutomationInteropProvider.HostProviderFromHandle(hwnd);
                }

                return null;
            }
        }

        ProviderOptions IRawElementProviderSimple.ProviderOptions
        {
            // UseComThreading asks UI Automation to make calls on a thread that follows COM
            // threading rules, which keeps them on the UI thread that owns this control.
            get { return ProviderOptions.ServerSideProvider | ProviderOptions.UseComThreading; }
        }

        #endregion

        #region IMultipleViewProvider Members

        int IMultipleViewProvider.CurrentView
        {
            // The view id is simply the integer value of the active surface's Layout enum, the
            // same numbering used by GetSupportedViews and SetCurrentView.
            get { return (int)_modelerSurface.Layout; }
        }

        /// <summary>
        /// Every value declared in ModelerSurfaceLayout becomes a supported view id, in the order
        /// Enum.GetValues returns them.
        /// </summary>
        int[] IMultipleViewProvider.GetSupportedViews()
        {
            Array values = Enum.GetValues(typeof(ModelerSurfaceLayout));
            List<int> views = new List<int>();
            for (int i = 0; i < values.Length; i++)
            {
                views.Add(((int)values.GetValue(i)));
            }

            return views.ToArray();
        }

        string IMultipleViewProvider.GetViewName(int viewId)
        {
            // An id that is not a defined layout value yields its number as text, because
            // Enum.ToString does that.
            return ((ModelerSurfaceLayout)viewId).ToString();
        }

        /// <summary>
        /// Returns false without raising events when the requested layout is already active and
        /// Reset is not set. For example, asking for Tree while a TreeSurface is shown with options
        /// None returns false. Any layout other than Solar, Radial or Tree, including an undefined
        /// id, falls to the namespaces surface.
        /// </summary>
        public bool ChangeLayout(ModelerSurfaceLayout layout, ModelerSurfaceLayoutOptions options)
        {
            // The state is captured from the old surface before it is replaced, and this happens
            // even when the call later returns false.
            object state = _modelerSurface.SaveShapesLayout(options);

            // DontSaveLayout is added only after the save above, so that save sees the caller's
            // flags while LayoutShapes below receives the extended set.
            options = options | ModelerSurfaceLayoutOptions.DontSaveLayout;

            switch (layout)
            {
                case ModelerSurfaceLayout.Solar:
                    if (this._modelerSurface is SolarSurface && (options & ModelerSurfaceLayoutOptions.Reset) != ModelerSurfaceLayoutOptions.Reset)
                        return false;

                    OnModelerSurfaceChanging(this, EventArgs.Empty);
                    ModelerSurface = new SolarSurface(this._modelerSurface.Surface);
                    ((SolarSurface)ModelerSurface).Center = FocusUtilities.SelectedObject as GalreTo.Model.BaseType;
                    break;
                case ModelerSurfaceLayout.Radial:
                    if (this._modelerSurface is RadialSurface && (options & ModelerSurfaceLayoutOptions.Reset) != ModelerSurfaceLayoutOptions.Reset)
                        return false;

                    OnModelerSurfaceChanging(this, EventArgs.Empty);
                    ModelerSurface = new RadialSurface(this._modelerSurface.Surface);
                    break;
                case ModelerSurfaceLayout.Tree:
                    if (this._modelerSurface is TreeSurface && (options & ModelerSurfaceLayoutOptions.Reset) != ModelerSurfaceLayoutOptions.Reset)
                        return false;

                    OnModelerSurfaceChanging(this, EventArgs.Empty);
                    ModelerSurface = new TreeSurface(this._modelerSurface.Surface);
                    break;

                default:
                    if (this._modelerSurface is NamespacesSurface && (options & ModelerSurfaceLayoutOptions.Reset) != ModelerSurfaceLayoutOptions.Reset)
                        return false;

                    OnModelerSurfaceChanging(this, EventArgs.Empty);
                    ModelerSurface = new NamespacesSurface(this._modelerSurface.Surface);
                    break;
            }

            // Positions saved from the old surface are applied to the new one before any layout
            // pass.
            ModelerSurface.SetShapesLayout(state);

            // With NoLayout the restored state is kept as is, but ModelerSurfaceChanged is still
            // raised.
            if ((options & ModelerSurfaceLayoutOptions.NoLayout) != ModelerSurfaceLayoutOptions.NoLayout)
                ModelerSurface.LayoutShapes(options);

            OnModelerSurfaceChanged(this, EventArgs.Empty);

            return true;
        }

        void IMultipleViewProvider.SetCurrentView(int viewId)
        {
            // The boolean result is dropped, so setting the view already shown has no effect and
            // reports nothing.
            ChangeLayout((ModelerSurfaceLayout)viewId, ModelerSurfaceLayoutOptions.None);
        }

        #endregion

        public GalreTo.Model.Design.Surface Surface
        {
            get;
            private set;
        }

        public event EventHandler ModelerSurfaceChanging;

        private void OnModelerSurfaceChanging(object sender, EventArgs e)
        {
            // Copying the delegate to a local first means a subscriber removed between the check
            // and the call cannot cause a null invocation.
            EventHandler handler = ModelerSurfaceChanging;

            if (handler != null)
                handler(sender, e);
        }

        public event EventHandler ModelerSurfaceChanged;

        private void OnModelerSurfaceChanged(object sender, EventArgs e)
        {
            EventHandler handler = ModelerSurfaceChanged;

            if (handler != null)
                handler(sender, e);
        }

        public ModelerSurface ModelerSurface
        {
            get
            {
                return this._modelerSurface;
            }
            // The new surface receives the host's Site and becomes the ElementHost child, which
            // replaces the old surface visually.
            private set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                this._modelerSurface = value;

                this._modelerSurface._site = this.Site;

                base.Child = this._modelerSurface;
            }
        }

        /// <summary>
        /// Hides ElementHost.Child behind a read-only property, so the child can only change
        /// through the ModelerSurface setter, which sets the site as well.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public new ModelerSurface Child
        {
            get
            {
                return this._modelerSurface;
            }
        }
    }
}
