/*
 * Handles the item side of a model project node in the IDE: adding model files, answering
 * hierarchy property queries, deciding which menu commands show, and keeping assembly references
 * in step with the configured producers. All three AddItem entry points funnel into
 * AddItemWithSpecific. That method routes each file to AddExistingItem or AddNewItem, and both end
 * by opening a ProjectPackage and handing it to PartsNode.LoadPackage. The add-item dialog and
 * GetPropertyValue share the AddItemTemplatesGuid property. The two InitializeProducer overloads
 * share per-object caches, so each producer is initialized at most once after it succeeds.
 */
namespace GalreTo.Modeler.Package {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Runtime.InteropServices;
	using System.Runtime.Serialization;
	using System.ServiceModel;
	using System.Xml;
	using GalreTo.Model;
	using GalreTo.Modeler.Design;
	using GalreTo.Modeler.Configuration;
	using GalreTo.Modeler.Diagnostics;
	using GalreTo.Modeler.Package.PropertyPages;
	using GalreTo.Modeler.Package.Utilities;
	using GalreTo.Producers;
	using GalreTo.Producers.ServiceModel;
	using GalreTo.Runtime;
	using GalreTo.Runtime.Diagnostics;
	using GalreTo.Runtime.Utilities;
	using GalreTo.Runtime.Web;
	using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;
	using Microsoft.VisualStudio;
	using Microsoft.VisualStudio.OLE.Interop;
	using Microsoft.VisualStudio.Shell;
	using Microsoft.VisualStudio.Shell.Interop;
	using Microsoft.VisualStudio.TextManager.Interop;

	public partial class CfxProjectNode : CfxNode, IVsGetCfgProvider, IVsProject3, IVsProject2, IVsProject, IPersistFileFormat, IPersist, IVsProjectBuildSystem, IVsSccProject2, IVsUIHierarchy, IVsHierarchy, IVsPersistHierarchyItem2, IVsPersistHierarchyItem, IVsHierarchyDeleteHandler, IVsHierarchyDropDataTarget, IVsHierarchyDropDataSource2, IVsHierarchyDropDataSource, IVsProjectSpecialFiles, IOleComponent, IDisposable {

		/// <summary>
		/// Returns true when at least one AddReference call reports a change. Every call is still
		/// made, because the flag is set with separate if statements and never short-circuits, so a
		/// reference found earlier does not stop later ones from being added.
		/// </summary>
		private bool UpdateNetReferences(string producerDisplayName, IDesignProducer designProducer, VSLangProj.VSProject vsp, int targetFrameworkVersionMajor, int targetFrameworkVersionMinor) {
			bool changed = false;

			// These five references are added whatever the target framework or producers are.
			if (AddReference(producerDisplayName, vsp, typeof(GalreToRuntimeException).Assembly.Location)) changed = true;
			if (AddReference(producerDisplayName, vsp, typeof(GalreToRuntimeWebException).Assembly.Location)) changed = true;
			if (AddReference(producerDisplayName, vsp, typeof(System.Web.IHttpHandler).Assembly.Location)) changed = true;
			if (AddReference(producerDisplayName, vsp, typeof(System.Data.DbType).Assembly.Location)) changed = true;
			if (AddReference(producerDisplayName, vsp, typeof(XmlDocument).Assembly.Location)) changed = true;

			var serviceModelMode = GetServiceModelProducerMode();
			// The service contract references are needed only when some sub-producer is a
			// ServiceProducer and the target framework major version is at least 3.
			if (serviceModelMode != ServiceProducerMode.None && targetFrameworkVersionMajor >= 3) {
				if (AddReference(producerDisplayName, vsp, typeof(DataContractAttribute).Assembly.Location)) changed = true;
				if (AddReference(producerDisplayName, vsp, typeof(OperationContractAttribute).Assembly.Location)) changed = true;
				// GetServiceModelProducerMode returns Json or NoJson but never both, so this mask
				// test is true only in the Json case.
				if ((serviceModelMode & ServiceProducerMode.Json) == ServiceProducerMode.Json) {
					var wcfWebPath = AssemblyUtilities.GetAssemblyPath("System.ServiceModel.Web");
					// The web service model assembly is looked up by name; when no path is found,
					// the reference is skipped without failing.
					if (wcfWebPath != null && AddReference(producerDisplayName, vsp, wcfWebPath))
						changed = true;
				}
			}

			// Both the project's default framework and the requested target must be version 3 or
			// later; for example, a default of 4 with a target of 2 skips this reference.
			if (Package.Project.DefaultTargetFrameworkMajor >= 3 && targetFrameworkVersionMajor >= 3) {
				if (AddReference(producerDisplayName, vsp, typeof(System.Windows.Point).Assembly.Location)) changed = true;
			}

			if (designProducer != null) {
				Tracer.TraceRanges.Trace(TraceLevel.All | TraceLevel.Resource, "designProducer:" + designProducer);
				// The producer receives the target framework as a Version under a case-insensitive
				// key, so major 4 and minor 0 are passed as 4.0.
				var properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
				properties.Add("TargetFrameworkVersion", new Version(targetFrameworkVersionMajor, targetFrameworkVersionMinor));
				var references = designProducer.GetReferences(properties);
				// Each path the design producer returns is added in turn, and changed stays true
				// once any one of them is new.
				foreach (string file in references) {
					Tracer.TraceRanges.Trace(TraceLevel.All | TraceLevel.Resource, "designProducer add ref:" + file);
					if (AddReference(producerDisplayName, vsp, file)) changed = true;
				}
			}

			return changed;
		}

