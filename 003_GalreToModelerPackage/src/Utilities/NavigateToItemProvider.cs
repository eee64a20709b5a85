/*
 * Feeds Visual Studio's Navigate To search with model nodes from the solution's projects that are
 * loaded for design. StartSearch flags every running Searcher to stop, registers a new one under
 * the shared lock, and that Searcher runs on a thread-pool thread, passing each node found by the
 * project's Search to the callback as a NavigateToItem. When a Searcher finishes, it removes
 * itself from the provider's list, and the one that empties the list calls Done on the most recent
 * callback. Each item's tag is a ModelNode holding the node and its project, and Display reads
 * that pair to build the name, glyph, description rows and navigation.
 */
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Packaging;
using GalreTo.Model.Design;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Modeler.Utilities;
using GalreTo.Runtime.Utilities;
using Microsoft.VisualStudio.Language.NavigateTo.Interfaces;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package.Utilities
{
    public class NavigateToItemProvider : INavigateToItemProvider, IDisposable, INavigateToItemDisplayFactory
	{	
		private static object _syncObject;
		
		/// <summary>
		/// Calls are removed from builds that do not define DEBUG; each message is prefixed with
		/// the managed thread id so interleaved searches can be told apart.
		/// </summary>
		[Conditional("DEBUG")]        
        private static void DebugTrace(object value)
		{
			Tracer.TraceRanges.Trace(TraceLevel.Details, Thread.CurrentThread.ManagedThreadId + "/" + value);
		}

		public NavigateToItemProvider(IServiceProvider serviceProvider)
		{
			if (serviceProvider == null)
			{
				throw new ArgumentNullException("serviceProvider");
			}

			ServiceProvider = serviceProvider;
		}
		
		/// <summary>
		/// Searchers still running, including stopped ones, since a Searcher leaves the list only
		/// when its own work item ends; guarded by SyncObject.
		/// </summary>
		private readonly List<Searcher> _searchers = new List<Searcher>();
		/// <summary>
		/// Callback of the latest StartSearch; Done is sent here, not to the callback an older
		/// Searcher was started with.
		/// </summary>
		private INavigateToCallback _callback;

		public IServiceProvider ServiceProvider
		{
			get;
			private set;
		}

		/// <summary>
		/// Created lazily and shared by all providers. If two threads race, both build an object
		/// but CompareExchange stores only the first, and both return the stored one.
		/// </summary>
		internal static object SyncObject
		{
			get
			{
				if (_syncObject == null)
				{
					object newObject = new object();
					Interlocked.CompareExchange(ref _syncObject, newObject, null);
				}

				return _syncObject;
			}
		}

		public void StartSearch(INavigateToCallback callback, string searchValue)
		{
			// Every occurrence of that substring is removed before the project search sees the
			// text.
			if (searchValue != null)
				searchValue = searchValue.Replace("_cf", "");

			// Only flags the old searchers; they remove themselves when their work items end, so
			// the list may still hold them when the new one is added.
			StopSearch(true);

			Searcher searcher = new Searcher(this);

			// The add happens under the lock and before the work item is queued, because the work
			// item's removal takes the same lock. The new Searcher is therefore counted before it
			// can finish, and an older Searcher ending meanwhile cannot see an empty list and call
			// Done early.
			lock (SyncObject)
			{
				_searchers.Add(searcher);
				_callback = callback;

				searcher.StartSearch(callback, searchValue);
			}
		}

		public void StopSearch()
		{
			StopSearch(false);
		}

		private void StopSearch(bool isInternal)
		{
			lock (SyncObject)
			{
                foreach (Searcher searcher in _searchers)
				{
					searcher.StopSearch();
				}
			}
		}

		public void Dispose()
		{
			StopSearch(true);
		}

        /// <summary>
        /// The provider passes itself as the display factory of every item, so items reaching here
        /// carry a ModelNode tag, which Display casts without checking.
        /// </summary>
        public INavigateToItemDisplay CreateItemDisplay(NavigateToItem item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            return new Display(item);
        }
		
        /// <summary>
        /// Runs a single search. Stopping is cooperative: StopSearch only sets a flag, which the
        /// worker checks between steps, so items already sent stay sent.
        /// </summary>
        private class Searcher
        {
            private readonly NavigateToItemProvider _provider;
            private bool _stop;

			public Searcher(NavigateToItemProvider provider)
			{
				_provider = provider;
			}

            public void StartSearch(INavigateToCallback callback, string searchValue)
            {
                ThreadPool.QueueUserWorkItem(ThreadSearchAndRemove, new ThreadState { Callback = callback, SearchValue = searchValue });
            }

            public void StopSearch()
            {
                _stop = true;
            }

            /// <summary>
            /// The removal runs however ThreadSearch returned, whether empty text, no solution or a
            /// stop. For example, an old stopped Searcher finishing first leaves a count of 1 and
            /// sends nothing, and the new one finishing next leaves 0 and calls Done.
            /// </summary>
            private void ThreadSearchAndRemove(object s)
            {
                ThreadState state = (ThreadState)s;
                
                ThreadSearch(state.Callback, state.SearchValue);
				
				bool isLast;
				INavigateToCallback doneCallback;

                lock (NavigateToItemProvider.SyncObject)
                {
                    _provider._searchers.Remove(this);
                    isLast = _provider._searchers.Count == 0;
                    doneCallback = _provider._callback;
                }

                if (isLast)
                {
                    // Called outside the lock so callback code cannot run while SyncObject is
                    // held.
                    doneCallback.Done();
                }
			}

            private void ThreadSearch(INavigateToCallback callback, string searchValue)
            {
                // Null or empty text produces no items, but the caller still removes this Searcher
                // and may signal Done.
                if (string.IsNullOrEmpty(searchValue))
                {
                    return;
                }

                IVsSolution solution = (IVsSolution)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsSolution));

                if (solution == null)
                {
                    return;
                }

                if (_stop)
                {
                    return;
                }

                // The projects are copied into a list before the loop, which checks the stop flag
                // before each project.
                List<IVsHierarchy> list = new List<IVsHierarchy>(VsUtilities.GetProjectsInSolution(solution));

                if (_stop)
                {
                    return;
                }

                foreach (IVsHierarchy hierarchy in list)
				{
                    if (_stop)
                    {
                        return;
                    }

                    CfxProjectNode projectNode = hierarchy as CfxProjectNode;

                    if (projectNode == null)
                    {
                        continue;
                    }

                    if (projectNode.Package == null)
                    {
                        continue;
                    }

                    if (projectNode.Package.Project == null)
                    {
                        continue;
                    }

                    // Only projects whose load options include the Design flag are searched; any
                    // other project is skipped.
                    if ((projectNode.Package.Project.LoadOptions & ProjectLoadOptions.Design) != ProjectLoadOptions.Design)
                    {
                        continue;
                    }

                    foreach (Node node in projectNode.Package.Project.Search(searchValue))
                    {
                        if (node == null)
                        {
                            continue;
                        }

                        if (_stop)
                        {
                            return;
                        }

                        // Uses the same call and limit as Display.Name, so the listed name and the
                        // display name agree.
                        string displayName = Node.GetNodeText(node, 100);

						ModelNode modelNode = new ModelNode();
					    modelNode.Node = node;
						modelNode.ProjectNode = projectNode;

                        // The node type serves as both the kind and the secondary sort key. Every
                        // hit is reported as a substring match, whatever the project search
                        // matched on.
                        NavigateToItem item = new NavigateToItem(
                            displayName,
                            node.NodeType.ToString(),
                            "GalreTo",
                            node.NodeType.ToString(),
                            modelNode,
                            MatchKind.Substring,
                            _provider);

                        callback.AddItem(item);
                    }
                }
            }

            private class ThreadState
            {
                public INavigateToCallback Callback;
                public string SearchValue;
            }
        }

        /// <summary>
        /// Tag pairing a found node with the project that owns it; Display needs the project for
        /// icons and navigation.
        /// </summary>
        private class ModelNode
        {
			public Node Node;
			public CfxProjectNode ProjectNode;
		}


        private class Display : INavigateToItemDisplay
        {
            private readonly ModelNode _modelNode;

            public Display(NavigateToItem item)
            {
                _modelNode = (ModelNode)item.Tag;
            }

            public string AdditionalInformation
            {
                get
                {
                    // Shows the node type and name of the BaseType found by GetParentNode, or
                    // nothing when there is none.
                    BaseType parentNode = Node.GetParentNode<BaseType>(_modelNode.Node);

                    if (parentNode == null)
                    {
                        return null;
                    }

                    return parentNode.NodeType + " " + parentNode.Name;
                }
            }

            public string Description
            {
                get
                {
                    return null;
                }
            }

            /// <summary>
            /// Rebuilt on each read: Concept and Part rows always, then Line and Column rows only
            /// when the node has line info and both values are non-negative.
            /// </summary>
            public ReadOnlyCollection<DescriptionItem> DescriptionItems
            {
                get
                {
					List<DescriptionItem> items = new List<Microsoft.VisualStudio.Language.NavigateTo.Interfaces.DescriptionItem>();

					List<DescriptionRun> texts = new List<DescriptionRun>();
					texts.Add(new DescriptionRun("Concept:", true));
					
					List<DescriptionRun> values = new List<DescriptionRun>();
					values.Add(new DescriptionRun(_modelNode.Node.NodeType.ToString()));
                    
					DescriptionItem di = new DescriptionItem(new ReadOnlyCollection<DescriptionRun>(texts), new ReadOnlyCollection<DescriptionRun>(values));
					items.Add(di);


					texts = new List<DescriptionRun>();
					texts.Add(new DescriptionRun("Part:", true));
					
					values = new List<DescriptionRun>();
					values.Add(new DescriptionRun(_modelNode.Node.Part.AbsoluteFilePath + "   (Press SHIFT + OK to navigate to Xml"));

					di = new DescriptionItem(new ReadOnlyCollection<DescriptionRun>(texts), new ReadOnlyCollection<DescriptionRun>(values));
					items.Add(di);


					if (_modelNode.Node.HasLineInfo() && _modelNode.Node.LineNumber >= 0 && _modelNode.Node.LinePosition >= 0)
					{
						texts = new List<DescriptionRun>();
						texts.Add(new DescriptionRun("Line:", true));

						values = new List<DescriptionRun>();
						values.Add(new DescriptionRun(_modelNode.Node.LineNumber.ToString()));

						di = new DescriptionItem(new ReadOnlyCollection<DescriptionRun>(texts), new ReadOnlyCollection<DescriptionRun>(values));
						items.Add(di);


						texts = new List<DescriptionRun>();
						texts.Add(new DescriptionRun("Column:", true));

						values = new List<DescriptionRun>();
						values.Add(new DescriptionRun(_modelNode.Node.LinePosition.ToString()));

						di = new DescriptionItem(new ReadOnlyCollection<DescriptionRun>(texts), new ReadOnlyCollection<DescriptionRun>(values));
						items.Add(di);
					}

                    return new ReadOnlyCollection<DescriptionItem>(items);
                }
            }

            public Icon Glyph
            {
                get
                {
					// The icon handle comes from the owning project for the image index
					// ImageLibrary gives this node.
					return Icon.FromHandle(_modelNode.ProjectNode.GetIconHandle(ImageLibrary.GetImageIndex(_modelNode.Node)));
                }
            }

            public string Name
            {
                get
                {
                    return Node.GetNodeText(_modelNode.Node, 100);
                }
            }

            public void NavigateTo()
            {
                // With Shift held, the file is opened in the standard text editor at the node's
                // line and column. It returns silently when there is no line, no path, or the file
                // does not exist.
                if (WpfUtilities.IsShiftKeyDown)
                {
					INodeInfo info = _modelNode.Node;

					if (info.LineNumber < 0 || info.FilePath == null || !IOUtilities.FileExists(info.FilePath))
					{
						return;
					}
					
					CfxProjectNode cfxProjectNode = _modelNode.ProjectNode;
                    VsUtilities.OpenStandardEditorAndNavigateToLineAndColumn(cfxProjectNode.OleSite, cfxProjectNode, info.FilePath, info.LineNumber, info.LinePosition);
                }
                else
                {
					CfxProjectNode cfxProjectNode = _modelNode.ProjectNode;
					// Without Shift, the node is opened on the model design surface instead of in
					// text.
					CfxSurfaceEditorPane.NavigateToNode(cfxProjectNode, null, _modelNode.Node);
				}
			}
        }
    }
}
