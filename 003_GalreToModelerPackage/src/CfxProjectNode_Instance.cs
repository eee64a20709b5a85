/*
 * Creates project files from templates and implements the Visual Studio IVsProject, IVsProject2,
 * IVsProject3, IVsProjectBuildSystem and IDisposable members for the project node. Template
 * creation takes one of two routes. A part-project template has its referenced model package
 * copied next to the target, with its text files rewritten. Every template then has its own text
 * written to the target with replacements applied. The IVsProject and IVsProject2 methods forward
 * to the IVsProject3 ones, which look up nodes by item id or moniker through GetNode. OpenItem and
 * ReopenItem funnel into the private OpenItemWithSpecific, which asks the shell's
 * IVsUIShellOpenDocument service to open the editor. Most members report exceptions through
 * ExceptionHandler.Current and return a failure HRESULT instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using VSShellInterop = Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Packaging;
using GalreTo.Runtime.Utilities;
using GalreTo.Modeler.Diagnostics;
using PkgUtilities = GalreTo.Modeler.Package.Utilities;
using GalreTo.Modeler.Utilities;
using GalreTo.Runtime.Diagnostics;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package
{
	public partial class CfxProjectNode
	{
        /// <summary>
        /// Builds the file at filePath from templateFilePath in up to two phases. The optional
        /// package phase copies the model package named by a RootModelPart item into the target
        /// directory, applies namespace replacement to text files, and renames the model file after
        /// defaultNamespace. The final phase always writes the template text itself, after the
        /// five-argument ProcessReplacement, to filePath as UTF-8.
        /// </summary>
        internal void CreateFileFromTemplate(string templateFilePath, string filePath, string name, string defaultNamespace)
        {
            // The existing target is removed before anything else, so a stale file cannot survive
            // even when the package phase fails and only the final write runs.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            // Only templates whose extension is a part-project extension take the package path;
            // every other template goes straight to the plain text substitution at the end.
            if (Part.IsPartProjectExtension(templateFilePath))
            {
                XmlDocument templateFileDoc = new XmlDocument();
                // Loading, copying and rewriting share one try block. Any exception is traced,
                // reported with the four arguments and swallowed, so the final template write
                // below still runs.
                try
                {
                    templateFileDoc.Load(templateFilePath);
                    // The msb prefix resolves through MsBuildNamespaceManager. Only the first
                    // RootModelPart item under the Project root's ItemGroups is used, and if none
                    // exists no package is copied.
                    XmlElement modelPart = templateFileDoc.SelectSingleNode("./msb:Project/msb:ItemGroup/msb:RootModelPart", GalreTo.Model.Common.Constants.MsBuildNamespaceManager) as XmlElement;

                    if (modelPart != null)
                    {
                        // The null default means a RootModelPart without an Include attribute is
                        // skipped silently.
                        string includePath =
                            XmlUtilities.GetAttribute(modelPart, "Include", (string)null);
                        if (includePath != null)
                        {

                            // The template's own file name without extension stands in for
                            // $DefaultNamespace$ in the Include path. For example, template
                            // Model.tpl with Include "Inc\$DefaultNamespace$.pkg" resolves to
                            // "Inc\Model.pkg".
                            string projectName =
                                Path.GetFileNameWithoutExtension(templateFilePath);

                            includePath = GalreTo.Runtime.Utilities.StringUtilities.Replace(
                                includePath, "$DefaultNamespace$", projectName, true);

                            // The Include path is resolved against the template's directory; if
                            // that file does not exist, the whole copy and rename step is skipped.
                            string templateModelFilePath = Path.Combine(Path.GetDirectoryName(templateFilePath), includePath);
                            if (IOUtilities.FileExists(templateModelFilePath))
                            {
                                // The package contents go into the directory that holds filePath,
                                // which is also where the renamed model file is written below.
                                string directoryName = Path.GetDirectoryName(filePath);
                                GalreTo.Model.Common.Packaging.Package package = new GalreTo.Model.Common.Packaging.Package();
                                package.Open(templateModelFilePath);

                                package.CopyTo(directoryName, PackageCopyOptions.KeepRoot | PackageCopyOptions.KeepRelativePath, null, (string source, string destination) =>
                                    {
                                        // The perceived type of the copied file decides whether it
                                        // gets rewritten: only Text files go through
                                        // ProcessReplacement, so binary content is left byte for
                                        // byte as copied.
                                        var pt = Perceived.GetPerceivedType(destination).PerceivedType;
                                        Tracer.TraceRanges.Trace(TraceLevel.Verbose, "PackageFileCopiedCallback source:" + source + " pszExt:" + destination + " pt:" + pt);
                                        if (pt == PerceivedType.Text)
                                        {
                                            string text = File.ReadAllText(destination);
                                            string processedText = CfxProjectNode.ProcessReplacement(text, defaultNamespace);

                                            // The file is rewritten only when replacement changed
                                            // something, so unchanged files keep their original
                                            // bytes and encoding.
                                            if (text != processedText)
                                            {
                                                File.WriteAllText(destination, processedText, Encoding.UTF8);
                                            }
                                        }
                                    });

                                // Despite its name, modelFilePath holds the contents of the copied
                                // model file, read from the target directory under its template
                                // file name, not a path.
                                var modelFilePath = File.ReadAllText(Path.Combine(directoryName, Path.GetFileName(templateModelFilePath)));
                                modelFilePath = CfxProjectNode.ProcessReplacement(modelFilePath, defaultNamespace);
                               

                                // The model file is renamed to defaultNamespace plus the template
                                // model's extension. For example, defaultNamespace "My.Orders" and
                                // template model Model.pkg produce My.Orders.pkg, and the copied
                                // Model.pkg is then removed.
                                string relPath = Path.Combine(directoryName, defaultNamespace + Path.GetExtension(templateModelFilePath));

                                File.WriteAllText(relPath, modelFilePath, Encoding.UTF8); // forcer UTF8 Encoding.UTF8


                                string relFilename = Path.Combine(directoryName, Path.GetFileName(templateModelFilePath));

                                // When both names are the same path, the rewritten file is the
                                // copied one itself; deleting it in that case would remove the
                                // result just written.
                                if (!IOUtilities.PathIsEqual(relPath, relFilename))
                                {
                                    File.Delete(relFilename);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The failure is traced and reported but not rethrown, so a broken part
                    // template still yields the plain text file below.
                    Tracer.TraceRanges.Trace(TraceLevel.Verbose, "doc '" + templateFilePath + "' is invalid:" + ex);
                    ExceptionHandler.Current.Report(ex,
                      new KeyValuePair<string, object>("TemplateFilePath", templateFilePath),
                      new KeyValuePair<string, object>("FilePath", filePath),
                      new KeyValuePair<string, object>("Name", name),
                      new KeyValuePair<string, object>("DefaultNamespace", defaultNamespace)
                    );
                }
            }

            // This step runs for every template, whether or not the package phase succeeded. The
            // name passes through Path.GetFileNameWithoutExtension before replacement, so
            // "Orders.cfp" becomes "Orders".
            string templateText = File.ReadAllText(templateFilePath);
            templateText = ProcessReplacement(templateFilePath, filePath, templateText, Path.GetFileNameWithoutExtension(name), defaultNamespace);

            // The directory helper is called before the write so the target's folder exists even
            // when the package phase was skipped or failed.
            IOUtilities.PathCreateDirectory(filePath);
            File.WriteAllText(filePath, templateText, Encoding.UTF8); // forcer UTF8 Encoding.UTF8
        }

        #region IVsProject3

        /// <summary>
        /// The IVsProject and IVsProject2 versions of each member only forward to the IVsProject3
        /// version, so behavior changes belong in the IVsProject3 bodies.
        /// </summary>
        int IVsProject.GenerateUniqueItemName(uint itemidLoc, string pszExt, string pszSuggestedRoot, out string pbstrItemName)
        {
            return ((IVsProject3)this).GenerateUniqueItemName(itemidLoc, pszExt, pszSuggestedRoot, out pbstrItemName);
        }

        int IVsProject2.GenerateUniqueItemName(uint itemidLoc, string pszExt, string pszSuggestedRoot, out string pbstrItemName)
        {
            return ((IVsProject3)this).GenerateUniqueItemName(itemidLoc, pszExt, pszSuggestedRoot, out pbstrItemName);
        }

        /// <summary>
        /// Probes names in the node's folder, or in Package.DirectoryPath for non-folder nodes, as
        /// root+ext, then root1+ext, root2+ext and so on until no file exists. For example, with
        /// root "Item" and ext ".cfp", if Item.cfp and Item1.cfp exist, the result is Item2.cfp,
        /// trimmed to "Item2".
        /// </summary>
        int IVsProject3.GenerateUniqueItemName(uint itemidLoc, string pszExt, string pszSuggestedRoot, out string pbstrItemName)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Verbose, "itemidLoc:" + itemidLoc + " pszExt:" + pszExt + " pszSuggestedRoot:" + pszSuggestedRoot);
            // The out value is preset to the suggested root, so the failure returns below still
            // hand back a usable name.
            pbstrItemName = pszSuggestedRoot;

            try
            {
                CfxNode node = GetNode(itemidLoc);

                if (node == null)
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Verbose, "Node with " + itemidLoc + " not found");
                    return PkgUtilities.VsUtilities.ReturnFail();
                }

                string basePath;

                CfxFolderNode folderNode = node as CfxFolderNode;

                if (folderNode != null)
                {
                    basePath = folderNode.FolderPath;
                }
                else
                {
                    basePath = Package.DirectoryPath;
                }

                int index = 0;

                // The loop has no upper bound and ends only when a free name is found. It checks
                // only for an existing file on disk, not for project items or directories of that
                // name.
                while (true)
                {
                    pbstrItemName = pszSuggestedRoot + (index == 0 ? string.Empty : index.ToString()) + pszExt;

                    if (!File.Exists(Path.Combine(basePath, pbstrItemName)))
                    {
                        break;
                    }

                    index++;
                }

                //if (ends with ".cfp" remove it)
                if (pbstrItemName != null && pbstrItemName.EndsWith(".cfp", StringComparison.OrdinalIgnoreCase))
                {
                    pbstrItemName = pbstrItemName.Substring(0, pbstrItemName.Length - ".cfp".Length);
                }

                Tracer.TraceRanges.Trace(TraceLevel.Verbose, "itemidLoc:" + itemidLoc + " pszExt:" + pszExt + " pszSuggestedRoot:" + pszSuggestedRoot + " name:" + pbstrItemName);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return PkgUtilities.VsUtilities.ReturnFail();
            }
        }

        int IVsProject.GetItemContext(uint itemid, out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSp)
        {
            return ((IVsProject3)this).GetItemContext(itemid, out ppSp);
        }

        int IVsProject2.GetItemContext(uint itemid, out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSp)
        {
            return ((IVsProject3)this).GetItemContext(itemid, out ppSp);
        }

        /// <summary>
        /// The selection pseudo-id is not supported. For a real item, the node's own ItemContext is
        /// returned as the service provider.
        /// </summary>
        int IVsProject3.GetItemContext(uint itemid, out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSp)
        {
            if (itemid == VSConstants.VSITEMID_SELECTION)
            {
                ppSp = null;
                return PkgUtilities.VsUtilities.ReturnNonImplemented();
            }

            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Verbose, "itemid:" + itemid);
                CfxNode node = GetNode(itemid);

                if (node != null)
                {
                    ppSp = node.ItemContext;
                    return VSConstants.S_OK;
                }

                ppSp = null;
                Tracer.TraceRanges.Trace(TraceLevel.Verbose, "Node " + itemid + " not found");
                return PkgUtilities.VsUtilities.ReturnFail();
            }
            catch (Exception ex)
            {
                ppSp = null;
                ExceptionHandler.Current.Report(ex);
                return PkgUtilities.VsUtilities.ReturnFail();
            }
        }

        int IVsProject.GetMkDocument(uint itemid, out string pbstrMkDocument)
        {
            return ((IVsProject3)this).GetMkDocument(itemid, out pbstrMkDocument);
        }

        int IVsProject2.GetMkDocument(uint itemid, out string pbstrMkDocument)
        {
            return ((IVsProject3)this).GetMkDocument(itemid, out pbstrMkDocument);
        }

        /// <summary>
        /// The node's Url serves as the document moniker. Unlike its siblings, this member has no
        /// try/catch, so an exception from GetNode reaches the caller.
        /// </summary>
        int IVsProject3.GetMkDocument(uint itemid, out string pbstrMkDocument)
        {
            if (itemid == VSConstants.VSITEMID_SELECTION)
            {
                pbstrMkDocument = null;
                return PkgUtilities.VsUtilities.ReturnNonImplemented();
            }

            CfxNode node = GetNode(itemid);

            if (node != null)
            {
                pbstrMkDocument = node.Url;
                return VSConstants.S_OK;
            }

            pbstrMkDocument = null;
            Tracer.TraceRanges.Trace(TraceLevel.Verbose, "Node " + itemid + " not found");
            return PkgUtilities.VsUtilities.ReturnFail();
        }

        int IVsProject.IsDocumentInProject(string pszMkDocument, out int pfFound, VSShellInterop.VSDOCUMENTPRIORITY[] pdwPriority, out uint pitemid)
        {
            return ((IVsProject3)this).IsDocumentInProject(pszMkDocument, out pfFound, pdwPriority, out pitemid);
        }

        int IVsProject2.IsDocumentInProject(string pszMkDocument, out int pfFound, VSShellInterop.VSDOCUMENTPRIORITY[] pdwPriority, out uint pitemid)
        {
            return ((IVsProject3)this).IsDocumentInProject(pszMkDocument, out pfFound, pdwPriority, out pitemid);
        }

        /// <summary>
        /// Both outputs are zeroed first, so a document that is not found still returns S_OK with
        /// pfFound 0. A node that implements IPartOwnerNode counts only when HasPart is true; any
        /// other node counts as soon as it is found.
        /// </summary>
        int IVsProject3.IsDocumentInProject(string pszMkDocument, out int pfFound, VSShellInterop.VSDOCUMENTPRIORITY[] pdwPriority, out uint pitemid)
        {
            pfFound = 0;
            pitemid = 0;

            try
            {
                CfxNode node = GetNode(pszMkDocument);

                if (node != null)
                {
                    IPartOwnerNode partOwnerNode = node as IPartOwnerNode;

                    if (partOwnerNode == null || partOwnerNode.HasPart)
                    {
                        pfFound = 1;
                        pitemid = node.Id;

                        // The priority array is optional and only its first slot is written.
                        if (pdwPriority != null && pdwPriority.Length > 0)
                        {
                            pdwPriority[0] = VSShellInterop.VSDOCUMENTPRIORITY.DP_Standard;
                        }
                    }
                }

                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                pfFound = 0;
                pitemid = 0;
                ExceptionHandler.Current.Report(ex);
                return PkgUtilities.VsUtilities.ReturnFail();
            }
        }

        int IVsProject.OpenItem(uint itemid, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out VSShellInterop.IVsWindowFrame ppWindowFrame)
        {
            return ((IVsProject3)this).OpenItem(itemid, ref rguidLogicalView, punkDocDataExisting, out ppWindowFrame);
        }

        int IVsProject2.OpenItem(uint itemid, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out VSShellInterop.IVsWindowFrame ppWindowFrame)
        {
            return ((IVsProject3)this).OpenItem(itemid, ref rguidLogicalView, punkDocDataExisting, out ppWindowFrame);
        }

        /// <summary>
        /// Takes the editor from the node's EditorTypeGuid, or Guid.Empty when no node matches. It
        /// then goes through the throwing IVsProject3.OpenItemWithSpecific with no editor flags and
        /// a null physical view, where a missing node yields a failure HRESULT.
        /// </summary>
        int IVsProject3.OpenItem(uint itemid, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out VSShellInterop.IVsWindowFrame ppWindowFrame)
        {
            if (itemid == VSConstants.VSITEMID_SELECTION)
            {
                ppWindowFrame = null;
                return PkgUtilities.VsUtilities.ReturnNonImplemented();
            }

            Tracer.TraceRanges.Trace(TraceLevel.Verbose, null);

            Guid editorType;

            CfxNode node = GetNode(itemid);

            if (node != null)
            {
                editorType = node.EditorTypeGuid;
            }
            else
            {
                editorType = Guid.Empty;
            }

            if (node != null)
            {
                Tracer.TraceRanges.Trace(TraceLevel.Verbose, "url:" + node.Url + " editor:" + editorType);
            }

            return ((IVsProject3)this).OpenItemWithSpecific(itemid, 0, ref editorType, null, ref rguidLogicalView, punkDocDataExisting, out ppWindowFrame);
        }

        /// <summary>
        /// The interface entry point uses throwOnError true, so a shell failure becomes an
        /// exception; ReopenItem calls the private overload with false to get the HRESULT back
        /// instead.
        /// </summary>
        int IVsProject3.OpenItemWithSpecific(uint itemid, uint grfEditorFlags, ref Guid editorType, string physicalView, ref Guid logicalViewType, IntPtr punkDocDataExisting, out VSShellInterop.IVsWindowFrame windowFrame)
        {
            return OpenItemWithSpecific(true, itemid, grfEditorFlags, ref editorType, physicalView, ref logicalViewType, punkDocDataExisting, out windowFrame);
        }

        /// <summary>
        /// The shared open routine looks up the node, gathers the shell services, optionally
        /// redirects the project-designer case to the parent hierarchy, then opens the editor
        /// through OpenSpecificEditor and shows the returned frame.
        /// </summary>
        private int OpenItemWithSpecific(bool throwOnError, uint itemid, uint grfEditorFlags, ref Guid editorType, string physicalView, ref Guid logicalViewType, IntPtr punkDocDataExisting, out VSShellInterop.IVsWindowFrame windowFrame)
        {
            windowFrame = null;

            if (itemid == VSConstants.VSITEMID_SELECTION)
            {
                return PkgUtilities.VsUtilities.ReturnNonImplemented();
            }

            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Verbose, "itemid:" + itemid + " grfEditorFlags:" + grfEditorFlags.ToString("x8") + " editorType:" + editorType + " physicalView:" + physicalView + " logicalViewType:" + logicalViewType + " punkDocDataExisting:" + punkDocDataExisting);
                CfxNode node = GetNode(itemid);

                if (node == null)
                {
                    return PkgUtilities.VsUtilities.ReturnFail();
                }

                // By default the open uses the project's own hierarchy and the factory's service
                // provider; only the project-designer branch below swaps these.
                VSShellInterop.IVsUIShellOpenDocument openDoc = (VSShellInterop.IVsUIShellOpenDocument)ProjectNode.Site.GetService(typeof(SVsUIShellOpenDocument));
                VSShellInterop.IVsUIHierarchy hierarchy = ProjectNode;
                Microsoft.VisualStudio.OLE.Interop.IServiceProvider serviceProvider = ProjectNode.Factory.ServiceProvider;

                if (node == this && editorType == VSConstants.GUID_ProjectDesignerEditor)
                {
                    // If ProjectDesignerView is active view change it to NULL. Some project
                    // rely on opening an editor with the ProjectDesignerView as the active
                    // view (i.e. the LogicalView as returned by GetProperty) to hide a pane or
                    // to activate something of the Project Designer. We just don't respond to
                    // this view since the designer was invoked. This way, for example,
                    // a combined config/platform solution context selection hides the propert
                    // browser
                    // NOTE: The 'this' below is the IVsUIHierarchy associated with the selected
                    // node (project) not the hierarchy these resolve to.

                    hierarchy = GetPropertyValue(__VSHPROPID.VSHPROPID_ParentHierarchy, null) as VSShellInterop.IVsUIHierarchy;
                    // The parent item id comes back stored in an IntPtr. ToInt32 followed by the
                    // uint cast keeps the bit pattern, so a stored -2 becomes 0xFFFFFFFE.
                    IntPtr hierarchyItemId = GetPropertyValue<IntPtr>(__VSHPROPID.VSHPROPID_ParentHierarchyItemid, IntPtr.Zero);

                    itemid = (uint)hierarchyItemId.ToInt32();
                    physicalView = string.Empty;
                    serviceProvider = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)Site.GetService(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider));

                    Tracer.TraceRanges.Trace(TraceLevel.Verbose, "ProjectDesigner hierarchy:" + hierarchy + " parentHierarchyItemId:" + hierarchyItemId);
                }

                int hr;

                // In non-throwing mode a failed HRESULT is returned at once and no frame is shown.
                // In throwing mode ThrowOnFailure raises, and the catch below reports and
                // rethrows.
                if (!throwOnError)
                {
                    hr = openDoc.OpenSpecificEditor(
                    grfEditorFlags,
                    node.Url,
                    ref editorType,
                    physicalView,
                    ref logicalViewType,
                    node.Caption,
                    hierarchy,
                    itemid,
                    punkDocDataExisting,
                    serviceProvider,
                    out windowFrame
                    );
                    if (PkgUtilities.VsUtilities.Failed(hr))
                    {
                        Tracer.TraceRanges.Trace(TraceLevel.Verbose, "OpenItemWithSpecific failed:0x" + hr.ToString("X8"));
                        return hr;
                    }
                }
                else
                {
                    PkgUtilities.VsUtilities.ThrowOnFailure(openDoc.OpenSpecificEditor(
                        grfEditorFlags,
                        node.Url,
                        ref editorType,
                        physicalView,
                        ref logicalViewType,
                        node.Caption,
                        hierarchy,
                        itemid,
                        punkDocDataExisting,
                        serviceProvider,
                        out windowFrame
                        ));
                }

                // A frame is shown only when the shell returned one.
                if (windowFrame != null)
                {
                    windowFrame.Show();
                }

                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                // Unlike most members here, the exception is rethrown after reporting, so callers
                // of the IVsProject3 entry point see it rather than a failure code.
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        int IVsProject2.RemoveItem(uint dwReserved, uint itemid, out int pfResult)
        {
            return ((IVsProject3)this).RemoveItem(dwReserved, itemid, out pfResult);
        }

        /// <summary>
        /// Only traces and reports success with pfResult 1; no node or file is removed here.
        /// </summary>
        int IVsProject3.RemoveItem(uint dwReserved, uint itemid, out int pfResult)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Verbose, "itemid:" + itemid + " dwReserved:" + dwReserved);
            pfResult = 1;
            return VSConstants.S_OK;
        }

        int IVsProject2.ReopenItem(uint itemid, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out VSShellInterop.IVsWindowFrame ppWindowFrame)
        {
            return ((IVsProject3)this).ReopenItem(itemid, ref rguidEditorType, pszPhysicalView, ref rguidLogicalView, punkDocDataExisting, out ppWindowFrame);
        }

        /// <summary>
        /// For a known node, closes the open editor and reopens it inside RunWithoutFileChanges.
        /// The shell result and frame are carried out of the delegate through the captured hr and
        /// wf.
        /// </summary>
        int IVsProject3.ReopenItem(uint itemid, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView, IntPtr punkDocDataExisting, out VSShellInterop.IVsWindowFrame ppWindowFrame)
        {
            int hr = VSConstants.S_OK;

            ppWindowFrame = null;

            if (itemid == VSConstants.VSITEMID_SELECTION)
            {
                hr = PkgUtilities.VsUtilities.ReturnNonImplemented();
            }
            else
            {
                try
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Verbose, "itemid:" + itemid + " rguidEditorType:" + rguidEditorType + " pszPhysicalView:" + pszPhysicalView + " rguidLogicalView:" + rguidLogicalView + " punkDocDataExisting:" + punkDocDataExisting);
                    CfxNode node = GetNode(itemid);

                    if (node != null)
                    {
                        // The ref parameters are copied to locals because C# does not let an
                        // anonymous method capture ref parameters.
                        Guid et = rguidEditorType;
                        Guid lv = rguidLogicalView;
                        VSShellInterop.IVsWindowFrame wf = null;
                        hr = VSConstants.S_OK;

                        node.RunWithoutFileChanges(delegate
                        {
                            PkgUtilities.VsUtilities.CloseEditor(OleSite, node.Url, unchecked((VSShellInterop.__FRAMECLOSE)0x10100));
                            hr = OpenItemWithSpecific(false, itemid, 0u, ref et, pszPhysicalView, ref lv, punkDocDataExisting, out wf);
                        });

                        ppWindowFrame = wf;
                    }
                    else
                    {
                        // Without a node, the private routine still runs and returns its failure
                        // HRESULT for a missing node.
                        hr = OpenItemWithSpecific(false, itemid, 0u, ref rguidEditorType, pszPhysicalView, ref rguidLogicalView, punkDocDataExisting, out ppWindowFrame);
                    }
                }
                catch (Exception ex)
                {
                    // The exception is reported and not rethrown; hr keeps whatever value it last
                    // held.
                    ExceptionHandler.Current.Report(ex);
                }
            }

            return hr;
        }

        /// <summary>
        /// Transferring an item between documents is only traced and reported as not implemented.
        /// </summary>
        int IVsProject3.TransferItem(string pszMkDocumentOld, string pszMkDocumentNew, VSShellInterop.IVsWindowFrame punkWindowFrame)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Verbose, "NOTIMPL pszMkDocumentOld:" + pszMkDocumentOld + " pszMkDocumentNew:" + pszMkDocumentNew + " punkWindowFrame:" + punkWindowFrame);
            return PkgUtilities.VsUtilities.ReturnNonImplemented();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases each native icon handle held in _iconsHandles. An exception ends the loop and
        /// is reported rather than thrown out of Dispose.
        /// </summary>
        void IDisposable.Dispose()
        {
            try
            {
                foreach (IntPtr handle in _iconsHandles.Values)
                {
                    PkgUtilities.NativeMethods.DestroyIcon(handle);
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
            }
        }

        #endregion

        #region IVsProjectBuildSystem Members

        /// <summary>
        /// No target is built: the call is only traced and returns S_OK with pbSuccess still false.
        /// </summary>
        int IVsProjectBuildSystem.BuildTarget(string pszTargetName, out bool pbSuccess)
        {
            pbSuccess = false;

            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Verbose, "pszTargetName:" + pszTargetName);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return PkgUtilities.VsUtilities.ReturnFail();
            }
        }

        /// <summary>
        /// Batch edits are only traced; StartBatchEdit and EndBatchEdit behave the same way, so no
        /// state spans a batch.
        /// </summary>
        int IVsProjectBuildSystem.CancelBatchEdit()
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Verbose, null);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return PkgUtilities.VsUtilities.ReturnFail();
            }
        }

        int IVsProjectBuildSystem.EndBatchEdit()
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Verbose, null);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return PkgUtilities.VsUtilities.ReturnFail();
            }
        }

        /// <summary>
        /// The kind is set to MSBuild before the try, so the out value is assigned even if tracing
        /// throws.
        /// </summary>
        int IVsProjectBuildSystem.GetBuildSystemKind(out uint pBuildSystemKind)
        {
            pBuildSystemKind = (uint)_BuildSystemKindFlags.BSK_MSBUILD;

            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Verbose, null);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return PkgUtilities.VsUtilities.ReturnFail();
            }
        }

        /// <summary>
        /// Only the host object's type name is traced; the object itself is not kept.
        /// </summary>
        int IVsProjectBuildSystem.SetHostObject(string pszTargetName, string pszTaskName, object punkHostObject)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Verbose, "pszTargetName:" + pszTargetName + " pszTaskName:" + pszTaskName + " punkHostObject:" + Tracer.GetTypeName(punkHostObject));
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return PkgUtilities.VsUtilities.ReturnFail();
            }
        }

        int IVsProjectBuildSystem.StartBatchEdit()
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Verbose, null);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return PkgUtilities.VsUtilities.ReturnFail();
            }
        }

        #endregion
	}
}