		/// <summary>
		/// Returns a status for command IDs this node decides itself. Any ID not matched here, or
		/// matched and then left by break, falls through to the base implementation.
		/// </summary>
		public override CfxNode.CommandStatus QueryNodeCommandStatus(Guid commandSet, uint id, ref string newText) {
			if (commandSet == VsMenus.guidStandardCommandSet97) {
				switch ((VSConstants.VSStd97CmdID)id) {
					// Hide project context menu commands that are not supported
					case VSConstants.VSStd97CmdID.AddNewItem:
					case VSConstants.VSStd97CmdID.AddExistingItem:
					case VSConstants.VSStd97CmdID.Start:
						return CommandStatus.Supported | CommandStatus.Invisible;

					// enable project context menu commands that are supported
					case VSConstants.VSStd97CmdID.ProjectProperties:
					case VSConstants.VSStd97CmdID.PropSheetOrProperties:
					case VSConstants.VSStd97CmdID.BuildSln:
					case VSConstants.VSStd97CmdID.RebuildSln:
					case VSConstants.VSStd97CmdID.BuildSel:
					case VSConstants.VSStd97CmdID.RebuildSel:
					case VSConstants.VSStd97CmdID.BuildCtx:
					case VSConstants.VSStd97CmdID.RebuildCtx:
						return CommandStatus.Supported | CommandStatus.Enabled;
				}
			} else if (commandSet == CfxNode.GuidMetrics) {
				return CommandStatus.Supported | CommandStatus.Invisible;
			}
			else if (commandSet == Constants.GuidPackageCmdSet) {
				switch (id) {
					case PkgCmdIDList.cmdidRegister:
						return CommandStatus.Supported | CommandStatus.Invisible;
					case PkgCmdIDList.cmdidNew:
					case PkgCmdIDList.cmdidOpen:
					case PkgCmdIDList.cmdidGenerateCode:
					case PkgCmdIDList.cmdidRunCodeFluent:
						return CommandStatus.Supported | CommandStatus.Enabled;
					case PkgCmdIDList.cmdidViewLog:
						// The view-log command stays visible but disabled until a build log path
						// exists.
						if (BuildLogFilePath == null)
							return CommandStatus.Supported;
						return CommandStatus.Supported | CommandStatus.Enabled;
					case PkgCmdIDList.cmdidViewReport:
						// With no reports, break hands the decision to the base class instead of
						// returning a status here.
						var result1 = ModelerReport.GetReports();
						if (result1.Count == 0)
							break;
						return CommandStatus.Supported | CommandStatus.Enabled;
					default:
						// IDs at or above cmdidReportsList form a dynamic list, one per report;
						// cmdidReportsList + 2 maps to index 2, the third report, and that
						// report's name becomes the menu text. An index past the report count
						// falls to the base class.
						if (id >= PkgCmdIDList.cmdidReportsList) {
							var index = (int)(id - PkgCmdIDList.cmdidReportsList);
							var result2 = ModelerReport.GetReports();
							if (index >= result2.Count)
								break;
							newText = result2[index].Name;
							return CommandStatus.Supported | CommandStatus.Enabled;
						}
						break;
				}
			} else if (commandSet == VsMenus.guidStandardCommandSet2K) {
				// In this command set, explore-folder is enabled and the debug and start commands
				// are hidden.
				switch ((VSConstants.VSStd2KCmdID)id) {
					case VSConstants.VSStd2KCmdID.ExploreFolderInWindows:
						return CommandStatus.Supported | CommandStatus.Enabled;
					case VSConstants.VSStd2KCmdID.PROJSTARTDEBUG:
					case VSConstants.VSStd2KCmdID.PROJSTEPINTO:
					case VSConstants.VSStd2KCmdID.Debug:
						return CommandStatus.Invisible | CommandStatus.Supported;
				}
			}

			return base.QueryNodeCommandStatus(commandSet, id, ref newText);
		}

