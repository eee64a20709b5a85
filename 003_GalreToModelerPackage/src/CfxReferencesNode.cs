using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Model;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Runtime.Utilities;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Modeler.Package.Resources;
using OleConstants = Microsoft.VisualStudio.OLE.Interop.Constants;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package {
	
	// In order to support IVsShowSettings our node must be ComVisible(true).
	[Guid("00000005-000B-0000-0000-000000c0def1"), ComVisible(true)]
	public class CfxReferencesNode: CfxNode, IVsComponentUser {
		public CfxReferencesNode(CfxProjectNode project): base(project, Strings.References, null) {
		}

		public override void F1Help() {
			ProjectNode.NavigateHelp("Designing_Section.html");
		}

        public override bool IsNotifySpecialFile {
            get {
                return true;
            }
        }

		public override int SortOrder {
			get {
				// A negative sort order places this folder ahead of the ordinary project items in
				// the tree.
				return -600;
			}
		}

		public override Guid ItemTypeGuid { 
			get {
				return VSConstants.GUID_ItemType_VirtualFolder;
			}
		}

		public override bool CanRename(bool allowUi) {
			return false;
		}
		
		public override bool CanDelete(bool allowUi) {
			return false;
		}

		public virtual void AddReference() {
            IVsComponentSelectorDlg componentDialog = (IVsComponentSelectorDlg)ProjectNode.Site.GetService(typeof(IVsComponentSelectorDlg));
            if (componentDialog != null) {
                Guid empty = Guid.Empty;
                VSCOMPONENTSELECTORTABINIT[] tabInit = new VSCOMPONENTSELECTORTABINIT[2];
                string folder = ProjectNode.SolutionFolderPath;

                tabInit[0].dwSize = (uint)Marshal.SizeOf(typeof(VSCOMPONENTSELECTORTABINIT));
                tabInit[0].guidTab = VSConstants.GUID_SolutionPage;
                tabInit[0].varTabInitInfo = (int)__VSHPROPID.VSHPROPID_ShowProjInSolutionPage;

                tabInit[1].dwSize = (uint)Marshal.SizeOf(typeof(VSCOMPONENTSELECTORTABINIT));
                tabInit[1].guidTab = VSConstants.GUID_BrowseFilePage;
                tabInit[1].varTabInitInfo = 0;

                IVsComponentSelectorDlg3 componentDialog3 = componentDialog as IVsComponentSelectorDlg3;

                // The project is hidden from the solution page while the dialog is open so it
                // cannot be offered as a reference to itself, and shown again once the dialog
                // returns.
                ProjectNode.SetPropertyValue(__VSHPROPID.VSHPROPID_ShowProjInSolutionPage, false);
                // The version-aware dialog is used only when the editor reports a target framework
                // and the service implements IVsComponentSelectorDlg3; otherwise the plain dialog
                // is shown without framework filtering.
                if (String.IsNullOrEmpty(ProjectNode.Package.Project.EditorDefaultTargetFramework) || componentDialog3 == null) {
                    ErrorHandler.ThrowOnFailure(componentDialog.ComponentSelectorDlg((uint)(
                        __VSCOMPSELFLAGS.VSCOMSEL_MultiSelectMode), // Allow multi-select
                        (IVsComponentUser)this, // IVsComponentUser 						
                        Strings.AddReference, // Dialog Title 						
                        null, // Help topic 
                        ref empty, // Don't persist size. 
                        ref empty, // Don't persist tab. 
                        String.Empty, // Browse filters. 
                        (uint)tabInit.Length, // Tab count. 
                        tabInit,
                        "*.cfxproj",
                        ref folder), // Show Solution or recently opened projects.
                        (int)OleConstants.OLECMDERR_E_CANCELED);
                } else {
                    // Packs the default target framework as major in the high 16 bits and minor in
                    // the low 16 bits, so 4.5 gives 4 * 65536 + 5 = 262149.
                    uint version = (uint)(ProjectNode.Package.Project.DefaultTargetFrameworkMajor * 256 * 256 + ProjectNode.Package.Project.DefaultTargetFrameworkMinor);
                    ErrorHandler.ThrowOnFailure(componentDialog3.ComponentSelectorDlg3((uint)(
                        __VSCOMPSELFLAGS.VSCOMSEL_MultiSelectMode), // Allow multi-select
                        this, // IVsComponentUser 						
                        Strings.AddReference, // Dialog Title 						
                        null, // Help topic 
                        ref empty, // Don't persist size. 
                        ref empty, // Don't persist tab. 
                        String.Empty, // Browse filters. 
                        (uint)tabInit.Length, // Tab count. 
                        tabInit,
                        "*.cfxproj",
                        ref folder,
                        version), // Show Framework and Recent tabs.
                        (int)OleConstants.OLECMDERR_E_CANCELED);
                }
                // This restore step is skipped if ThrowOnFailure throws, so the project then stays
                // hidden on the solution page.
                ProjectNode.SetPropertyValue(__VSHPROPID.VSHPROPID_ShowProjInSolutionPage, true);
            }
		}

        public override int ExecuteNodeCommand(Guid commandSet, uint cmdId, uint options) {
            // Use VsMenus.guidStandardCommandSet2K since it defines the AddReference command. CommandId enum does not.
            if (commandSet == VsMenus.guidStandardCommandSet2K) {
                VSConstants.VSStd2KCmdID cmd = (VSConstants.VSStd2KCmdID)cmdId;
                if (cmd == VSConstants.VSStd2KCmdID.ADDREFERENCE) {
                    AddReference();
                    return VSConstants.S_OK;
                }
            }
            return base.ExecuteNodeCommand(commandSet, cmdId, options);
        }

        public override CommandStatus QueryNodeCommandStatus(Guid commandSet, uint id, ref string newText) {
            // Use VsMenus.guidStandardCommandSet2K since it defines the AddReference command. CommandId enum does not.
            if (commandSet == VsMenus.guidStandardCommandSet2K) {
                VSConstants.VSStd2KCmdID cmd = (VSConstants.VSStd2KCmdID)id;
                if (cmd == VSConstants.VSStd2KCmdID.ADDREFERENCE)
                    return CommandStatus.Supported | CommandStatus.Enabled;
            }
            return base.QueryNodeCommandStatus(commandSet, id, ref newText);
        }

        public override int MenuCommandId {
            get {
                return VsMenus.IDM_VS_CTXT_REFERENCEROOT;
            }
        }

		public override int ImageIndex { 
			get {
				return (int)CfxImageName.ReferenceFolder;
			}
		}

		public override int OpenImageIndex { 
			get {
				return (int)CfxImageName.OpenReferenceFolder;
			}
		}

		public bool RemoveReference(Reference reference) {
            if (reference == null)
                throw new System.ArgumentNullException("reference");

            List<CfxNode> children = new List<CfxNode>(ChildNodes);
            foreach (CfxNode child in children) {
                CfxReferenceNode referenceNode = child as CfxReferenceNode;
                // A copy of the child list is iterated because Remove changes ChildNodes; only the
                // first node whose name matches is removed.
                if (referenceNode != null && referenceNode.Name == reference.Name) {
                    referenceNode.Remove();
                    return true;
                }
            }
            return false;
        }

        public override object GetPropertyValue(__VSHPROPID propertyId, object defaultValue) {
            if (GalreTo.Model.Project.IsRunningInVisualStudio2015OrHigher() && propertyId == __VSHPROPID.VSHPROPID_ItemSubType) {
                // Only for Visual Studio 2015 or later is this subtype string reported, and it
                // must stay unlocalized.
                return "External References"; // SPEC says it "must not be localized"
            } else {
                return base.GetPropertyValue(propertyId, defaultValue);
            }
        }

        public virtual CfxReferenceNode EnsureReference(Reference reference) {
            if (reference == null)
                throw new System.ArgumentNullException("reference");

            // Returns the existing node with the same name so repeated calls never create
            // duplicate reference nodes.
            foreach (CfxNode child in ChildNodes) {
                CfxReferenceNode referenceNode = child as CfxReferenceNode;
                if (referenceNode != null && referenceNode.Name == reference.Name)
                    return referenceNode;
            }
            
            // it does not exist already => create it
            CfxReferenceNode ret = new CfxReferenceNode(this, reference);
            ChildNodes.Add(ret);
            return ret;
        }

        /// <include file='doc\ReferenceContainerNode.uex' path='docs/doc[@for="ReferenceContainerNode.AddComponent"]/*' />
        int IVsComponentUser.AddComponent(
                VSADDCOMPOPERATION dwAddCompOperation,
                uint cComponents,
                System.IntPtr[] rgpcsdComponents,
                System.IntPtr hwndPickerDlg,
                VSADDCOMPRESULT[] pResult) {
            try {
                Tracer.TraceRanges.Trace(TraceLevel.SymbolDisplay, "dwAddCompOperation:" + dwAddCompOperation + " cComponents:" + cComponents);

                // We will set the return value of the phAddCompResult to S_OK to indicate that we have done the job
                // and traversed the selected components
                if (pResult != null && pResult.Length > 0) {
                    // traverse the selected components
                    for (int i = 0; i < cComponents; i++) {
                        // get the name of the component to add
                        IntPtr ptr = rgpcsdComponents[i];
                        // call PtrToStructure to get the data
                        VSCOMPONENTSELECTORDATA selectorData = (VSCOMPONENTSELECTORDATA)Marshal.PtrToStructure(ptr, typeof(VSCOMPONENTSELECTORDATA));
                        Tracer.TraceRanges.Trace(TraceLevel.SymbolDisplay, "selectorData.bstrFile:" + selectorData.bstrFile);
                        Tracer.TraceRanges.Trace(TraceLevel.SymbolDisplay, "selectorData.bstrProjRef:" + selectorData.bstrProjRef);
                        Tracer.TraceRanges.Trace(TraceLevel.SymbolDisplay, "selectorData.bstrTitle:" + selectorData.bstrTitle);
                        Tracer.TraceRanges.Trace(TraceLevel.SymbolDisplay, "selectorData.guidTypeLibrary:" + selectorData.guidTypeLibrary);
                        Tracer.TraceRanges.Trace(TraceLevel.SymbolDisplay, "selectorData.lcidTypeLibrary:" + selectorData.lcidTypeLibrary);
                        Tracer.TraceRanges.Trace(TraceLevel.SymbolDisplay, "selectorData.lCustom:" + selectorData.lCustom);
                        Tracer.TraceRanges.Trace(TraceLevel.SymbolDisplay, "selectorData.wFileBuildNumber:" + selectorData.wFileBuildNumber);
                        Tracer.TraceRanges.Trace(TraceLevel.SymbolDisplay, "selectorData.wFileMajorVersion:" + selectorData.wFileMajorVersion);
                        Tracer.TraceRanges.Trace(TraceLevel.SymbolDisplay, "selectorData.wFileMinorVersion:" + selectorData.wFileMinorVersion);
                        Tracer.TraceRanges.Trace(TraceLevel.SymbolDisplay, "selectorData.wFileRevisionNumber:" + selectorData.wFileRevisionNumber);
                        Tracer.TraceRanges.Trace(TraceLevel.SymbolDisplay, "selectorData.wTypeLibraryMajorVersion:" + selectorData.wTypeLibraryMajorVersion);
                        Tracer.TraceRanges.Trace(TraceLevel.SymbolDisplay, "selectorData.wTypeLibraryMinorVersion:" + selectorData.wTypeLibraryMinorVersion);

                        if (selectorData.bstrProjRef != null) {
                            // a solution file(.sln) is reported with VSCOMPONENTTYPE==VSCOMPONENTTYPE_Project

                            // first to check if the described project is a "component project" containing a "build output" to add as reference
                            // rather than a codefluent.xml...

                            VsHierarchyNode hierNode = new VsHierarchyNode(selectorData.bstrProjRef);
                            // A project exposing a build output is referenced as a compiled file,
                            // so the project reference and component type are cleared to send it
                            // down the file branch below.
                            if (hierNode.OutputFullPath != null) {
                                // we have a project containng its build result directly, we'll use that rather
                                // than its codefluent.xml...
                                selectorData.bstrFile = hierNode.OutputFullPath;
                                selectorData.bstrProjRef = null; // if not null it's handled as old ms build based project reference...
                                selectorData.type = 0; // to signifly we want a reference rather than a project reference...
                            }
                        }

                        // What remains is a model project reference, given as a folder in bstrFile
                        // and a path whose last segment names the project file.
                        if (selectorData.bstrProjRef != null) {
                            // strip of the .sln name from the path
                            // comes in the form path.sln\projName.proj
                            int index = selectorData.bstrProjRef.LastIndexOfAny(new char[] { System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar });

                            // references the codefluent.xml
                            string cfxPath = System.IO.Path.Combine(selectorData.bstrFile, selectorData.bstrProjRef.Substring(index + 1));
                            Tracer.TraceRanges.Trace(TraceLevel.SymbolDisplay, "cfxPath:" + cfxPath);

                            string projectPart = CfxProjectNode.GetRootModelPart(cfxPath);

                            // Only projects with a root model part can be referenced; returning
                            // here stops the loop, so any components selected after this one are
                            // left unprocessed.
                            if (String.IsNullOrEmpty(projectPart)) {
                                VsUtilities.ShowErrorMessageBox(ProjectNode.Site, "Project '" + cfxPath + "' cannot be referenced. Only CodeFluent Entities projects or compiled assembly can be referenced.");
                                return VSConstants.S_OK;
                            }

                            // reference the root model part containing the referenced project...
                            string root = System.IO.Path.Combine(selectorData.bstrFile, projectPart);
                            Tracer.TraceRanges.Trace(TraceLevel.SymbolDisplay, "projectPart:" + root);

                            switch (selectorData.type) {
                                case VSCOMPONENTTYPE.VSCOMPONENTTYPE_File:
                                case VSCOMPONENTTYPE.VSCOMPONENTTYPE_Project:
                                case VSCOMPONENTTYPE.VSCOMPONENTTYPE_Path: {
                                        Project model = new Project();
                                        model.Load(root, ProjectLoadOptions.PhysicalSchema);

                                        // Reference nodes live under this node's Url keyed by the
                                        // referenced model's default namespace, so a hit here
                                        // means the same model is already referenced.
                                        CfxNode node = ProjectNode.GetNode(Url + "/" + model.DefaultNamespace);
                                        if (node != null) {
                                            VsUtilities.ShowErrorMessageBox(ProjectNode.Site, null, Strings.ReferenceAlreadyExists);
                                            break;
                                        }

                                        // NOTE: neither make sense to actually load the model befor as we want the uninstanced model as it is in the file
                                        Reference reference = new Reference();
                                        // The name is made unique among sibling nodes so two
                                        // references never share a child name.
                                        reference.Name = ChildNodes.GetUniqueName(model.DefaultNamespace);
                                        reference.ReferencedProject = model;
                                        ProjectNode.Package.Project.References.Add(reference);
                                        CfxReferenceNode referenceNode = new CfxReferenceNode(this, reference);
                                        ChildNodes.Add(referenceNode);

                                        // The project branch records success and moves on; if it
                                        // reaches the break below, the component falls through to
                                        // the cancel result at the end of the loop.
                                        pResult[0] = VSADDCOMPRESULT.ADDCOMPRESULT_Success; // reference handled
                                        continue;
                                    }
                                case VSCOMPONENTTYPE.VSCOMPONENTTYPE_Custom:
                                    // default handling...
                                    break;
                                default:
                                    // project reference for other types of VS projects are not supported...
                                    // handled at the end...
                                    break;
                            }
                        }
                        else if (selectorData.type == VSCOMPONENTTYPE.VSCOMPONENTTYPE_Com2) {
                            // The full assembly name is looked up with errors ignored, so a null
                            // result means the file is not a readable .NET assembly and the
                            // component is cancelled.
                            string assemblyName = AssemblyUtilities.GetAssemblyFullName(selectorData.bstrFile, true); // we ignore error!
                            if (assemblyName == null) {
                                // skip it...
                                pResult[0] = VSADDCOMPRESULT.ADDCOMPRESULT_Cancel;
                                continue;
                            }

                            // first we need to test if THIS OBJECT CONTAINS A COM VERSION OF ITSELF....

                            bool found = false;
                            // we ignore any errors here like not existing assembly file etc..
                            foreach (CfxReferenceNode refNode in EnumerateChildren<CfxReferenceNode>()) {
                                // only way - the really slow way - to find it seems to be to load the model from the project...:-(
                                if (refNode.ModelNode.IsEquivalent(assemblyName)) {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found) {
                                Reference reference = new Reference();
                                reference.Name = ChildNodes.GetUniqueName(selectorData.bstrTitle);
                                reference.ReferencedPath = assemblyName;
                                ProjectNode.Package.Project.References.Add(reference);
                            }

                            pResult[0] = VSADDCOMPRESULT.ADDCOMPRESULT_Success; // reference handled
                            continue;
                        }
                        else if (selectorData.type == VSCOMPONENTTYPE.VSCOMPONENTTYPE_File && IOUtilities.FileExists(selectorData.bstrFile)) {
                            string assemblyName = AssemblyUtilities.GetAssemblyFullName(selectorData.bstrFile, true); // we ignore error!
                            if (assemblyName == null) {
                                VsUtilities.ShowErrorMessageBox(ProjectNode.Site, "File '" + selectorData.bstrFile + "' does not seem to be a valid .NET assembly.");
                                // Leaves this component's result unset rather than cancelled,
                                // after telling the user why it was rejected.
                                continue;
                            }

                            bool found = false;
                            // we ignore any errors here like not existing assembly file etc..
                            foreach (CfxReferenceNode refNode in EnumerateChildren<CfxReferenceNode>()) {
                                // only way - the really slow way - to find it seems to be to load the model from the project...:-(
                                if (refNode.ModelNode.IsEquivalent(selectorData.bstrFile)) {
                                    found = true;
                                    break;
                                }
                            }
                            if (!found) {
                                Reference reference = new Reference();
                                // The dialog title is used as-is, so it is not made unique against
                                // sibling names the way the other branches do.
                                reference.Name = selectorData.bstrTitle;
                                reference.ReferencedPath = selectorData.bstrFile;
                                ProjectNode.Package.Project.References.Add(reference);
                                reference.ReferencedPath = selectorData.bstrFile;
                            }

                            pResult[0] = VSADDCOMPRESULT.ADDCOMPRESULT_Success; // reference handled
                            continue;
                        }

                        // we'll tell the dialog that we cannot handle the type of component the user have selected
                        pResult[0] = VSADDCOMPRESULT.ADDCOMPRESULT_Cancel;
                    }
                }
                return VSConstants.S_OK;
            } catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                // Any exception is reported and turned into a failure code, because exceptions
                // must not cross the COM boundary back into the dialog.
                return VsUtilities.ReturnFail(TraceLevel.SymbolDisplay);
            }
        }
	}
}
