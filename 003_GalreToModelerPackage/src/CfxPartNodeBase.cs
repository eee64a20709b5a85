/*
 * Represents one project part file as a node in the Visual Studio solution hierarchy, linking the
 * part's in-memory model to a text document in the running document table. The constructor creates
 * text document data for the part's path, takes an edit lock on it, and subscribes to the table's
 * show and reload events; Dispose undoes each of these. When a window for the part is about to be
 * shown, unsaved model changes are serialized into the editor buffer, and a stored version number
 * keeps the same version from being written twice. After an in-editor save, the model is refreshed
 * from the XML while the reverse sync is switched off.
 */
namespace GalreTo.Modeler.Package;

using System;
using System.IO;
using System.Collections.Generic;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

using GalreTo.Runtime.Utilities;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Modeler.Design;
using System.Runtime.InteropServices;
using GalreTo.Model.Packaging;
using GalreTo.Model.Common.Packaging;
using System.Threading;
using System.Text;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Model;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Modeler.Package.Resources;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

public abstract class CfxPartNodeBase : CfxFileBasedNode
{
    /// <summary>
    /// Tracks the buffer of the most recently shown editor window for this part; it is replaced on
    /// each show and disposed in Dispose.
    /// </summary>
    private XmlLineEvents _lineEvents;
    /// <summary>
    /// Document data created in the constructor and closed in Dispose.
    /// </summary>
    private IVsPersistDocData _partData;
    /// <summary>
    /// Part version whose dirty text was last written into an editor buffer; starting at -1 makes
    /// the first comparison in UpdateDirtyText differ unless the part's version is itself -1.
    /// </summary>
    private long _partVersion = -1;

	protected CfxPartNodeBase(CfxNode parentNode, ProjectPart part) : base(parentNode, Path.GetFileName(part.FilePath), part.AbsoluteFilePath)
	{
        Part = part;

        // When creation returns null, no lock is registered, and Dispose then skips the unlock if
        // DocCookie is zero.
        _partData = TextDocDataWrapper.CreateTextDocumentData(this.Url);

        if (_partData != null)
        {
            // Registers the document, or locks it if it is already in the table, with this node as
            // owner; the returned cookie is released in Dispose.
            this.DocCookie = ProjectNode.Factory.Rdt.RegisterOrLockDocument(_VSRDTFLAGS.RDT_EditLock, this.Url, this, Marshal.GetIUnknownForObject(_partData));
        }

        // These are factory-wide events, so every node receives notifications for every document
        // and filters by Url. The handlers must be removed in Dispose, or the factory keeps this
        // node reachable.
        ProjectNode.Factory.Rdt.OnBeforeDocumentWindowShow += OnBeforeDocumentWindowShow;
        ProjectNode.Factory.Rdt.OnReloaded += OnReloaded;
	}

    private void OnReloaded(object sender, RdiEventArgs e)
    {
        if (e.Url == null)
            return;

        // Ordinal, case-insensitive match, so C:\P\A.cfp and c:\p\a.cfp count as the same
        // document.
        if (string.Compare(e.Url, this.Url, StringComparison.OrdinalIgnoreCase) == 0)
        {
            Tracer.TraceRanges.Trace(TraceLevel.PartNode, "url:" + this.Url);
            this.OnReloaded();
        }
    }

    /// <summary>
    /// Hook for subclasses, called only when the reloaded document's Url matches this node; the
    /// base version only traces.
    /// </summary>
    protected virtual void OnReloaded()
    {
        Tracer.TraceRanges.Trace(TraceLevel.DocHolder, "Url:" + this.Url);
    }