		/// <summary>
		/// Json and NoJson are separate bits, so callers test for them with a mask.
		/// </summary>
		[Flags]
		internal enum ServiceProducerMode {
			None = 0,
			NoJson = 2,
			Json = 1,

		}

		/// <summary>
		/// Scans producers and their sub-producers in order and returns the mode of the first
		/// ServiceProducer it finds; any later ones are ignored. Returns None when there is no
		/// package, no project or no service sub-producer.
		/// </summary>
		internal ServiceProducerMode GetServiceModelProducerMode() {
			if (Package == null || Package.Project == null)
				return ServiceProducerMode.None;

			foreach (var producer in Package.Project.Producers) {
				foreach (var subProducer in producer.SubProducers) {
					var spInstance = subProducer.Instance as ServiceProducer;
					if (spInstance != null)
						return ((spInstance.JsonOptions & JsonOptions.EnableJson) == JsonOptions.EnableJson) ? ServiceProducerMode.Json : ServiceProducerMode.NoJson;
				}
			}
			return ServiceProducerMode.None;
		}
		/// <summary>
		/// Initializes a producer against the current project at most once. The producer is
		/// recorded in _producersInitialized only after Initialize returns, so a null instance or a
		/// thrown exception leaves it unrecorded and a later call tries again.
		/// </summary>
		internal void InitializeProducer(GalreTo.Model.Producer producer) {
			if (Package == null || Package.Project == null)
				return;

			bool val;
			if (_producersInitialized.TryGetValue(producer, out val))
				return;

			try {
				if (producer.Instance == null)
					return;
				producer.Instance.Initialize(Package.Project, producer);
			}
			catch {
				return;
			}
			_producersInitialized.Add(producer, true);
		}

		/// <summary>
		/// Follows the same once-only, retry-on-failure pattern as the producer overload, but uses
		/// _subProducersInitialized and ProducerDescriptorElement.Initialize.
		/// </summary>
		internal void InitializeProducer(GalreTo.Model.SubProducer producer) {
			if (Package == null || Package.Project == null)
				return;

			bool val;
			if (_subProducersInitialized.TryGetValue(producer, out val))
				return;

			try {
				if (producer.Instance == null)
					return;
				ProducerDescriptorElement.Initialize(producer);
			}
			catch {
				return;
			}
			_subProducersInitialized.Add(producer, true);
		}

		/// <summary>
		/// Sets the properties for the project node. Called by the VS shell
		/// when setting soure parameters.
		/// </summary>
		/// <param name="propertyId">ID of the property</param>
		/// <param name="value">Value that should be stored in the property</param>
		public override void SetPropertyValue(__VSHPROPID propertyId, object value) {
			// The parent hierarchy and its item id are kept in fields so that GetPropertyValue can
			// hand them back when asked for the same property IDs.
			if (propertyId == __VSHPROPID.VSHPROPID_ParentHierarchy) {
				_hierarchy = (IVsHierarchy)value;
			} else if (propertyId == __VSHPROPID.VSHPROPID_ParentHierarchyItemid) {
				_parentHierarchyId = ConvertUtilities.ChangeType<uint>(value);
			} else {
				base.SetPropertyValue(propertyId, value);
			}
		}

