/*
 * Keeps a target Visual Studio project in step with the files and assembly references produced by
 * a producer. UpdateTargetProjects finds the target project in the open solution by path, then
 * UpdateTargetProject adds new files and removes stale ones. Ownership of a file is recorded as a
 * "CodeFluentProducer" item attribute in the project file: SetItemProducerId writes it and
 * GetItemProducerId reads it back on the next run. A file counts as stale only when it carries the
 * same producer id but is missing from the new file list. UpdateReferences then adds either .NET
 * or Silverlight assembly references, depending on the project type.
 */
#pragma warning disable 1591
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Package;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using OleConstants = Microsoft.VisualStudio.OLE.Interop.Constants;
using IOLEDataObject = Microsoft.VisualStudio.OLE.Interop.IDataObject;
using EnvDTE;
using Project = EnvDTE.Project;
using VSLangProj;
using System.Windows.Threading;
using GalreTo.Model;
using System.Xml;
using GalreTo.Model.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;
using System.Xml.Schema;
using GalreTo.Runtime.Design;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Modeler.Package.Utilities;
using Microsoft.VisualStudio.TextManager.Interop;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package
{
	/// <summary>
	/// This node will hold propeties, commands, etc for the project as a whole
	/// </summary>
	public partial class CfxProjectNode : CfxNode
    {
        /// <summary>
        /// Returns true only if project items or references were actually changed. Each early exit
        /// returns false: no files, neither of the two layout flags set, no target name, target not
        /// found, or a target with no automation project or no property storage. The last three
        /// also write a warning to the output.
        /// </summary>
        private bool UpdateTargetProjects(string targetProjectName, TargetProjectLayoutOptions layout, string producerId, string producerDisplayName, string[] files, IDesignProducer designProducer)
		{
			Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, "producer '" + producerDisplayName + "' files:" + files.Length + " targetProject:'" + targetProjectName + "' layout:" + layout);
		
			// An empty file list also skips the reference update, even when AddReferences is set.
			if (files.Length == 0)
				return false;

				// Only IncludeProjectItems and AddReferences make this method do anything; other
				// flags such as AddOnly only change how the item update behaves.
				if (((layout & TargetProjectLayoutOptions.IncludeProjectItems) != TargetProjectLayoutOptions.IncludeProjectItems) &&
					((layout & TargetProjectLayoutOptions.AddReferences) != TargetProjectLayoutOptions.AddReferences))
					return false;


				if (targetProjectName == null)
					return false;


			// Every project in the solution is wrapped in a VsHierarchyNode and compared by its
			// Url, so targetProjectName must be a path that IOUtilities.PathIsEqual can match
			// against a project's location.
			IVsSolution solution = (IVsSolution)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsSolution));

			List<IVsHierarchy> projects = new List<IVsHierarchy>(VsUtilities.GetProjectsInSolution(solution));
			VsHierarchyNode targetProject = null;

			foreach (IVsHierarchy project in projects)
			{
				VsHierarchyNode node = new VsHierarchyNode(project);

				if ((node.Url != null) && (IOUtilities.PathIsEqual(node.Url, targetProjectName)))
				{
					targetProject = node;
					break;
				}
			}

			if (targetProject == null)
			{
				OutputWarning(true, "producer '" + producerDisplayName + "' target project path '" + targetProjectName + "' was not found.");
				return false;
			}

			// The EnvDTE Project is needed later to enumerate items and to reach VSLangProj
			// references.
			if (targetProject.Project == null)
			{
				OutputWarning(true, "producer '" + producerDisplayName + "' target project '" + targetProject.Caption + "' cannot be updated.");
                return false;
			}

			// Property storage holds the per-item producer attribute, and removal depends on that
			// attribute, so projects without it are refused.
			if (targetProject.PropertyStorage == null)
			{
				OutputWarning(true, "producer '" + producerDisplayName + "' target project '" + targetProject.Caption + "' cannot be updated as it does not support Visual Studio property storage.");
                return false;
			}

			Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " targetProject:" + targetProject.Caption);

			OutputLine("Producer '" + producerDisplayName + "' is updating target project '" + targetProject.Caption + "'");

			bool changed = false;

			if ((layout & TargetProjectLayoutOptions.IncludeProjectItems) == TargetProjectLayoutOptions.IncludeProjectItems)
			{
				if (_uiDispatcher != null)
				{
					// The work runs on the UI dispatcher and this method waits for it, so
					// "changed" covers both the item update and the reference update below.
					_uiDispatcher.Invoke((CrossAppDomainDelegate)delegate
					{
						// allowRemoval is the inverse of the AddOnly flag, so with AddOnly set,
						// stale producer-owned files are kept.
						if (UpdateTargetProject(designProducer, producerId, files, producerDisplayName, targetProject, ((layout & TargetProjectLayoutOptions.AddOnly) != TargetProjectLayoutOptions.AddOnly)))
							changed = true;
					});
				}
				else
				{
					if (UpdateTargetProject(designProducer, producerId, files, producerDisplayName, targetProject, ((layout & TargetProjectLayoutOptions.AddOnly) != TargetProjectLayoutOptions.AddOnly)))
							changed = true;
				}
			}

			// This runs after the item update and does not depend on it. The flag test comes
			// first, so UpdateReferences is only called when AddReferences is set.
			if (((layout & TargetProjectLayoutOptions.AddReferences) == TargetProjectLayoutOptions.AddReferences) && UpdateReferences(producerDisplayName, designProducer, targetProject.Project))
				changed = true;

			return changed;
		}

	    /// <summary>
	    /// Returns null when the project has no property storage or when the attribute cannot be
	    /// read. Callers treat null like any other id, so an item with no attribute only matches a
	    /// null producerId.
	    /// </summary>
	    private static string GetItemProducerId(VsHierarchyNode node, uint id)
	    {
	        string producerId = null;
            IVsBuildPropertyStorage storage = node.PropertyStorage;
	        if (storage != null)
	        {
	            try
	            {
	                // The attribute name must match the one written in SetItemProducerId, or files
	                // added by a producer will never be recognised as its own later.
	                storage.GetItemAttribute(id, "CodeFluentProducer", out producerId);
	            }
	            catch (Exception exception)
	            {
					Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: GetItemAttribute:" + exception);
	            }
	        }
	        return producerId;
	    }

        /// <summary>
        /// Returns false when the project file cannot be edited, when there is no property storage,
        /// or when writing the attribute throws. Errors are only traced and never thrown.
        /// </summary>
        private static bool SetItemProducerId(IServiceProvider site, VsHierarchyNode project, uint itemId, string itemUrl, string producerId)
	    {
            // The edit check runs only when itemUrl is non-empty. QEF_ReportOnly asks the edit
            // query service to report whether editing is allowed without prompting, and
            // QEF_NoReload prevents a reload of the project file.
            if (!string.IsNullOrEmpty(itemUrl) && (!CanEdit(site, project.Url, false, tagVSQueryEditFlags.QEF_NoReload | tagVSQueryEditFlags.QEF_ReportOnly)))
	        {
                Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: SetItemAttribute '" + project.Url + "' cannot edit");
                return false;
	        }

	        IVsBuildPropertyStorage storage = project.PropertyStorage;
	        if (storage == null)
	            return false;
	        try
	        {
	            storage.SetItemAttribute(itemId, "CodeFluentProducer", producerId);
	        }
            catch (Exception exception)
	        {
                Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: SetItemAttribute:" + exception);
                return false;
	        }
	        return true;
	    }

        /// <summary>
        /// Walks one project item and all its descendants and collects, keyed by full path, those
        /// whose producer attribute equals producerId. The caller's dictionary is case-insensitive,
        /// so paths that differ only in case count as the same file.
        /// </summary>
        private static void AddProducerOwnedFiles(string producerId, Dictionary<string, ProjectItem> existing, VsHierarchyNode targetProject, ProjectItem item)
	    {
            if (item == null)
                return;

	        if (targetProject.Hierarchy == null)
	            return;

	        uint itemId;

	        // If the item's file name cannot be resolved to a hierarchy id, the item is skipped
	        // together with its whole subtree.
	        if (targetProject.Hierarchy.ParseCanonicalName(item.get_FileNames(1), out itemId) >= 0)
	        {
	            string itemProducerId = GetItemProducerId(targetProject, itemId);

	            // Children are visited whether or not this item matched, so owned files nested
	            // under folders or other files are still found.
	            if (producerId == itemProducerId)
	            {
	                bool ok = false;
	                string path = item.get_FileNames(1);
	                try
	                {
	                    // Relative names are resolved against the project directory, e.g.
	                    // "Gen\A.cs" with ProjectDir "C:\P" becomes "C:\P\Gen\A.cs". GetFullPath
	                    // then normalises the result so it can match the producer's file paths.
	                    if (!Path.IsPathRooted(path))
	                    {
	                        path = Path.Combine(targetProject.ProjectDir, path);
	                    }
	                    path = Path.GetFullPath(path);
	                    ok = true;
	                }
                    catch (Exception exception)
                    {
                        Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: AddProducerOwnedFiles:" + exception);
                    }
	                if (ok)
	                {
	                    existing.Add(path, item);
	                }
	            }
	            if (item.ProjectItems != null)
	            {
	                foreach (ProjectItem subItem in item.ProjectItems)
	                {
	                    AddProducerOwnedFiles(producerId, existing, targetProject, subItem);
	                }
	            }
	        }
	    }

        /// <summary>
        /// Convenience form with a single context entry. The result of the command is discarded.
        /// </summary>
        private static bool ExecuteCommand(IDesignProducer designProducer, DesignProducerCommand command, string name0, object value0)
        {
            return ExecuteCommand(designProducer, command, name0, value0, null, null);
        }

        /// <summary>
        /// Builds a case-insensitive context from up to two name/value pairs. A pair with a null
        /// name is left out, and if both names are equal ignoring case, the second value wins.
        /// </summary>
        private static bool ExecuteCommand(IDesignProducer designProducer, DesignProducerCommand command, string name0, object value0, string name1, object value1)
        {
            object result;
            Dictionary<string, object> context = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (name0 != null)
            {
                context[name0] = value0;
            }
            if (name1 != null)
            {
                context[name1] = value1;
            }
            return ExecuteCommand(designProducer, command, context, out result);
        }

        private static bool ExecuteCommand(IDesignProducer designProducer, DesignProducerCommand command, IDictionary<string, object> context)
        {
            object result;
            return ExecuteCommand(designProducer, command, context, out result);
        }

        /// <summary>
        /// Returns false, with a null result, when the producer does not implement IDesignProducer2
        /// (a null producer included) or when the command throws. Exceptions are traced rather than
        /// passed to the caller.
        /// </summary>
        private static bool ExecuteCommand(IDesignProducer designProducer, DesignProducerCommand command, IDictionary<string, object> context, out object result)
        {
            result = null;
            IDesignProducer2 producer2 = designProducer as IDesignProducer2;
            if (producer2 == null)
            {
                return false;
            }
            try
            {
                // The enum value is passed as its integer code, so the producer must use the same
                // numbering for DesignProducerCommand.
                result = producer2.ExecuteCommand((int)command, context);
            }
            catch (Exception exception)
            {
                Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: ExecuteCommand(" + command + ") on '" + designProducer + "': " + exception);
                return false;
            }
            return true;
        }

	    /// <summary>
	    /// Works out the difference between the files the producer now emits and the files the
	    /// project already attributes to it, then adds the missing ones and, when allowRemoval is
	    /// true, removes the stale ones. Returns true when anything was added or removed, so the
	    /// caller knows the project needs saving.
	    /// </summary>
	    private bool UpdateTargetProject (IDesignProducer designProducer, string producerId, IEnumerable<string> files, string producerDisplayName, VsHierarchyNode targetProject, bool allowRemoval)
	    {
            List<string> addedFiles = new List<string>();
			bool requireSave = false;

            // Keys are full paths compared ignoring case, so the incoming file paths must be full
            // paths for the lookup below to work.
            Dictionary<string, ProjectItem> existing = new Dictionary<string, ProjectItem>(StringComparer.OrdinalIgnoreCase);

            foreach (ProjectItem projectItem in targetProject.Project.ProjectItems)
			{
                AddProducerOwnedFiles(producerId, existing, targetProject, projectItem);
			}

			// Example: the project owns {A, B} and the producer now emits {B, C}. C goes into
			// addedFiles, B is dropped from existing, and existing is left holding A, the stale
			// file.
			foreach (string file in files)
			{
                if (!existing.ContainsKey(file))
                    addedFiles.Add(file);
                else
                    existing.Remove(file);
			}

			// Nothing to add or remove means no project edits, no output lines and no save.
			if (addedFiles.Count == 0 && existing.Count == 0)
			{
                Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " nothing to add, nothing to remove");
				return false;
			}

            foreach (string addedFile in addedFiles)
			{
				// A listed file that is not on disk is traced and skipped, and does not stop the
				// others.
				if (!File.Exists(addedFile))
				{
                    Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: file:" + addedFile + " does not exists!");
				}
				else
				{
                    OutputLine("Producer '" + producerDisplayName + "' is updating target project '" + targetProject.Caption + "', add file '" + addedFile + "'");

                    ProjectItem fileItem;
                    try
                    {
                        // Finds or creates the project folder chain that mirrors the file's
                        // directory. A null container means the file lies outside the project
                        // directory or a folder could not be created.
                        ProjectItems container = GetContainerForFile(targetProject.Project, Path.GetDirectoryName(addedFile), addedFile, out fileItem);
                        if (container == null)
                        {
                            Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: container for file '" + addedFile + "' was not found!");
                            continue;
                        }
                        // GetContainerForFile may already have added the file on a fallback path
                        // and returned it in fileItem; adding it a second time is avoided here.
                        if (fileItem == null)
                        {
                            fileItem = container.AddFromFile(addedFile);
                        }
                    }
                    catch (COMException cex)
                    {
                        Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: add file (hr=0x" + cex.ErrorCode.ToString("X8") + "):" + cex);
                        // E_FAIL from adding one file skips only that file. Any other COM error
                        // stops the whole update.
                        if (cex.ErrorCode == VSConstants.E_FAIL)
                        {
                            continue;
                        }
                        throw;
                    }
                    catch (Exception exception)
                    {
                        Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: add file:" + exception);
                        // A cancelled add is detected only by this text in the exception message,
                        // and the file is skipped.
                        if (exception.Message != null && exception.Message.Contains("ADDRESULT_Cancel"))
                        {
                            // Just try to go on.
                            continue;
                        }
                        throw;
                    }

			        // Sets the build action for SQL files first, then lets the producer adjust the
			        // item through its own command, which it may not support.
			        SetProjectItemProperties(fileItem);

			        ExecuteCommand(designProducer, DesignProducerCommand.SetProjectItemProperties, "file", addedFile, "item", fileItem);

			        string itemName = fileItem.get_FileNames(1);

			        uint itemId;

			        // The hierarchy id of the new item is needed to store the producer attribute
			        // on it, which is what lets a later run find and remove this file.
			        targetProject.Hierarchy.ParseCanonicalName(itemName, out itemId);
	        			
			        SetItemProducerId(Site, targetProject, itemId, fileItem.get_FileNames(1), producerId);

			        requireSave = true;
				}
			}

            // Stale files are removed from the project and then deleted from disk; a failure on
            // one file does not stop the rest.
            if (allowRemoval)
            {
                foreach (KeyValuePair<string, ProjectItem> projectItem in existing)
				{
                    OutputLine("Producer '" + producerDisplayName + "' is updating target project '" + targetProject.Caption + "', delete file '" + projectItem.Key + "'");
					
					try
					{
                        Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " delete itemid:" + projectItem.Value.Name + " file:" + projectItem.Key);

                        // On Visual Studio 2012 or later, Remove takes the item out of the project
                        // without deleting it. On older versions Delete is tried first and Remove
                        // is the fallback. In both cases the file itself is deleted by PathDelete
                        // below.
                        if (GalreTo.Model.Project.IsRunningInVisualStudio2012OrHigher())
                        {
                            projectItem.Value.Remove();
                        }
                        else
                        {
                            // If Delete fails, fall back to just removing the item from the project.
                            try
                            {
                                projectItem.Value.Delete();
                            }
                            catch (Exception exception)
                            {
                                Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ArgumentException:" + exception);
                                projectItem.Value.Remove();
                            }
                        }

                        IOUtilities.PathDelete(projectItem.Key);
	
                        requireSave = true;
					}
					catch (ArgumentException aex)
					{
                        Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ArgumentException:" + aex);
					}
					catch (COMException cex)
					{
                        Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " COMException:" + cex);
                        // E_FAIL and one other specific HRESULT only skip this file; any other COM
                        // error is rethrown.
                        if (cex.ErrorCode != VSConstants.E_FAIL && cex.ErrorCode != unchecked((int)0x8004000C))
                        {
                            throw;
                        }
					}
				}
            }

            return requireSave;
		}

        /// <summary>
        /// Gives files with the ".sql" extension the build action None, so the project does not
        /// compile or copy them. Other files and items without a file name are left alone.
        /// </summary>
        private void SetProjectItemProperties(ProjectItem item)
        {
            if (item == null)
            {
                return;
            }

            string fileName = item.get_FileNames(1);
            if (fileName == null)
            {
                return;
            }

            string extension = Path.GetExtension(fileName);
            if (extension == null)
            {
                return;
            }

            // The comparison is an ordinary case-sensitive string match.
            if (extension == ".sql")
            {
                try
                {
                    try
                    {
                        // The typed VSLangProj enum value is tried first and the string "None" is
                        // the fallback. Failures of both are ignored so that the property never
                        // stops the file from being added.
                        item.Properties.Item("BuildAction").Value = prjBuildAction.prjBuildActionNone;
                    }
                    catch
                    {
                        item.Properties.Item("BuildAction").Value = "None";
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Returns the ProjectItems collection that matches the directory path inside the project,
        /// creating missing folders one segment at a time. Returns null when path is outside the
        /// project directory or a segment cannot be resolved. In some fallback cases the file
        /// itself is added here and returned through fileItem.
        /// </summary>
        private ProjectItems GetContainerForFile(Project project, string path, string file, out ProjectItem fileItem)
		{
            fileItem = null;
            
            VsHierarchyNode node = new VsHierarchyNode(project);

			string projectPath = node.ProjectDir;

			// Falls back to the folder of the project file when the hierarchy reports no project
			// directory.
			if (string.IsNullOrEmpty(projectPath))
                projectPath = Path.GetDirectoryName(project.FullName);

            // Only paths equal to or below the project directory can be placed in the project
            // tree.
            if (!IOUtilities.PathIsChildOrEqual(projectPath, path))
			{
                Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: folder path '" + path + "' is not relative to project path '" + projectPath + "'");
				return null;
			}

            // Example: projectPath "C:\P" and path "C:\P\Gen\Sub" give relativePath "\Gen\Sub",
            // which splits into the segments "Gen" and "Sub". A path equal to the project
            // directory gives an empty string, and the project's root items are returned.
            string relativePath = path.Substring(projectPath.Length);

			if (string.IsNullOrEmpty(relativePath))
				return project.ProjectItems;

			ProjectItem pi = null;

            string[] folders = relativePath.Split(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
			
			for (int i = 0; i < folders.Length; i++)
			{
				// The first segment is looked up in the project root. Each later segment is looked
				// up under the folder found for the one before it, so pi always holds the deepest
				// folder resolved so far.
				ProjectItems projItems = (i == 0) ? project.ProjectItems : pi.ProjectItems;

				string previousFileItemName = null;

				int retryCount = 0;
				int maxRetry = 2;
				bool done = false;

				// Each segment gets at most two attempts. The loop runs again only while pi is
				// still null after every exception handler has been tried.
				while (retryCount < maxRetry && !done)
				{
					try
					{
                        previousFileItemName = (i == 0) ? project.FullName : pi.get_FileNames(1);

                        pi = projItems.Item(folders[i]);
						if (pi == null)
						{
							try
							{
                                // A folder is added as a physical folder, with the GUID in
                                // upper-case braced form.
                                pi = projItems.AddFolder(folders[i], VSConstants.GUID_ItemType_PhysicalFolder.ToString("B").ToUpper());
							}
                            catch (InvalidOperationException exception)
							{
                                Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: cannot add folder '" + folders[i] + "' ioex:" + exception.Message);
                                try
                                {
                                    // If the folder cannot be created, the file is included
                                    // directly and the folder is looked up again, since including
                                    // the file can bring its folder into the project.
                                    fileItem = node.IncludeFileInProject(projItems, file);
                                    pi = projItems.Item(folders[i]);
                                    if (pi == null)
                                    {
                                        Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: folder segment '" + folders[i] + "' does not exists");
                                    }
                                }
                                catch (Exception exception6)
                                {
                                    Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: cannot add file for folder '" + folders[i] + "' ex4:" + exception6.Message);
                                }
                            }
                            catch (Exception exception5)
                            {
                                Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: cannot add folder '" + folders[i] + "' ex5:" + exception5.Message);
                            }
						}
					}
					catch (ArgumentException)
					{
						try
						{
                            // An ArgumentException from Item is taken to mean the segment is
                            // missing, so the folder is created here instead.
                            pi = projItems.AddFolder(folders[i], VSConstants.GUID_ItemType_PhysicalFolder.ToString("B").ToUpper());
						}
                        catch (COMException)
						{
							// This is a nested Project, it must be added as link
                            try
                            {
                                // Adding the file also sets fileItem, so the caller does not add
                                // it again.
                                fileItem = projItems.AddFromFile(file);
                                pi = projItems.Item(folders[i]);
                            }
                            catch (Exception exception3)
							{
                                Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: cannot add file for folder '" + folders[i] + "' ex3:" + exception3.Message);
							}
						}
                        catch (Exception exception2)
						{
                            Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: cannot create folder '" + folders[i] + "' ex2:" + exception2.Message);
						}
					}
					catch (COMException cex)
					{
                        Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: cex1:" + cex.Message);
					}
                    catch (Exception exception)
					{
                        Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: ex1:" + exception.Message);
					}
					
					// A null pi after one attempt causes a retry of the same segment. pi keeps its
					// null value, so the retry uses the same parent collection and previous name.
					if (pi == null)
					{
						// This can occur. VS needs a timeout or something. Just retry
						retryCount++;
                        Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: retry count:" + retryCount + " max:" + maxRetry);
					}
					else
					{
						done = true;
					}
				}

				// After two failed attempts the whole lookup fails, and the caller skips this
				// file.
				if (pi == null)
				{
                    Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: folder segment '" + folders[i] + "' does not exists in item '" + previousFileItemName + "'");
					return null;
				}
			}

			if (pi == null)
				return null;

			// With at least one segment present, pi is the deepest folder here, and its children
			// are where the file belongs.
			return pi.ProjectItems;
		}

		/// <summary>
		/// Adds an assembly reference by file path and returns true only if a new reference was
		/// added. A reference whose path already matches is left alone. DebuggerNonUserCode keeps
		/// the debugger from stopping in this method under Just My Code.
		/// </summary>
		[DebuggerNonUserCode]
        private bool AddReference(string producerDisplayName, VSProject vsp, string asmLocation)
		{
            Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, "asmLocation:" + asmLocation);
			
			// References are compared by resolved path, not by assembly name, so the same assembly
			// at another path counts as a different reference.
			foreach (VSLangProj.Reference refe in vsp.References)
			{
                if (IOUtilities.PathIsEqual(refe.Path, asmLocation))
				{
					Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " asm found, r:" + refe.Name);
					return false;
				}
			}
			
			try
			{
				vsp.References.Add(asmLocation);

                OutputLine("Producer '" + producerDisplayName + "' is updating target project '" + vsp.Project.Name + "', add reference '" + asmLocation + "'");

				return true;
			}
			catch (COMException fx)
            {
                // One specific HRESULT is swallowed and gives false; every other COM error is
                // rethrown. An ArgumentException is traced and also gives false.
                if (fx.ErrorCode != unchecked((int)0x8004D745))
					throw;
			}
			catch (ArgumentException fx)
			{
                Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, " ERROR: cannot add reference '" + asmLocation + "'. ex:" + fx.Message);
			}

			return false;
		}

		/// <summary>
		/// A producer reports its own target framework. With no producer, the package's default
		/// framework string is parsed, and 3.0 is used if that fails.
		/// </summary>
		private Version GetTargetFrameworkVersion(IDesignProducer producer)
		{
			Version result;

			if (producer == null)
			{
				try
				{
					result = new Version(Package.Project.DefaultTargetFramework);
				}
				catch
				{
					result = new Version(3, 0);
				}
			}
			else
			{
				return producer.TargetFrameworkVersion;
			}

			return result;
		}

        /// <summary>
        /// Reads the target framework and Silverlight flavour of the project and sends the
        /// reference work to the .NET or the Silverlight path. Projects that are not VSLangProj
        /// projects get no references.
        /// </summary>
        private bool UpdateReferences(string producerDisplayName, IDesignProducer designProducer, Project project)
		{
			VSLangProj.VSProject vsp = project.Object as VSLangProj.VSProject;

            Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, "vsp:" + vsp);

			if (vsp == null)
				return false;

            int targetFxMajor;
            int targetFxMinor;
            SilverlightVersion slVersion;

			// The node is disposed as soon as the version values have been copied into locals.
			using (VsHierarchyNode node = new VsHierarchyNode(vsp.Project))
			{
				targetFxMajor = node.TargetFrameworkVersionMajor;
				targetFxMinor = node.TargetFrameworkVersionMinor;
				slVersion = node.SilverlightProjectType;

                Tracer.TraceRanges.Trace(TraceLevel.ProjectUpdater, "target fx " + node.TargetFrameworkVersionMajor + "." + node.TargetFrameworkVersionMinor);
			}
			
			{
				Version producerTargetVersion = GetTargetFrameworkVersion(designProducer);

                // Only major versions are compared: producer 4.5 against project 4.0 gives no
                // warning, while producer 4.0 against project 3.5 does. A project major of 0 skips
                // the check, and a mismatch only warns and does not stop the update.
                if (targetFxMajor > 0 && producerTargetVersion.Major > targetFxMajor)
                {
                    OutputWarning(true, "producer '" + producerDisplayName + "' has a target framework version: '" + producerTargetVersion.Major + "." + producerTargetVersion.Minor + "' which is higher than the project '" + vsp.Project.Name + "' target framework version: '" + targetFxMajor + "." + targetFxMinor + "'.");
                }
				
				// Projects with the Silverlight flag set, or with NotSilverlight, go through the
				// .NET path. Only the remaining flavours use the Silverlight SDK references.
				if (((slVersion & SilverlightVersion.Silverlight) == SilverlightVersion.Silverlight) || slVersion == SilverlightVersion.NotSilverlight)
				{
                    return UpdateNetReferences(producerDisplayName, designProducer, vsp, targetFxMajor, targetFxMinor);
				}
				
                return UpdateSLReferences(producerDisplayName, designProducer, vsp, slVersion);
			}
		}

        /// <summary>
        /// Adds the runtime assembly for this Silverlight version, several SDK assemblies from the
        /// runtime installation folder, and then any references the producer asks for. Returns true
        /// if at least one reference was added.
        /// </summary>
        private bool UpdateSLReferences(string producerDisplayName, IDesignProducer designProducer, VSLangProj.VSProject vsp, SilverlightVersion slVersion)
		{
			bool changed = false;

			if (AddReference(producerDisplayName, vsp, SilverlightUtilities.GetCodeFluentRuntimePath(slVersion)))
			{
				changed = true;
			}

			SilverlightUtilities.SilverlightSdk sdk = SilverlightUtilities.GetSdk(slVersion);

			// With no SDK or no runtime installation path, the SDK assemblies are skipped but
			// producer references are still added.
			if (sdk != null && sdk.RuntimeInstallationPath != null)
			{
                if (AddReference(producerDisplayName, vsp, Path.Combine(sdk.RuntimeInstallationPath, "System.Xml.dll")))
				{
					changed = true;
				}

                // The serialization and ServiceModel assemblies are added only when a service
                // model producer mode is active.
                ServiceProducerMode serviceMode = GetServiceModelProducerMode();
                if (serviceMode != ServiceProducerMode.None)
                {
                    if (AddReference(producerDisplayName, vsp, Path.Combine(sdk.RuntimeInstallationPath, "System.Runtime.Serialization.dll")))
                    {
                        changed = true;
                    }

                    if (AddReference(producerDisplayName, vsp, Path.Combine(sdk.RuntimeInstallationPath, "System.ServiceModel.dll")))
                    {
                        changed = true;
                    }
                }

                if (AddReference(producerDisplayName, vsp, Path.Combine(sdk.RuntimeInstallationPath, "System.Windows.dll")))
				{
					changed = true;
				}
			}

            // The producer receives the Silverlight version in a case-insensitive context, so it
            // can return version-specific reference paths.
            if (designProducer != null)
            {
                IDictionary<string, object> context = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                context.Add("SilverlightVersion", slVersion);

                foreach (string reference in designProducer.GetReferences(context))
                {
                    if (AddReference(producerDisplayName, vsp, reference))
                        changed = true;
                }
            }

			return changed;
		}
	}
}
