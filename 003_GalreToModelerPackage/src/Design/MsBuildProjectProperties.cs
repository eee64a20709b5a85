/*
 * Holds four source-control strings for a project and tracks whether any of them changed. Each
 * setter compares the new value with the stored one. Only when they differ does it store the value
 * and set IsDirty. Nothing in this class clears IsDirty, so it stays true until other code resets
 * it.
 */
using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Model.Design;

namespace GalreTo.Modeler.Package.Design
{
    class MsBuildProjectProperties
    {
        private string _sccProjectName;
        private string _sccAuxPath;
        private string _sccLocalPath;
        private string _sccProvider;

        /// <summary>
        /// Becomes true on any effective property change; assigning an equal value leaves it as it
        /// is. The setter is internal so owning code can reset it.
        /// </summary>
        internal bool IsDirty
        {
            get;
            set;
        }

        public string SccProjectName
        {
            get
            {
                return this._sccProjectName;
            }
            set
            {
                // String equality compares contents, so assigning an equal string, or null over
                // null, does not mark the object dirty, while null over an empty string does.
                if (value == this._sccProjectName)
                {
                    return;
                }
                this._sccProjectName = value;
                this.IsDirty = true;
            }
        }

        public string SccAuxPath
        {
            get
            {
                return this._sccAuxPath;
            }
            set
            {
                // The same change check as SccProjectName: an equal value returns early and leaves
                // IsDirty untouched.
                if (value == this._sccAuxPath)
                {
                    return;
                }
                this._sccAuxPath = value;
                this.IsDirty = true;
            }
        }

        public string SccLocalPath
        {
            get
            {
                return this._sccLocalPath;
            }
            set
            {
                if (value == this._sccLocalPath)
                {
                    return;
                }
                this._sccLocalPath = value;
                this.IsDirty = true;
            }
        }

        public string SccProvider
        {
            get
            {
                return this._sccProvider;
            }
            set
            {
                if (value == this._sccProvider)
                {
                    return;
                }
                this._sccProvider = value;
                this.IsDirty = true;
            }
        }
    }
}