		/// <summary>
		/// IVsHierarchy interface functions.
		/// </summary>
		/// <param name="propertyId">Parameter identifying the property</param>
		public override object GetPropertyValue(__VSHPROPID propertyId, object defaultValue) {
			// The same property ID is checked against three enums in turn: __VSHPROPID, then
			// __VSHPROPID2, then __VSHPROPID3. The first match returns, and an ID that matches
			// none goes to the base class with the default value.
			switch (propertyId) {
				case __VSHPROPID.VSHPROPID_CanBuildFromMemory:
					return false;
				case __VSHPROPID.VSHPROPID_HasEnumerationSideEffects:
					return true;
				case __VSHPROPID.VSHPROPID_ParentHierarchy:
					return _hierarchy;
				case __VSHPROPID.VSHPROPID_ParentHierarchyItemid:
					return _parentHierarchyId;
				case __VSHPROPID.VSHPROPID_ExpandByDefault:
					return true;

				case __VSHPROPID.VSHPROPID_ProjectDir:
					return Package.DirectoryPath;

				case __VSHPROPID.VSHPROPID_CmdUIGuid:
					return ProjectGuid;

				case __VSHPROPID.VSHPROPID_ConfigurationProvider:
					return ConfigProvider;
			}

			switch ((__VSHPROPID2)propertyId) {
				case __VSHPROPID2.VSHPROPID_DisableApplicationSettings:
					return true;
				case __VSHPROPID2.VSHPROPID_SupportsProjectDesigner:
					return true;
				case __VSHPROPID2.VSHPROPID_PropertyPagesCLSIDList:
					// Each property page list is the page GUIDs joined into a semicolon-delimited
					// string.
					return VsUtilities.CreateSemicolonDelimitedListOfStringFromGuids(GetConfigurationIndependentPropertyPages());
				case __VSHPROPID2.VSHPROPID_CfgPropertyPagesCLSIDList:
					return VsUtilities.CreateSemicolonDelimitedListOfStringFromGuids(GetConfigurationDependentPropertyPages());
				case __VSHPROPID2.VSHPROPID_PriorityPropertyPagesCLSIDList:
					// The priority page list holds only Guid.Empty.
					return VsUtilities.CreateSemicolonDelimitedListOfStringFromGuids(new Guid[] { Guid.Empty });

				case __VSHPROPID2.VSHPROPID_AddItemTemplatesGuid:
					// The value returned here is the one AddItem sets just before it shows the
					// add-item dialog.
					return AddItemTemplatesGuid;
				case __VSHPROPID2.VSHPROPID_ProjectDesignerEditor:
					return Microsoft.VisualStudio.VSConstants.GUID_ProjectDesignerEditor;
			}

			switch ((__VSHPROPID3)propertyId) {
				case __VSHPROPID3.VSHPROPID_TargetFrameworkVersion:
					return GetTargetFrameworkVersion();
			}

			return base.GetPropertyValue(propertyId, defaultValue);
		}

		/// <summary>
		/// Holds the template GUID for the add-item dialog; AddItem sets it before showing the
		/// dialog and resets it to the project GUID afterwards.
		/// </summary>
		internal Guid AddItemTemplatesGuid {
			get;
			set;
		}

		/// <summary>
		/// The only configuration-independent page is the general page.
		/// </summary>
		internal Guid[] GetConfigurationIndependentPropertyPages() {
			return new Guid[] {
				typeof(GeneralPropertyPage).GUID
			};
		}

		/// <summary>
		/// The only page that depends on configuration is the build page.
		/// </summary>
		internal Guid[] GetConfigurationDependentPropertyPages() {
			return new Guid[] {
				typeof(ProjectBuildPropertyPage).GUID
			};
		}

		/// <summary>
		/// Packs the default target framework as major * 65536 + minor, so major 3 and minor 5 give
		/// 196613. A minor above 65535 would spill into the major part.
		/// </summary>
		internal uint GetTargetFrameworkVersion() {
			//4 byte int: 2 byte major version # + 2 byte minor version #
			return (uint)((Package.Project.DefaultTargetFrameworkMajor << 16) + Package.Project.DefaultTargetFrameworkMinor);
		}

		/// <summary>
		/// IVsProject and IVsProject2 both forward to the IVsProject3 implementation, so all add
		/// requests follow one path.
		/// </summary>
		int IVsProject.AddItem(uint itemidLoc, VSADDITEMOPERATION dwAddItemOperation, string pszItemName, uint cFilesToOpen, string[] rgpszFilesToOpen, IntPtr hwndDlgOwner, VSADDRESULT[] pResult) {
			return ((IVsProject3)this).AddItem(itemidLoc, dwAddItemOperation, pszItemName, cFilesToOpen, rgpszFilesToOpen, hwndDlgOwner, pResult);
		}

