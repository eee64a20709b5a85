/*
 * Shows one Pattern of the model as a node in the Visual Studio solution tree, on top of
 * CfxPartBasedNode. Removing or deleting the node first runs the base node behaviour, then takes
 * the pattern's import out of the project package and drops the pattern from the project's
 * Patterns collection. System patterns are locked: they cannot be deleted, renamed or saved, the
 * property browser shows them through a read-only descriptor, and their editor frames are set
 * read-only. Opening and saving go through the pattern's part file, or through an editor doc data
 * object that arrives as a COM pointer.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Model.Packaging;
using GalreTo.Model.Common.Packaging;

using GalreTo.Runtime.Utilities;

using GalreTo.Modeler.Package.Utilities;
using GalreTo.Model.Common.Design;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Runtime.Diagnostics;
using SR = GalreTo.Modeler.Package.Resources.Strings;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Package.Design;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

#endregion

namespace GalreTo.Modeler.Package
{
    [Guid("00000005-0023-0000-0000-000000c0def1")]
    [ComVisible(true)]
    public class CfxPatternNode : CfxPartBasedNode
    {
        /// <summary>
        /// Passes a null name, so the other constructor uses pattern.Name as the display name.
        /// </summary>
        public CfxPatternNode(CfxPatternsNode patterns, Pattern pattern)
            : this(patterns, null, pattern)
        {
        }

        /// <summary>
        /// A null name falls back to pattern.Name, and pattern.PartPath becomes the node's part
        /// path; a null pattern throws NullReferenceException when these members are read.
        /// </summary>
        public CfxPatternNode(CfxPatternsNode patterns, string name, Pattern pattern)
            : base(patterns, name == null ? pattern.Name : name, pattern, pattern.PartPath)
        {
        }

        /// <summary>
        /// Remove is allowed for every pattern, including system and imported ones; only Delete is
        /// restricted.
        /// </summary>
        public override bool CanRemove(bool allowUi)
        {
            return true;
        }

        /// <summary>
        /// Delete is refused for system patterns and for imported ones, so only patterns defined in
        /// the model itself can be deleted.
        /// </summary>
        public override bool CanDelete(bool allowUi)
        {
            if (IsSystem)
                return false;
            return !ModelNode.IsImport;
        }

        public override bool CanRename(bool allowUi)
        {
            if (IsSystem)
                return false;
            return base.CanRename(allowUi);
        }

        /// <summary>
        /// The base node is removed first. Import cleanup is skipped while the project is closing,
        /// but the pattern still leaves Project.Patterns in both cases.
        /// </summary>
        public override void Remove()
        {
            base.Remove();
            if (ProjectNode.IsClosing == false)
            {
                // remove pattern import
                if (ModelNode.IsCompiled == true)
                {
                    // Compiled patterns are imported by type name, so they are removed by TypeName
                    // rather than by path.
                    ModelNode.Project.Package.RemoveCompiledImport(ModelNode.TypeName);
                }
                else
                {
                    // PartPath is made portable relative to the package directory. When that gives
                    // null, the RemoveImport overload that takes the Pattern itself is used
                    // instead.
                    String path = GalreTo.Model.Common.Packaging.Part.GetPortablePath(ModelNode.PartPath, ModelNode.Part.Package.DirectoryPath);
                    if (path != null)
                        ModelNode.Project.Package.RemoveImport(path);
                    else
                        ModelNode.Project.Package.RemoveImport(ModelNode);
                }
            }
            ModelNode.Project.Patterns.Remove(ModelNode);
        }

        /// <summary>
        /// Unlike Remove, this removes a model-defined pattern's part from the package parts and
        /// also removes any import recorded under that part's absolute file path.
        /// </summary>
        public override void Delete(bool allowUi)
        {
            base.Delete(allowUi);
            if (ModelNode.IsImport == true)
            {
                // it should never happen, because CanDelete() == false
                String path = GalreTo.Model.Common.Packaging.Part.GetPortablePath(ModelNode.PartPath, ModelNode.Part.Package.DirectoryPath);
                ModelNode.Project.Package.RemoveImport(path);
            }
            else
            {
                // Taking the part out of Package.Parts is what deletes the pattern's content, not
                // just its tree node.
                ModelNode.Project.Package.Parts.Remove(ModelNode.Part);
                if (ModelNode.Part.AbsoluteFilePath != null)
                {
                    ModelNode.Project.Package.RemoveImport(ModelNode.Part.AbsoluteFilePath);
                }
            }
            ModelNode.Project.Patterns.Remove(ModelNode);
        }

        protected override string ModelNodeName
        {
            get
            {
                return ModelNode.Name;
            }
            set
            {
                ModelNode.Name = value;
            }
        }

        /// <summary>
        /// Only a system pattern with a non-null browser gets the read-only descriptor; every other
        /// case uses the base descriptor.
        /// </summary>
        protected override ModelFilteredTypeDescriptor GetBrowserFilteredTypeDescriptor(object browser)
        {
            if (browser != null && this.IsSystem)
            {
                return new SystemPatternDescriptor(browser.GetType());
            }
            return base.GetBrowserFilteredTypeDescriptor(browser);
        }

        /// <summary>
        /// Property filter for system patterns: every property of the browsed type is wrapped in a
        /// ReadOnlyPropertyDescriptor, so none can be edited in the property grid.
        /// </summary>
        internal class SystemPatternDescriptor : ModelFilteredTypeDescriptor
        {
            public SystemPatternDescriptor(Type type)
                : base(type)
            {
            }

            protected override PropertyDescriptorCollection InitializeProperties(PropertyDescriptorCollection originalProperties)
            {
                List<PropertyDescriptor> properties = new List<PropertyDescriptor>();
                foreach (PropertyDescriptor originalProperty in originalProperties)
                {
                    // internal System properties are read-only: use a read-only descriptor
                    Boolean newMembers = originalProperty.Name == "RendererDescriptors" || originalProperty.Name == "Messages" || originalProperty.Name == "Descriptors";
                    // Only the three collection properties named here pass true as the second
                    // argument. For example "Messages" gives true and "Name" gives false.
                    properties.Add(new ReadOnlyPropertyDescriptor(originalProperty, newMembers));
                }
                return new PropertyDescriptorCollection(properties.ToArray());
            }
        }

        /// <summary>
        /// Returns false when no model node is attached, so callers such as CanDelete and Save
        /// treat a detached node as non-system.
        /// </summary>
        public Boolean IsSystem
        {
            get
            {
                if (this.ModelNode == null)
                    return false;
                return this.ModelNode.IsSystem;
            }
        }

        /// <summary>
        /// Hides the base ModelNode and casts it to Pattern; the cast throws InvalidCastException
        /// if the base holds a non-null object of another type.
        /// </summary>
        public new Pattern ModelNode
        {
            get
            {
                return (Pattern)base.ModelNode;
            }
        }

        /// <summary>
        /// Pattern files open in the XML editor.
        /// </summary>
        public override Guid EditorTypeGuid
        {
            get
            {
                return Constants.GuidXmlEditor;
            }
        }

        public override Guid MenuCommandSet
        {
            get
            {
                return Constants.GuidPackageCmdSet;
            }
        }

        public override int MenuCommandId
        {
            get
            {
                return 280;
            }
        }

        /// <summary>
        /// A non-compiled pattern whose PartPath is set but whose file is missing gets the fixed
        /// index 13. For example, PartPath "p.xml" with the file deleted and IsCompiled false gives
        /// 13. Compiled patterns and patterns without a path ask ImageLibrary.
        /// </summary>
        public override Int32 ImageIndex
        {
            get
            {
                if (this.ModelNode.PartPath != null && IOUtilities.FileExists(this.ModelNode.PartPath) == false && this.ModelNode.IsCompiled == false)
                    return 13;
                return ImageLibrary.GetImageIndex(this.ModelNode);
            }
        }

        /// <summary>
        /// When the base has no part node, it is looked up in the project's PartsNode on each read
        /// and is not stored.
        /// </summary>
        public override CfxPartNodeBase PartNode
        {
            get
            {
                if (base.PartNode == null)
                    return this.ProjectNode.PartsNode.GetPartNode(this.ModelNode);
                return base.PartNode;
            }
            internal set
            {
                base.PartNode = value;
            }
        }

        /// <summary>
        /// Passed as the callback to VsUtilities.OpenEditor in OpenEditor, so a system pattern's
        /// frame becomes read-only right after it opens.
        /// </summary>
        protected override void OnOpenEditor(Guid editorType, Guid logicalViewType, IVsWindowFrame frame)
        {
            if (IsSystem == true)  // can not save refferenced packages: editable system templates
                VsUtilities.SetReadOnly(frame);
        }

        /// <summary>
        /// Only imported patterns have their own file to open. A pattern defined in the model
        /// returns without opening anything.
        /// </summary>
        public override void OpenEditor(Guid editorType, Guid logicalViewType)
        {
            if (this.ModelNode.IsImport == false) // pattern is in the model : nothing to do...
                return;

            // pattern is external, it's an import or in a reference
            CfxPartNode part = this.ProjectNode.PartsNode.GetPartNode(this.ModelNode);
            // When a part node exists, it is selected and the open is delegated to it, so the
            // editor belongs to that part node rather than to this one.
            if (part != null)
            {
                VsUtilities.SelectItem(this.ProjectNode.Site, this.ProjectNode, part.Id);
                part.OpenEditor(editorType, logicalViewType);
                return;
            }

            // Otherwise PartPath is opened under this node's Id, inside
            // ProjectNode.RunWithoutModelPartChanges.
            this.ProjectNode.RunWithoutModelPartChanges(() => VsUtilities.OpenEditor(this.ProjectNode.OleSite, this.ProjectNode, this.Id, this.ModelNode.PartPath, editorType, logicalViewType, OnOpenEditor));
        }

        // is called when double clicking a node in solution explorer, or pressing enter
        public override void DoDefaultAction()
        {
            // Non-imported patterns ignore the default action.
            if (this.ModelNode.IsImport == false)
                return;
            if (IOUtilities.FileExists(this.ModelNode.PartPath) == true)
            {
                this.OpenEditor();
                return;
            }
            // A compiled pattern with no file on disk is ignored silently; any other missing file
            // shows an error with only the file name.
            if (this.ModelNode.IsCompiled == true)
                return;
            VsUtilities.ShowFileErrorMessageBox(this.ProjectNode.Site, Path.GetFileName(this.ModelNode.PartPath));
        }

        /// <summary>
        /// Hook with an empty body; Save calls it after the save paths.
        /// </summary>
        protected virtual void OnSavedFile(String filePath)
        {
        }

        /// <summary>
        /// Returns false for system patterns, for a pattern with no ProjectPart, or when
        /// CanSave(true) refuses. A null filePath throws, but only after the system check.
        /// </summary>
        protected virtual Boolean SaveFile(String filePath)
        {
            if (IsSystem)
                return false;
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            // do not call base
            ProjectPart part = this.ModelNode.ProjectPart;
            if (part == null)
                return false;

            Tracer.TraceRanges.Trace(TraceLevel.PatternNode, "START Url:" + this.Url + " File:" + filePath);
            if (this.CanSave(true) == false)
                return false;

            // Writes the whole project part to filePath as XML in the current project version,
            // with real imports.
            part.Save(filePath, null, ProjectSaveOptions.UseRealImports | ProjectSaveOptions.CurrentProjectVersion | ProjectSaveOptions.Xml);

            Tracer.TraceRanges.Trace(TraceLevel.PartNode, "END Url:" + this.Url + " File:" + filePath);
            return true;
        }

        protected virtual void BeforeSaveDirtyDocData(IVsPersistDocData docData)
        {
        }

        /// <summary>
        /// Has two modes. A zero docData saves the part straight to a file; otherwise docData
        /// points to an editor's doc data object, and the save goes through that object.
        /// </summary>
        protected override Boolean Save(VSSAVEFLAGS flags, String silentSaveAsName, IntPtr docData)
        {
            if (IsSystem)
                return false;

            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.PatternNode, "flags:" + flags + " docData:" + docData + " url:" + this.Url + " silentSaveAsName:" + silentSaveAsName);

                // save to file
                if (docData == IntPtr.Zero)
                {
                    // An empty save-as name falls back to the node's Url. OnSavedFile runs even
                    // when SaveFile returns false.
                    if (string.IsNullOrEmpty(silentSaveAsName))
                        silentSaveAsName = this.Url;
                    Boolean r = SaveFile(silentSaveAsName);
                    OnSavedFile(silentSaveAsName);
                    return r;
                }

                // save to IsDocDataDirty
                String newFile = null;
                Int32 cancelled = 0;
                String file = null;
                // Gets the managed wrapper for the doc data COM pointer, so it can be cast to the
                // shell persistence interfaces.
                Object d = Marshal.GetObjectForIUnknown(docData);

                // For a copy, the shell writes the doc data to silentSaveAsName, and that name is
                // later passed to OnSavedFile.
                if ((flags & VSSAVEFLAGS.VSSAVE_SaveCopyAs) == VSSAVEFLAGS.VSSAVE_SaveCopyAs)
                {
                    file = silentSaveAsName;
                    IPersistFileFormat ff = d as IPersistFileFormat;
                    if (ff != null)
                    {
                        IVsUIShell shell = (IVsUIShell)ProjectNode.Site.GetService(typeof(SVsUIShell));
                        if ((flags & VSSAVEFLAGS.VSSAVE_SaveCopyAs) == VSSAVEFLAGS.VSSAVE_SaveCopyAs)
                        {
                            Tracer.TraceRanges.Trace(TraceLevel.PatternNode, "SaveDocDataToFile ff:" + ff);
                            VsUtilities.ThrowOnFailure(shell.SaveDocDataToFile(flags, ff, silentSaveAsName, out newFile, out cancelled));
                        }
                    }
                }
                else if ((flags & (VSSAVEFLAGS.VSSAVE_SilentSave | VSSAVEFLAGS.VSSAVE_SaveCopyAs)) == (VSSAVEFLAGS.VSSAVE_SilentSave | VSSAVEFLAGS.VSSAVE_SaveCopyAs))
                {
                    // NOT implemented !!
                    Tracer.TraceRanges.Trace(TraceLevel.PatternNode, "E_NOTIMPL SaveCopyAs");
                }
                else
                {
                    // Otherwise the doc data saves itself, but only when it reports changes. A
                    // clean document skips the save and the method returns true.
                    IVsPersistDocData dd = (IVsPersistDocData)d;
                    Int32 dirty;
                    dd.IsDocDataDirty(out dirty);
                    Tracer.TraceRanges.Trace(TraceLevel.PatternNode, "SaveDocData dd:" + Tracer.GetComObjectTypeName(dd) + " dirty:" + dirty);
                    // if the doc is dirty, dd.SaveDocData will ask to user // and will return E_ABORT: do not throw exception
                    if (dirty != 0)
                    {
                        this.BeforeSaveDirtyDocData(dd);
                        // A prompt cancelled by the user is not an error here; it is reported
                        // through cancelled instead.
                        Int32 hr = dd.SaveDocData(flags, out file, out cancelled);
                        if (hr != VSConstants.S_OK && hr != VSConstants.OLE_E_PROMPTSAVECANCELLED)
                        {
                            // This one failure code is only traced as discarding the in-memory
                            // changes; any other failure is thrown.
                            if (hr == unchecked((Int32)0x80041009))
                            {
                                Tracer.TraceRanges.Trace(TraceLevel.PatternNode, "discard in memory changes");
                            }
                            else
                                VsUtilities.ThrowOnFailure(hr);
                        }
                    }
                }

                Tracer.TraceRanges.Trace(TraceLevel.PatternNode, "canceled:" + cancelled + " docNew:" + newFile);
                // OnSavedFile runs only for a save that was not cancelled, and file can still be
                // null when nothing was written.
                if (cancelled == 0)
                {
                    this.OnSavedFile(file);
                }

                return cancelled == 0;
            }
            catch (Exception e)
            {
                // Reports the exception with the flags and save-as name, then rethrows it with its
                // stack intact.
                ExceptionHandler.Current.Report(e, new KeyValuePair<string, object>("flags", flags), new KeyValuePair<string, object>("silentSaveAsName", silentSaveAsName));
                throw;
            }
        }
    }
}