    private void OnBeforeDocumentWindowShow(object sender, RdiShowEventArgs e)
    {
        // Uses exact string equality, unlike the case-insensitive match in the reload handler.
        if (e.Url != this.Url)
            return;

        // Writes unsaved model changes into the buffer before the window appears, so the editor
        // shows the in-memory state rather than the file on disk.
        if (e.Frame != null)
            this.UpdateDirtyText(e.Frame);

        // The remaining steps attach XML line tracking only when the option to select properties
        // from the XML is on.
        if (!Options.Current.SelectPropertiesFromXml)
            return;

        object objectCode;
        // Only text editors expose a code window as the document view; any other view leaves
        // codeWindow null and the method returns.
        VsUtilities.ThrowOnFailure(e.Frame.GetProperty((int)(__VSFPROPID.VSFPROPID_DocView), out objectCode));
        IVsCodeWindow codeWindow = objectCode as IVsCodeWindow;

        if (codeWindow == null)
            return;

        IVsTextView primaryView;
        codeWindow.GetPrimaryView(out primaryView);

        IVsTextLines buffer;
        codeWindow.GetBuffer(out buffer);

        if (buffer == null)
            return;

        // Disposing the previous tracker first keeps at most one XmlLineEvents per node, attached
        // to the latest shown window.
        if (_lineEvents != null)
        {
            _lineEvents.Dispose();
            _lineEvents = null;
        }

        _lineEvents = new XmlLineEvents(this, e.Frame, codeWindow, primaryView, buffer);
    }

    public override bool HasPart
    {
        get { return true; }
    }

    #region F1Help

    public override void F1Help()
    {
        ProjectNode.ShowHelp(Part);
    }

    #endregion

    public ProjectPart Part { get; private set; }

    #region IVsHierarchyItem

    public override int MenuCommandId
    {
        get { return 1072; }
    }

    public override Guid MenuCommandSet
    {
        get { return VsMenus.guidSHLMainMenu; }
    }

    public override Guid ItemTypeGuid
    {
        get { return VSConstants.GUID_ItemType_PhysicalFile; }
    }

    #endregion

    public override PerceivedType PerceivedType
    {
        get { return PerceivedType.Text; }
    }

    /// <summary>
    /// Dirty when either the model part has unsaved changes or the base node reports dirty.
    /// </summary>
    public override bool IsDirty
    {
        get
        {
            if ((this.Part != null) && this.Part.IsDirty)
            {
                return true;
            }

            return base.IsDirty;
        }
    }

    public override object Browser
    {
        get { return this.Part; }
    }

    /// <summary>
    /// The checks run in a fixed order: a missing file takes priority over everything, then the
    /// project part, default part, dependency and model; anything else shows as plain XML. A null
    /// Url skips the missing-file test.
    /// </summary>
    public override int ImageIndex
    {
        get
        {
            if ((this.Url != null) && (!File.Exists(this.Url)))
            {
                return (int)CfxImageName.MissingDocument;
            }
            if (this.IsProject)
            {
                return (int)CfxImageName.CodeFluentProject;
            }
            if (this.IsDefault)
            {
                return (int)CfxImageName.GeneratedLibrary;
            }
            if (this.Part.PartType == ProjectPartType.Dependency)
            {
                return (int)CfxImageName.Dependency;
            }
            if (this.Part.IsModel)
            {
                return (int)CfxImageName.Model;
            }

            return (int)CfxImageName.XmlFile;
        }
    }

    public override Guid EditorTypeGuid
    {
        get
        {
            return Constants.GuidXmlEditor;
        }
    }

    public bool IsDefault
    {
        get
        {
            return this.Part == this.ProjectNode.PartsNode.DefaultPartNode.Part;
        }
    }

    public bool IsProject
    {
        get
        {
            return this.Part == this.ProjectNode.PartsNode.ProjectPartNode.Part;
        }
    }

    /// <summary>
    /// The editor is opened through RunWithoutFileChanges; when the file is missing, an error box
    /// names just the file.
    /// </summary>
    public override void DoDefaultAction()
    {
        // Open the item using the standard editor
        if (IOUtilities.FileExists(this.Url))
        {
            this.RunWithoutFileChanges(new ThreadStart(delegate()
                                                       {
                                                           this.OpenEditor();
                                                       }));
        }
        else
        {
            VsUtilities.ShowFileErrorMessageBox(this.ProjectNode.Site, Path.GetFileName(this.Url));
        }
    }