		int IVsProject2.AddItem(uint itemidLoc, VSADDITEMOPERATION dwAddItemOperation, string pszItemName, uint cFilesToOpen, string[] rgpszFilesToOpen, IntPtr hwndDlgOwner, VSADDRESULT[] pResult) {
			return ((IVsProject3)this).AddItem(itemidLoc, dwAddItemOperation, pszItemName, cFilesToOpen, rgpszFilesToOpen, hwndDlgOwner, pResult);
		}
		/// <summary>
		/// Forwards with no editor flags, empty editor and logical-view GUIDs, and no physical
		/// view.
		/// </summary>
		int IVsProject3.AddItem(uint itemidLoc, VSADDITEMOPERATION dwAddItemOperation, string pszItemName, uint cFilesToOpen, string[] rgpszFilesToOpen, IntPtr hwndDlgOwner, VSADDRESULT[] pResult) {
			Tracer.TraceRanges.Trace(TraceLevel.Information | TraceLevel.Methods);
			var empty = Guid.Empty;
			return ((IVsProject3)this).AddItemWithSpecific(itemidLoc, dwAddItemOperation, pszItemName, cFilesToOpen, rgpszFilesToOpen, hwndDlgOwner, 0, ref empty, null, ref empty, pResult);
		}


		/// <summary>
		/// Only open-file and link-to-file operations are handled; any other operation returns a
		/// not-implemented result before any work is done.
		/// </summary>
		int IVsProject3.AddItemWithSpecific(uint itemidLoc, VSADDITEMOPERATION dwAddItemOperation, string pszItemName, uint cFilesToOpen, string[] rgpszFilesToOpen, IntPtr hwndDlgOwner, uint grfEditorFlags, ref Guid rguidEditorType, string pszPhysicalView, ref Guid rguidLogicalView, VSADDRESULT[] pResult) {
			if (dwAddItemOperation != VSADDITEMOPERATION.VSADDITEMOP_LINKTOFILE && dwAddItemOperation != VSADDITEMOPERATION.VSADDITEMOP_OPENFILE) {
				Tracer.TraceRanges.Trace(TraceLevel.Information | TraceLevel.Methods, "NOTIMPL");
				return VsUtilities.ReturnNonImplemented(TraceLevel.Information | TraceLevel.Methods);
			}

			var result = VSADDRESULT.ADDRESULT_Success;
			// When no files are given, the method still writes Success into pResult (if it has
			// room) and returns S_OK.
			if (rgpszFilesToOpen != null && rgpszFilesToOpen.Length > 0) {
				if (pResult == null || pResult.Length == 0) {
					Tracer.TraceRanges.Trace(TraceLevel.Information | TraceLevel.Methods, "invalid pResult");
					return VsUtilities.ReturnFail(TraceLevel.Information | TraceLevel.Methods);
				}

				var node = GetNode(itemidLoc);
				if (node == null) {
					Tracer.TraceRanges.Trace(TraceLevel.Information | TraceLevel.Methods, "Node " + itemidLoc + "is not found");
					return VsUtilities.ReturnFail(TraceLevel.Information | TraceLevel.Methods);
				}

				// Each file overwrites result, so pResult reports the outcome of the last file
				// processed. For example, an empty first entry sets Failure, and a second file
				// that adds cleanly then sets Success.
				for (int i = 0; i < rgpszFilesToOpen.Length; i++) {
					var fileToOpen = rgpszFilesToOpen[i];
					if (string.IsNullOrEmpty(fileToOpen)) {
						result = VSADDRESULT.ADDRESULT_Failure;
						continue;
					}

					try {
						if (dwAddItemOperation == VSADDITEMOPERATION.VSADDITEMOP_OPENFILE) {
							// A file that does not exist on disk is recorded as Cancel, and
							// processing moves on to the next file.
							if (!File.Exists(fileToOpen)) {
								result = VSADDRESULT.ADDRESULT_Cancel;
								continue;
							}
							result = node.AddExistingItem(fileToOpen);
						} else if (dwAddItemOperation == VSADDITEMOPERATION.VSADDITEMOP_LINKTOFILE) {
							// In link mode the file path is passed as the template path, and
							// pszItemName becomes the new item's name.
							result = node.AddNewItem(fileToOpen, pszItemName);
						}
					}
					catch (IOException ex) {
						VsUtilities.ShowErrorMessageBox(ProjectNode.Site, "File Operation Failed", ex.Message);
					}
					catch (Exception ex) {
						ExceptionHandler.HandleException(ex);
					}
				}
			}

			if (pResult != null && pResult.Length > 0)
				pResult[0] = result;

			// Returns S_OK even when the per-file outcome is Failure or Cancel; callers have to
			// read pResult to find out what happened.
			return VSConstants.S_OK;
		}

