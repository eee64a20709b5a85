/*
 * Watches a single path through the shell's file change service and re-raises its notifications as
 * .NET events. The constructor registers this object as the change sink and keeps the cookie. The
 * service then calls the explicit IVsFileChangeEvents members, which forward to FilesChanged and
 * DirectoryChanged. Dispose unregisters with that cookie. Handlers can only be attached after
 * construction, and notifications that arrive while no handler is attached are dropped.
 */
using System;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;

namespace GalreTo.Modeler.Package.Utilities
{
	/// <summary>
	/// Represents a file system events watcher.
	/// </summary>
	internal class FileChangeEvents : IVsFileChangeEvents, IDisposable
	{
		private readonly IVsFileChangeEx _fileChange;
		private uint _cookie;

		/// <summary>
		/// Occurs when watched files have been changed.
		/// </summary>
		public event EventHandler<FilesChangedEventArgs> FilesChanged;

		/// <summary>
		/// Occurs when the directory has changed.
		/// </summary>
		public event EventHandler<DirectoryChangedEventArgs> DirectoryChanged;

		/// <summary>
		/// By default, watches only timestamp changes and deletions.
		/// </summary>
		public FileChangeEvents(IServiceProvider serviceProvider, string filePath) :
			this(serviceProvider, filePath, _VSFILECHANGEFLAGS.VSFILECHG_Time | _VSFILECHANGEFLAGS.VSFILECHG_Del)
		{
		}

		/// <summary>
		/// Registers a change watch on the specified file.
		/// </summary>
		public FileChangeEvents(IServiceProvider serviceProvider, string filePath, _VSFILECHANGEFLAGS flags)
		{
			if (serviceProvider == null)
			{
				throw new ArgumentNullException("serviceProvider");
			}
			if (filePath == null)
			{
				throw new ArgumentNullException("filePath");
			}

			_fileChange = (IVsFileChangeEx)serviceProvider.GetService(typeof(SVsFileChangeEx));
			if (_fileChange == null)
			{
				// Thrown when the change service is unavailable, since no watch could be
				// registered without it.
				throw new InvalidOperationException();
			}

			VsUtilities.ThrowOnFailure(_fileChange.AdviseFileChange(filePath,
				(uint)flags, this, out _cookie));
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (_cookie != 0)
			{
				_fileChange.UnadviseFileChange(_cookie);
				_cookie = 0;
			}
		}

		#endregion

		#region IVsFileChangeEvents Members

		int IVsFileChangeEvents.DirectoryChanged(string pszDirectory)
		{
			if (this.DirectoryChanged != null)
			{
				this.DirectoryChanged(this, new DirectoryChangedEventArgs(pszDirectory));
			}
			return VSConstants.S_OK;
		}

		/// <summary>
		/// Packs the parallel path and flag arrays into a single event argument. cChanges bounds
		/// the loop, so both arrays must hold at least that many entries.
		/// </summary>
		int IVsFileChangeEvents.FilesChanged(uint cChanges, string[] rgpszFile, uint[] rggrfChange)
		{
			if (this.FilesChanged != null)
			{
				FilesChangedEventArgs e = new FilesChangedEventArgs();
				for (int i = 0; i < cChanges; i++)
				{
					// Each uint mask is cast to the flags enum, so combined bits such as Time and
					// Del stay together in one entry.
					e.AddFilePath(rgpszFile[i], (_VSFILECHANGEFLAGS)((int)rggrfChange[i]));
				}
				this.FilesChanged(this, e);
			}
			return VSConstants.S_OK;
		}

		#endregion
	}
}