    /// <summary>
    /// Produces the text that editor buffers receive in place of the file contents; nothing is
    /// written to disk here.
    /// </summary>
    public static string GetDirtyText(ProjectPart part)
    {
        if (part == null)
        {
            throw new ArgumentNullException("part");
        }

        ProjectSaveOptions options = ProjectSaveOptions.OriginalFormat | ProjectSaveOptions.KeepDirty | ProjectSaveOptions.AddImportsFromFile | ProjectSaveOptions.AddImportsFromModelDocument;
        // AddImportsFromFile is cleared from the preset, so the text produced here never
        // carries it, even though the preset includes it.
        options &= ~ProjectSaveOptions.AddImportsFromFile;

        return part.SaveAsText(options);
    }

    /// <summary>
    /// Writes only when the part is dirty, CanEdit allows it, and the version differs from the last
    /// one written. Example: with Version 5 and _partVersion 5 nothing happens; once Version
    /// becomes 6, the next show writes the text and records 6.
    /// </summary>
    public void UpdateDirtyText(IVsWindowFrame frame)
    {
        if (this.Part == null)
            return;

        Tracer.TraceRanges.Trace(TraceLevel.PartNode, "Part.IsDirty:" + this.Part.IsDirty + " Part.Version:" + this.Part.Version + " _partVersion:" + _partVersion);

        if (this.Part.IsDirty)
        {
            if (!this.CanEdit(true))
            {
                return;
            }

            long partVersion = this.Part.Version;

            if (this._partVersion != partVersion)
            {
                UpdateDirtyText(frame, this.Part);
                // Recorded only after the text is set; if SetText throws, the stored version stays
                // old and the next show tries again.
                this._partVersion = partVersion;
            }
        }
    }

    /// <summary>
    /// Replaces the frame's document text with the serialized part, using the frame's last active
    /// view.
    /// </summary>
    private static void UpdateDirtyText(IVsWindowFrame frame, ProjectPart part)
    {
        object docData;
        VsUtilities.ThrowOnFailure(frame.GetProperty((int)(__VSFPROPID.VSFPROPID_DocData), out docData));

        Tracer.TraceRanges.Trace(TraceLevel.PartNode, "docData:" + docData);

        TextDocDataWrapper docDataWrapper = new TextDocDataWrapper(docData);

        docDataWrapper.SetText(GetDirtyText(part), VsUtilities.GetLastActiveView(frame));
    }

    #region CanDelete

    /// <summary>
    /// The default part can't be renamed; every other part defers to the base rule.
    /// </summary>
    public override bool CanRename(bool allowUi)
    {
        if (this.IsDefault)
        {
            return false;
        }

        return base.CanRename(allowUi);
    }