		/// <summary>
		/// True only when the file sits directly in the project directory, not in a subfolder. The
		/// comparison ignores case using the current culture, so a file in a subfolder of the
		/// project directory returns false.
		/// </summary>
		public bool IsChildFilePath(string filePath) {
			if (filePath == null)
				throw new ArgumentNullException("filePath");

			var directoryName = Path.GetDirectoryName(filePath);
			return string.Compare(Package.DirectoryPath, directoryName, true, CultureInfo.CurrentCulture) == 0;
		}

		public override VSADDRESULT AddExistingItem(string filePath) {
			if (filePath == null)
				throw new ArgumentNullException("filePath");

			Tracer.TraceRanges.Trace(TraceLevel.Information | TraceLevel.Methods, "filePath:" + filePath);

			// A path already present in AllNodes is not added again, and the method returns
			// Cancel.
			if (AllNodes[filePath] != null) {
				Tracer.TraceRanges.Trace(TraceLevel.Information | TraceLevel.Methods, "already exists in project");
				return VSADDRESULT.ADDRESULT_Cancel;
			}

			var package = new GalreTo.Model.Packaging.ProjectPackage();
			string ext = Path.GetExtension(filePath);
			// Model part and package files are opened where they are and loaded only when the
			// package has a root model part.
			if (GalreTo.Model.Common.Packaging.Part.IsPartModelExtension(ext) || GalreTo.Model.Common.Packaging.Package.IsPackageExtension(ext)) {
				package.Open(filePath, GalreTo.Model.ProjectLoadOptions.Download | GalreTo.Model.ProjectLoadOptions.LoadReferences);
				if (package.RootModelPart != null)
					PartsNode.LoadPackage(package);
			}
			else {
				// Other files are brought into the project directory only when they lie outside
				// it. A file of another type that is already in the directory loads nothing, but
				// Success is still returned.
				if (!IsChildFilePath(filePath)) {
					var fileName = Path.GetFileName(filePath);
					var childFilePath = Path.Combine(Package.DirectoryPath, fileName);
					// The document tracker is asked about the target path in the project
					// directory, not the source path, because that is where the file will end up.
					if (!DocumentTracker.CanAddFile(childFilePath, VSQUERYADDFILEFLAGS.VSQUERYADDFILEFLAGS_NoFlags)) {
						Tracer.TraceRanges.Trace(TraceLevel.Information | TraceLevel.Methods, "cannot add item");
						return VSADDRESULT.ADDRESULT_Failure;
					}

					// The file is written to the project-directory path first, and the package is
					// then opened from that path.
					IOUtilities.PathOverwrite(filePath, childFilePath, true);

					package.Open(childFilePath, GalreTo.Model.ProjectLoadOptions.Download | GalreTo.Model.ProjectLoadOptions.LoadReferences);
					PartsNode.LoadPackage(package);
				}
			}

			return VSADDRESULT.ADDRESULT_Success;
		}

		/// <summary>
		/// Opens the dialog on this node, using the project GUID as the template GUID and a filter
		/// for model files.
		/// </summary>
		internal int AddItem(bool existing) {
			return AddItem(Id, ProjectGuid, "Model Files (*.xml,*.cfp);*.xml,*.cfp", existing);
		}

