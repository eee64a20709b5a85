/*
 * Implements the COM property page interface on top of a WinForms control that subclasses supply.
 * The frame gives the page its site, then the objects to edit through SetObjects, which fills
 * ProjectConfigurations with one slot per object and raises ConfigurationChanged. Activate parents
 * and sizes the control, Show and Deactivate toggle its visibility, and Apply calls the subclass's
 * ApplyChanges only when the first configuration reports dirty. Status changes reach the site only
 * while the page is active, and most interface calls report exceptions before rethrowing them.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;

using GalreTo.Modeler.Package.Utilities;

namespace GalreTo.Modeler.Package.PropertyPages
{
    [ComVisible(true)]
    [Guid("00000005-0009-0000-0000-000000c0def1")]
    public abstract class BasePropertyPage : IPropertyPage
    {
        /// <summary>
        /// Supplied by the frame through SetPageSite; it is null before that call and again once
        /// the frame clears it.
        /// </summary>
        private IPropertyPageSite _site;
        private string _name;

        
        /// <summary>
        /// Raised after every SetObjects call, including one with null objects; controls subscribe
        /// through BasePropertyPageControl.Page.
        /// </summary>
        public event EventHandler ConfigurationChanged;

        protected BasePropertyPage()
        {
        }

        /// <summary>
        /// Defaults to the type name without a trailing "PropertyPage", so GeneralPropertyPage
        /// would give "General". A class named just "PropertyPage" keeps the full name because the
        /// remainder would be empty.
        /// </summary>
        protected string Name
        {
            get
            {
                if (_name == null)
                {
                    _name = GetType().Name;
                    if (_name.EndsWith("PropertyPage"))
                    {
                        string tempName = _name.Substring(0, _name.Length - "PropertyPage".Length);
                        if (tempName.Length > 0)
                        {
                            _name = tempName;
                        }
                    }
                }
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Must be assigned before the frame activates the page, because Activate, Show and
        /// Deactivate use it without a null check.
        /// </summary>
        public BasePropertyPageControl Control
        {
            get;
            set;
        }

        public bool IsActive
        {
            get;
            private set;
        }

        /// <summary>
        /// Holds one entry per object passed to SetObjects, with null wherever the object is not a
        /// ProjectConfiguration.
        /// </summary>
        internal ProjectConfiguration[] ProjectConfigurations
        {
            get;
            private set;
        }

        internal ProjectConfiguration FirstProjectConfiguration
        {
            get
            {
                if (ProjectConfigurations == null || ProjectConfigurations.Length == 0)
                {
                    return null;
                }
                return ProjectConfigurations[0];
            }
        }

        /// <summary>
        /// Only the first configuration decides dirtiness; with no configurations the page counts
        /// as clean.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                if (FirstProjectConfiguration == null)
                {
                    return false;
                }
                return FirstProjectConfiguration.IsDirty;
            }
        }

        internal void OnStatusChange(NativeMethods.PropPageStatus status)
        {
            // Nothing is sent while the page is inactive or has no site, so status raised before
            // Activate is dropped.
            if (_site != null && IsActive)
            {
                _site.OnStatusChange((uint)status);
            }
        }

        void IPropertyPage.Activate(IntPtr hWndParent, RECT[] pRect, int bModal)
        {
            try
            {
                // CreateControl makes the native handle exist, so SetParent below receives a real
                // window.
                this.Control.CreateControl();
                this.Control.Visible = true;
                if(hWndParent != IntPtr.Zero)
                {
                    // Reparents the control into the frame's window; with a zero parent the
                    // control keeps its current parent.
                    NativeMethods.SetParent(this.Control.Handle, hWndParent);
                }

                if (pRect != null && pRect.Length > 0)
                {
                    Move(pRect[0]);
                }

                IsActive = true;
            }
            catch (Exception e)
            {
                Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        private void Move(RECT rect)
        {
            // RECT gives edges while Rectangle takes a size; for example, left 10 and right 560
            // give a width of 550.
            Control.Bounds = new System.Drawing.Rectangle(rect.left, rect.top, rect.right - rect.left, rect.bottom - rect.top);
        }

        int IPropertyPage.Apply()
        {
            try
            {
                // A clean page returns S_OK without calling ApplyChanges. When ApplyChanges
                // returns false, the page reports Dirty and returns S_FALSE.
                if (IsDirty)
                {
                    bool result = ApplyChanges();
                    OnStatusChange(result ? NativeMethods.PropPageStatus.Clean : NativeMethods.PropPageStatus.Dirty);
                    return result ? VSConstants.S_OK : VSConstants.S_FALSE;
                }

                return VSConstants.S_OK;
            }
            catch (Exception e)
            {
                Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        void IPropertyPage.Deactivate()
        {
            try
            {
                // Hides the control so Activate can show the same instance again.
                this.Control.Visible = false;
                IsActive = false;
            }
            catch (Exception e)
            {
                Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        void IPropertyPage.GetPageInfo(PROPPAGEINFO[] pPageInfo)
        {
            try
            {
                // Only the first element is filled: the title comes from Name and the requested
                // size is fixed at 550 by 300.
                if (pPageInfo != null && pPageInfo.Length > 0)
                {
                    PROPPAGEINFO tempInfo = new PROPPAGEINFO();
                    tempInfo.cb = (uint)Marshal.SizeOf(typeof(PROPPAGEINFO));
                    tempInfo.dwHelpContext = 0;
                    tempInfo.pszDocString = null;
                    tempInfo.pszHelpFile = null;
                    tempInfo.pszTitle = Name;
                    tempInfo.SIZE.cx = 550;
                    tempInfo.SIZE.cy = 300;
                    pPageInfo[0] = tempInfo;
                }
            }
            catch (Exception e)
            {
                Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        void IPropertyPage.Help(string pszHelpDir)
        {
        }

        int IPropertyPage.IsPageDirty()
        {
            // Reports Clean to the site when nothing changed. The return follows the interface:
            // S_OK means dirty and S_FALSE means clean.
            if (!IsDirty)
            {
                OnStatusChange(NativeMethods.PropPageStatus.Clean);
            }
            return IsDirty ? VSConstants.S_OK : VSConstants.S_FALSE;
        }

        void IPropertyPage.Move(RECT[] pRect)
        {
            try
            {
                if (pRect != null && pRect.Length > 0)
                {
                    Move(pRect[0]);
                }
            }
            catch (Exception e)
            {
                Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        /// <summary>
        /// The default stores the object only if it is a ProjectConfiguration and null otherwise;
        /// overrides call it to keep the array filled.
        /// </summary>
        protected virtual void SetObject(int index, object obj)
        {
            ProjectConfigurations[index] = obj as ProjectConfiguration;
        }

        void IPropertyPage.SetObjects(uint cObjects, object[] ppunk)
        {
            try
            {
                if (ppunk != null)
                {
                    // The array is rebuilt on every call, dropping earlier configurations, and its
                    // size follows ppunk.Length rather than cObjects.
                    ProjectConfigurations = new ProjectConfiguration[ppunk.Length];
                    for (int index = 0; index < ppunk.Length; index++)
                    {
                        SetObject(index, ppunk[index]);
                    }
                }
                else
                {
                    ProjectConfigurations = null;
                }
                OnConfigurationChanged(this, EventArgs.Empty);
            }
            catch (Exception e)
            {
                Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        protected virtual void OnConfigurationChanged(object sender, EventArgs e)
        {
            if (ConfigurationChanged != null)
            {
                ConfigurationChanged(sender, e);
            }
        }

        void IPropertyPage.SetPageSite(IPropertyPageSite pPageSite)
        {
            _site = pPageSite;
            // The frame clears the site before it releases the page, so the control that
            // Deactivate only hides is disposed here.
            if (pPageSite == null && this.Control != null)
            {
                this.Control.Dispose();
            }
        }

        void IPropertyPage.Show(uint nCmdShow)
        {
            try
            {
                // Any command other than 0 makes the control visible.
                if (nCmdShow == 0) // SW_HIDE
                {
                    this.Control.Visible = false;
                    this.Control.Hide();
                }
                else
                {
                    this.Control.Visible = true;
                    this.Control.Show();
                }
                this.Control.Refresh();
            }
            catch (Exception e)
            {
                Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        int IPropertyPage.TranslateAccelerator(MSG[] pMsg)
        {
            try
            {
                // Keystrokes are never handled here; S_FALSE leaves them to the frame.
                return VSConstants.S_FALSE;
            }
            catch(Exception e)
            {
                Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                return VsUtilities.ReturnFail(Diagnostics.TraceLevel.Error);
            }
        }

        public abstract bool ApplyChanges();
    }
}