    /// <summary>
    /// Default and project parts can never be deleted. Without UI, deletion goes ahead unconfirmed;
    /// with UI, a part that still holds model nodes shows a warning with the node count, and
    /// declining it cancels.
    /// </summary>
    public override bool CanDelete(bool allowUi)
    {
        if (this.IsDefault)
        {
            return false;
        }

        if (this.IsProject)
        {
            return false;
        }

        if (!allowUi)
        {
            return true;
        }

        if (this.Part != null)
        {
            Node[] nodes = this.Part.Nodes;

            if (nodes.Length > 0)
            {
                if (VsUtilities.ShowWarningMessageBox(this.ProjectNode.Site, null, string.Format(Strings.CancelDelete, this.Name, nodes.Length)) == false)
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Parts that hold nodes rely on the warning from CanDelete instead of the standard delete
    /// messages.
    /// </summary>
    public override bool ShowStandardDeleteMessages
    {
        get
        {
            if (this.Part != null)
            {
                if (this.Part.HasNodes)
                {
                    return false;
                }
            }

            return base.ShowStandardDeleteMessages;
        }
    }

    #endregion

    #region IVsUIHierarchy Node Methods

    /// <summary>
    /// Order matters: the editor is closed before the node is removed, then the part leaves the
    /// package's part list, its import is removed, and the document tracker is told the file was
    /// removed.
    /// </summary>
    public override void Delete(bool allowUi)
    {
        // Project and default parts are ignored silently, matching CanDelete.
        if (this.IsProject || this.IsDefault)
            return;

        VsUtilities.CloseEditor(ProjectNode.OleSite, this.Url, (__FRAMECLOSE)66560);

        base.Delete(allowUi);

        ProjectNode.Package.Parts.Remove(this.Part);
        string partPath = this.Part.AbsoluteFilePath;

        if (partPath != null)
        {
            ProjectNode.Package.RemoveImport(partPath);
        }
        this.ProjectNode.DocumentTracker.OnFileRemoved(this.Url, VSREMOVEFILEFLAGS.VSREMOVEFILEFLAGS_NoFlags);
    }

    /// <summary>
    /// The model side changes only after a successful node rename. If this is the package's root
    /// model part, the MSBuild project file is saved with the new name first, then the part renames
    /// itself and fixes imports.
    /// </summary>
    public override bool Rename(string name, ref string url)
    {
        bool result = base.Rename(name, ref url);

        if (result)
        {
            if (this.Part == this.ProjectNode.Package.RootModelPart)
            {
                this.ProjectNode.SaveMsBuildProjectFile(true, this.Name);
            }

            this.Part.Rename(name, PartRenameOptions.FixImports);
        }

        return result;
    }

    #endregion

    public override object GetPropertyValue(__VSHPROPID propertyId, object defaultValue)
    {
        // Builds the save name, e.g. RelativePath Sales.cfp gives 'Sales.cfp' Model Part, or
        // 'Sales.cfp' Surface Part for a dependency part.
        string type = this.Part.PartType == ProjectPartType.Dependency ? "Surface" : "Model";

        if ((int)propertyId == (int)(__VSHPROPID.VSHPROPID_SaveName))
            return "'" + this.Part.RelativePath + "' " + type + " Part";

        return base.GetPropertyValue(propertyId, defaultValue);
    }

    /// <summary>
    /// Writes the model part to filePath with default options and no explicit encoding; returns
    /// false without writing when CanSave refuses.
    /// </summary>
    protected override bool SaveFile(string filePath)
    {
        if (filePath == null)
            throw new ArgumentNullException("filePath");

        Tracer.TraceRanges.Trace(TraceLevel.PartNode, "START Url:" + this.Url + " File:" + filePath);

        if (!this.CanSave(true))
            return false;

        this.Part.Save(filePath, (Encoding)null, ProjectSaveOptions.Default);

        Tracer.TraceRanges.Trace(TraceLevel.PartNode, "END Url:" + this.Url + " File:" + filePath);

        return true;
    }

    /// <summary>
    /// The document data receives the dirty text before saving only when no editor window is open
    /// for the Url; an open window's buffer is left as it is.
    /// </summary>
    protected override void BeforeSaveDirtyDocData(IVsPersistDocData docData)
    {
        IVsWindowFrame frame = VsUtilities.IsDocumentOpen(ProjectNode.OleSite, this.Url);

        Tracer.TraceRanges.Trace(TraceLevel.PartNode, "open? frame:" + frame);

        if (frame == null)
        {
            if (!this.CanEdit(true))
                return;

            Tracer.TraceRanges.Trace(TraceLevel.PartNode, "docData:" + Tracer.GetComObjectTypeName(docData));

            TextDocDataWrapper docDataWrapper = new TextDocDataWrapper(docData);

            docDataWrapper.SetText(CfxPartNodeBase.GetDirtyText(this.Part), VsUtilities.GetLastActiveView(frame));
        }
    }

    /// <summary>
    /// When a visible editor exists and filePath is null with XML-to-model sync on, the part is
    /// reloaded from its XML; the project is parsed for any visible editor. Afterwards the part is
    /// marked clean in the document table whenever it exists.
    /// </summary>
    protected override void OnSavedFile(string filePath)
    {
        var frame = VsUtilities.IsDocumentOpen(this.ProjectNode.OleSite, this.Url);

        Tracer.TraceRanges.Trace(TraceLevel.PartNode, "START OnSavedFile frame:" + frame + " Url:'" + this.Url + "' filePath:'" + filePath + "'");

        if (frame != null && VsUtilities.IsVisible(frame))
        {
            if (filePath == null && this.Part != null && Options.Current.SynchronizeModelFromXml)
            {
                this.ProjectNode.OutputXmlSynchronizer(false, (string)null);

                this.ProjectNode.NoSyncDirtySurfaces(() => 
                {
                    // Options.Current.SynchronizeXmlFromModel tells the code generation model tools to not rewrite the xml
                    Options.Current.RaisePropertyChangedEvents = false;
                    FontsAndColorsOptions.Current.RaisePropertyChangedEvents = false;

                    // Both values are restored in finally, so even a failed refresh puts
                    // model-to-XML sync and link display back to their prior states.
                    bool oldValue = Options.Current.SynchronizeXmlFromModel;
                    bool oldLinks = FontsAndColorsOptions.Current.CurrentSet.ShowLinks;

                    try
                    {
                        Tracer.TraceRanges.Trace(TraceLevel.PartNode, "SynchronizeXmlFromModel:" + oldValue + " SynchronizeModelFromXml:" + Options.Current.SynchronizeModelFromXml);

                        Options.Current.SynchronizeXmlFromModel = false;
                        FontsAndColorsOptions.Current.CurrentSet.ShowLinks = false;

                        // NoErrors and NoValidation are cleared from the project's load options so
                        // that validation runs and errors are collected; for example,
                        // Default|NoErrors becomes Default.
                        var refreshActions = Part.Refresh((Part.Package.Project.LoadOptions & ~ProjectLoadOptions.NoErrors & ~ProjectLoadOptions.NoValidation));
                        this.ProjectNode.OutputXmlSynchronizer(true, refreshActions.Errors);
                    }
                    catch (Exception ex)
                    {
                        // Failures are reported three ways: as an output task that wraps the
                        // exception with the part path, to the exception handler, and in an error
                        // box.
                        ProjectNode.OutputTask(true, new CodeFluentRefreshException(Part.AbsoluteFilePath, ex));
                        ExceptionHandler.Current.Report(ex, new KeyValuePair<string, object>("Part", Part.AbsoluteFilePath));
                        VsUtilities.ShowErrorMessageBox(ProjectNode.Site, "Xml Synchronization", ex);
                    }
                    finally
                    {
                        Options.Current.SynchronizeXmlFromModel = oldValue;
                        FontsAndColorsOptions.Current.CurrentSet.ShowLinks = oldLinks;

                        // Change events are turned back on unconditionally rather than restored to
                        // earlier values.
                        Options.Current.RaisePropertyChangedEvents = true;
                        FontsAndColorsOptions.Current.RaisePropertyChangedEvents = true;
                    }
                });
            }

            this.ProjectNode.Parse();
        }

        if (Part != null)
            ProjectNode.Factory.Rdt.SetDirty(this.Part.AbsoluteFilePath, false);

        Tracer.TraceRanges.Trace(TraceLevel.PartNode, "END OnSavedFile Url:" + this.Url);
    }

    /// <summary>
    /// Teardown runs after base disposal: it unsubscribes the shared events, disposes the line
    /// tracker, releases the constructor's edit lock and closes the document data. Exceptions go to
    /// the exception handler instead of propagating.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        try
        {
            base.Dispose(disposing);

            if (disposing)
            {
                ProjectNode.Factory.Rdt.OnBeforeDocumentWindowShow -= OnBeforeDocumentWindowShow;
                ProjectNode.Factory.Rdt.OnReloaded -= OnReloaded;

                if (_lineEvents != null)
                {
                    _lineEvents.Dispose();
                    _lineEvents = null;
                }

                uint docCookie = this.DocCookie;

                // Zero means no lock is held; resetting the cookie to zero stops a second Dispose
                // from unlocking again.
                if (docCookie != 0)
                {
                    _VSRDTFLAGS flags = _VSRDTFLAGS.RDT_EditLock | _VSRDTFLAGS.RDT_RequestUnlock;

                    ProjectNode.Factory.Rdt.UnlockDocument(flags, docCookie);

                    this.DocCookie = 0;
                }

                if (_partData != null)
                {
                    try
                    {
                        // Errors from Close are swallowed so that the field is still cleared.
                        _partData.Close();
                    }
                    catch
                    {
                    } // ignore: #240817

                    _partData = null;
                }
            }
        }
        catch (Exception e)
        {
            ExceptionHandler.HandleException(e);
        }
    }
}