		internal int AddItem(uint itemId, Guid templateGuid, string filter, bool existing) {
			// When the shell has no add-item dialog service, the method returns a not-supported
			// command error instead of throwing.
			var addItem = (IVsAddProjectItemDlg)Site.GetService(typeof(IVsAddProjectItemDlg));
			if (addItem != null) {
				__VSADDITEMFLAGS flags;
				// Adding existing items allows multi-select and a sticky filter; adding new items
				// shows the templates and suggests a name.
				if (existing)
					flags = __VSADDITEMFLAGS.VSADDITEM_AllowMultiSelect | __VSADDITEMFLAGS.VSADDITEM_AllowStickyFilter | __VSADDITEMFLAGS.VSADDITEM_AddExistingItems;
				else
					flags = __VSADDITEMFLAGS.VSADDITEM_AllowHiddenTreeView | __VSADDITEMFLAGS.VSADDITEM_AddNewItems | __VSADDITEMFLAGS.VSADDITEM_SuggestTemplateName;


				string selectedPath = this.Url;

				var dlgTemplateGuid = templateGuid;
				// The template GUID must be set before the dialog opens, because the shell may
				// query it through GetPropertyValue while the dialog is showing.
				AddItemTemplatesGuid = dlgTemplateGuid;
				var hier = (IVsProject)this;
				int continue2;
				int hr = addItem.AddProjectItemDlg(itemId, ref dlgTemplateGuid, hier, (uint)flags, null, null, ref selectedPath, ref filter, out continue2);
				ProjectNode.AddItemTemplatesGuid = ProjectNode.ProjectGuid;

				// A user cancel in the dialog is not treated as a failure; any other failing
				// HRESULT is thrown.
				if (hr != VSConstants.OLE_E_PROMPTSAVECANCELLED) {
					VsUtilities.ThrowOnFailure(hr);
				}

				return VSConstants.S_OK;
			}

			return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
		}

		/// <summary>
		/// Adds new file node to hierarchy and add it to the project.
		/// </summary>
		public override VSADDRESULT AddNewItem(string templateFilePath, string name) {
			// Builds the target path in the project directory from name, creates it from the
			// template, and loads it as a package.
			if (templateFilePath == null)
				throw new ArgumentNullException("templateFilePath");
			if (name == null)
				throw new ArgumentNullException("name");

			var filePath = Path.Combine(Package.DirectoryPath, name);
			var extension = Path.GetExtension(filePath).ToLowerInvariant();
			// A name with no extension gets .cfp, so "Model" becomes Model.cfp, while "Model.xml"
			// is kept as it is.
			if (string.IsNullOrEmpty(extension))
				filePath += ".cfp";

			Tracer.TraceRanges.Trace(TraceLevel.Information | TraceLevel.Methods, "ProjectPath:" + Url + " filePath:" + filePath);

			// The duplicate check runs after the extension is appended, so "Model" and "Model.cfp"
			// count as the same item.
			if (AllNodes[filePath] != null) {
				Tracer.TraceRanges.Trace(TraceLevel.Information | TraceLevel.Methods, "aleady exists in project");
				return VSADDRESULT.ADDRESULT_Cancel;
			}

			if (!DocumentTracker.CanAddFile(filePath, VSQUERYADDFILEFLAGS.VSQUERYADDFILEFLAGS_NoFlags)) {
				Tracer.TraceRanges.Trace(TraceLevel.Information | TraceLevel.Methods, "cannot add item");
				return VSADDRESULT.ADDRESULT_Failure;
			}

			// The file must exist on disk before the package can be opened from it.
			CreateFileFromTemplate(templateFilePath, filePath, name, null);
			var package = new GalreTo.Model.Packaging.ProjectPackage();
			package.Open(filePath, GalreTo.Model.ProjectLoadOptions.Download | GalreTo.Model.ProjectLoadOptions.LoadReferences);
			PartsNode.LoadPackage(package);

			return VSADDRESULT.ADDRESULT_Success;
		}

		internal static string ProcessReplacement(string text, string defaultNamespace) {
			// Replaces every $DefaultNamespace$ token in the template text with the given
			// namespace.
			return GalreTo.Modeler.Utilities.StringUtilities.Replace(text, "$DefaultNamespace$", defaultNamespace, true);
		}

		/// <summary>
		/// A non-empty project default namespace takes priority. Otherwise the caller's namespace
		/// is used, and if that is null too, the file name without its extension is used, so
		/// Sales.cfp gives Sales. The base class then carries out its own replacements.
		/// </summary>
		protected override string ProcessReplacement(string templateFilePath, string filePath, string text, string name, string defaultNamespace) {
			if (ProjectNode.Package == null
				|| string.IsNullOrEmpty(ProjectNode.Package.Project.DefaultNamespace)) {
				if (defaultNamespace == null)
					defaultNamespace = Path.GetFileNameWithoutExtension(filePath);
				text = ProcessReplacement(text, defaultNamespace);
			}
			else {
				text = ProcessReplacement(text, ProjectNode.Package.Project.DefaultNamespace);
			}

			return base.ProcessReplacement(templateFilePath, filePath, text, name, defaultNamespace);
		}
	}
}
