using System;
using GalreTo.Runtime.Design;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using GalreTo.Model.Common;
using System.Xml;
using System.Collections.Generic;
using GalreTo.Model;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Compression;
using GalreTo.Runtime;
using GalreTo.Model.Common.Naming;
using System.Web;
using GalreTo.Model.Common.Resources;
using System.Globalization;
using Path = System.IO.Path;

namespace GalreTo.Model.Common
{
	namespace Packaging
	{
		/// <summary>
		/// Represents a Open Package Convention based CodeFluent package.
		/// </summary>
		[TypeConverter(typeof(NameTypeConverter)), DebuggerDisplay("{FilePath}")]
		public class Package : IDisplayNamedObject, INotifyPropertyChanged
		{

		#region Fields

		#region Constants

		public const string ImportElementName = "import";

		internal const string PatternElementName = "pattern";

			/// <summary>
			/// The MIME-Type of the package.
			/// </summary>
			public const string ContentType = "application/vnd.sytara-cfx";

		/// <summary>
		/// <c>cfx</c> is the scheme of the CodeFluent Open Package Convention URI.
		/// </summary>
		public const string Scheme = "cfx";

			/// <summary>
			/// <c>.cfx</c> is the extension of the CodeFluent Open Packaging Convention.
			/// </summary>
			public const string Extension = ".cfx";

		/// <summary>
		/// List change notification raised by the parts collection before a part is removed.
		/// </summary>
		private const ListChangedType ItemDeletingChangeType = (ListChangedType)8;

		#endregion

		#region Variables

		/// <summary>
		/// Root model part.
		/// </summary>
		private Part _rootModelPart;

		/// <summary>
		/// Root model part relative path.
		/// </summary>
		private string _rootModelPartRelativePath;

		/// <summary>
		/// Manifest system part.
		/// </summary>
		private Manifest _manifest;

		/// <summary>
		/// Content types system part.
		/// </summary>
		private ContentTypes _contentTypes;

		/// <summary>
		/// The current package file path.
		/// </summary>
		private string _filePath;

		/// <summary>
		/// The package directory path.
		/// </summary>
		private string _directoryPath;

		/// <summary>
		/// The temporary files directory path.
		/// </summary>
		private string _tempDirectoryPath;

		/// <summary>
		/// Current package creator.
		/// </summary>
		private string _creator;

		#endregion

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Package"/> class.
		/// </summary>
		public Package()
		{
			Parts = new PartCollection(this, null, false);
			ModelParts = new PartCollection(this, null, true);

			CreationTimeUtc = DateTime.UtcNow;
			LastWriteTimeUtc = DateTime.UtcNow;

			// The handler is attached after both collections exist, because it reads Parts and
			// writes to ModelParts.
			Parts.ListChanged += OnPartsListChanged;
		}

		protected virtual void OnPartsListChanged(object sender, ListChangedEventArgs e)
		{
			switch (e.ListChangedType)
			{
				case ListChangedType.ItemAdded:
					{
						Part part = Parts[e.NewIndex];
						if (part.IsModel)
						{
							AddModelPart(part);
						}
					}
					break;
				// This notification is raised before the removal, so Parts[e.NewIndex] still holds
				// the part being removed. It is taken out of ModelParts and out of every other
				// part's child list, so no parent keeps a reference to it.
				case ItemDeletingChangeType:
					{
						Part part = Parts[e.NewIndex];
						RemoveModelPart(part);

						foreach (Part parentPart in Parts)
						{
							parentPart.RemoveChildPart(part);
						}
					}
					break;
			}
		}

		#endregion

		#region Methods

		#region Tools

		public string GetPortableRelativeDirectoryPath(string path)
		{
			return Part.GetPortablePath(path, DirectoryPath, true);
		}

		private static string CombinePartPath(string directoryPath, string relativePath)
		{
			string combinedPath = Path.Combine(directoryPath, relativePath);
			string fullDirectoryPath = Path.GetFullPath(directoryPath);
			if (!fullDirectoryPath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !fullDirectoryPath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				fullDirectoryPath += Path.DirectorySeparatorChar;
			}

			// Path.Combine returns relativePath unchanged when it is rooted, and ".." segments can
			// climb out of the directory, so the resolved full path must still start with the
			// directory. The separator added above stops "C:\pkg" from accepting "C:\pkg2\a.xml".
			// The comparison ignores case.
			if (!Path.GetFullPath(combinedPath).StartsWith(fullDirectoryPath, StringComparison.OrdinalIgnoreCase))
			{
				throw new IOException("The part path '" + relativePath + "' is outside of the directory '" + directoryPath + "'.");
			}

			return combinedPath;
		}

		/// <summary>
		/// Determines if a copy is left out: with CopyOnlyIfNewer and without Overwrite, a target that is not older than its source stays.
		/// </summary>
		protected static bool IsCopySkipped(string source, string destination, PackageCopyOptions options)
		{
			// The mask keeps both flags, so Overwrite alone, or Overwrite together with
			// CopyOnlyIfNewer, never skips. A missing destination is never skipped either.
			return (options & (PackageCopyOptions.Overwrite | PackageCopyOptions.CopyOnlyIfNewer)) == PackageCopyOptions.CopyOnlyIfNewer
				&& File.Exists(destination) && File.GetLastWriteTimeUtc(destination) >= File.GetLastWriteTimeUtc(source);
		}

		/// <summary>
		/// Compute a relative path to the specified <paramref name="filePath"/>.
		/// </summary>
		/// <param name="filePath">
		/// The file path.
		/// </param>
		/// <returns>
		/// The relative path or the file path.
		/// </returns>
		/// <exception cref="ArgumentNullException"><paramref name="filePath"/> is null.</exception>
		public string GetRelativePath(string filePath)
		{
			if (filePath == null)
			{
				throw new ArgumentNullException("filePath");
			}

			string relativePath;

			if (IOUtilities.PathIsChild(DirectoryPath, filePath))
			{
				relativePath = IOUtilities.PathMakeRelative(this.FilePath, filePath);
			}
			else
			{
				// Files outside the package directory keep only their file name, under "_cf_ext\".
				relativePath = "_cf_ext\\" + Path.GetFileName(filePath);
			}

			return relativePath;
		}

		#endregion

		#region Parts

		#region Creation

		/// <summary>
		/// Creates a new part from the specified file path.
		/// </summary>
		/// <param name="filePath">
		/// The part file path.
		/// </param>
		/// <returns>
		/// The new part.
		/// </returns>
		/// <exception cref="ArgumentNullException"><paramref name="filePath"/> is null.</exception>
		public Part CreatePart(string filePath)
		{
			if (filePath == null)
			{
				throw new ArgumentNullException("filePath");
			}

			string relativePath = GetRelativePath(filePath);

			return CreatePart(relativePath, filePath);
		}

		/// <summary>
		/// Creates a new part from the specified relative package path and file path.
		/// </summary>
		/// <param name="relativePath">A relative part path.</param>
		/// <param name="filePath">
		/// The path of the file whose contents will be stored in the package part.
		/// </param>
		/// <returns>The new part.</returns>
		public Part CreatePart(string relativePath, string filePath)
		{
			return CreatePart(relativePath, null, filePath);
		}

		/// <summary>
		/// Creates a new part from the specified relative package path and file path.
		/// </summary>
		/// <param name="relativePath">
		/// The relative path of the part in the package.
		/// </param>
		/// <param name="contentType">
		/// The MIME type of the part to create.
		/// </param>
		/// <param name="filePath">
		/// The path of the file whose contents will be stored in the package part.
		/// </param>
		/// <returns>
		/// The new part.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// If <paramref name="relativePath"/> is null or
		/// <paramref name="filePath"/> is null.
		/// </exception>
		public virtual Part CreatePart(string relativePath, string contentType, string filePath)
		{
			if (relativePath == null)
			{
				throw new ArgumentNullException("relativePath");
			}
			if (filePath == null)
			{
				throw new ArgumentNullException("filePath");
			}

			return new Part(this, relativePath, contentType, filePath);
		}

		/// <summary>
		/// Creates a new imported part in the current package from an
		/// otherpackage part.
		/// </summary>
		/// <param name="otherPackagePart">
		/// The other package part to import to the current package.
		/// </param>
		/// <returns>
		/// The new, imported, part.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// If <paramref name="otherPackagePart"/> is null.
		/// </exception>
		public virtual Part ImportPart(Part otherPackagePart)
		{
			if (otherPackagePart == null)
			{
				throw new ArgumentNullException("otherPackagePart");
			}

			// Importing a part from the same package is rejected. The new part points at the other
			// part's file on disk.
			if (otherPackagePart.Package == this)
			{
				throw new ArgumentException(null, "otherPackagePart");
			}

			Part part = this.CreatePart(otherPackagePart.RelativePath, otherPackagePart.ContentType, otherPackagePart.AbsoluteFilePath);
			return part;
		}

		/// <summary>
		/// Creates a new external part in the current package.
		/// </summary>
		/// <param name="originalPath">The original external part path
		/// as displayed by codeFluent if the package part was imported.</param>
		/// <param name="fullPath">The full external part path.</param>
		/// <returns>The new external part.</returns>
		public Part CreateExternalPart(string originalPath, string fullPath)
		{
			if (originalPath == null)
			{
				throw new ArgumentNullException("originalPath");
			}

			if (fullPath == null)
			{
				throw new ArgumentNullException("fullPath");
			}

			// External parts live under "_cf_ext\", and the manifest maps each unique name back to
			// originalPath.
			return this.CreatePart("_cf_ext\\" + GetUniquePartName(originalPath), null, fullPath);
		}

		#endregion

		#region Commands

		#region Static

		/// <summary>
		/// Determines if the specified file extension can be a .CFX package.
		/// </summary>
		/// <param name="extension">
		/// The extension to test.
		/// </param>
		/// <returns>
		/// If the specified file path can be a .CFX package.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// If <paramref name="extension"/> is null.
		/// </exception>
		public static bool IsPackageExtension(string extension)
		{
			if (extension == null)
			{
				throw new ArgumentNullException("extension");
			}

			// The comparison ignores case, so ".ZIP", ".Cfx" and ".DOCX" are accepted as well.
			if (string.Compare(extension, ".zip", true, CultureInfo.CurrentCulture) == 0)
			{
				return true;
			}

			if (string.Compare(extension, Package.Extension, true, CultureInfo.CurrentCulture) == 0)
			{
				return true;
			}

			if (string.Compare(extension, ".docx", true, CultureInfo.CurrentCulture) == 0)
			{
				return true;
			}

			return false;
		}

		#endregion

		/// <summary>
		/// Creates a new package in memory.
		/// </summary>
		/// <param name="filePath">The new package file path.</param>
		public virtual void CreateNew(string filePath)
		{
			if (filePath == null)
			{
				throw new ArgumentNullException("filePath");
			}

			// A relative path is made full against the current directory, so later DirectoryPath
			// and TempDirectoryPath reads are absolute.
			if (!Path.IsPathRooted(filePath))
			{
				filePath = Path.GetFullPath(filePath);
			}

			_filePath = filePath;

			// The part name comes from the package file name made valid as a file name. Setting
			// RootModelPart also adds the part to Parts and ModelParts.
			Part part = CreatePart(IOUtilities.PathToValidFileName(Path.GetFileName(_filePath)), null, _filePath);
			part.IsInArchive = false;
			RootModelPart = part;

			IsArchive = false;
		}

		/// <summary>
		/// Opens an existing package.
		/// </summary>
		/// <param name="filePath">The existing package file path.</param>
		/// <exception cref="CodeFluentIOException">If any error occurs while opening the package.</exception>
		public virtual void Open(string filePath)
		{
			if (filePath == null)
			{
				throw new ArgumentNullException("filePath");
			}

			this._filePath = Path.GetFullPath(filePath);

			if (!IOUtilities.FileExists(this._filePath))
			{
				throw new CodeFluentIOException(SR.GetString("packageNotFound", this._filePath));
			}

			string filePathExtension = Path.GetExtension(this._filePath);
			if (Part.IsPartProjectExtension(filePathExtension))
			{
				// Find the model part it is a project part

				filePathExtension = "invalid";

				XmlDocument doc = new XmlLineInfoDocument();
				try
				{
					if (WrapSharingViolations)
					{
						IOUtilities.WrapSharingViolations(delegate()
						{
							doc.Load(this._filePath);
						});
					}
					else
					{
						doc.Load(this._filePath);
					}

					XmlElement node = doc.SelectSingleNode("./msb:Project/msb:ItemGroup/msb:RootModelPart", Constants.MsBuildNamespaceManager) as XmlElement;
					if (node != null)
					{
						string include = XmlUtilities.GetAttribute(node, "Include", (string)null);
						if (include != null)
						{
							// The Include is resolved against the directory of the project file,
							// since DirectoryPath is first read here while _filePath still points
							// at the project file.
							this._filePath = Path.Combine(DirectoryPath, include);
							filePathExtension = Path.GetExtension(this._filePath);
						}
					}
				}
				catch (XmlException e)
				{
					// Malformed project XML is reported as a CodeFluentWarning that wraps the
					// XmlException.
					throw new CodeFluentWarning(SR.GetString("invalidPackageProjectPart", this._filePath), e);
				}
			}

			if (Part.IsPartModelExtension(filePathExtension))
			{
				Part part = CreatePart(Path.GetFileName(this._filePath), null, this._filePath);
				part.IsInArchive = false;

				this.Parts.Add(part);

				// Only a part that yields a model document is registered as a model part and
				// becomes the root.
				if (part.ModelDocument != null)
				{
					AddModelPart(part);

					_rootModelPart = part;
					this._rootModelPart.IsRootModel = true;
				}

				this.IsArchive = false;
			}
			else
			{
				// IsArchive must be true before ExtractFiles reads TempDirectoryPath. That getter
				// checks it to fall back to the system temp folder when the package folder is not
				// writable, and to delete a file standing where the directory goes.
				this.IsArchive = true;
				this.IsArchive = ExtractFiles();
			}

			LoadImports();
		}

		internal string GetUniquePartName(string originalPath)
		{
			string extension = Path.GetExtension(originalPath);
			string fileName = Path.GetFileNameWithoutExtension(originalPath);

			for (int i = 0; ; i++)
			{
				string uniqueName;
				if (i == 0)
				{
					uniqueName = fileName + extension;
				}
				else
				{
					uniqueName = fileName + i + extension;
				}
        
				// Adding the mapping reserves the name in the manifest, so a second call with the
				// same path gets a new name. For example, for "a.xml" the candidates are "a.xml",
				// "a1.xml", "a2.xml", and so on. The loop ends at the first free one.
				if (this.Manifest.GetExternalMapping(uniqueName) == null)
				{
					this.Manifest.AddExternalMapping(uniqueName, originalPath);
					return uniqueName;
				}
			}
		}

		protected virtual bool ExtractFiles()
		{
			// A leftover extraction directory is removed first. If deletion fails, the error is
			// ignored and extraction goes into the existing directory.
			DirectoryInfo tempDirectory = new DirectoryInfo(this.TempDirectoryPath);
			if (tempDirectory.Exists)
			{
				try
				{
					tempDirectory.Delete(true);
				}
				catch
				{

				}
			}

			// DirectoryInfo caches its state, so Refresh is needed before reading Exists or
			// Attributes again after a change on disk.
			tempDirectory.Refresh();

			if (!tempDirectory.Exists)
			{
				tempDirectory.Create();
				tempDirectory.Refresh();
				tempDirectory.Attributes |= FileAttributes.Hidden;
				tempDirectory.Refresh();
			}

			try
			{
				using (ZipFile zip = new ZipFile(FilePath, ZipFile.Mode.Read))
				{
					zip.OnGotFile += OnGotFile;

					zip.GetFiles(TempDirectoryPath);
				}
			}
			catch (ZipFile.ZipException zipException)
			{
				// Throw the failed operation immediately

				if (tempDirectory.Exists)
				{
					try
					{
						tempDirectory.Delete(true);
					}
					catch
					{

					}
				}

				throw new CodeFluentIOException(SR.GetString("invalidPackageFormat", this.FilePath), zipException);
			}

			return true;
		}

		/// <summary>
		/// Loads model parts imports.
		/// </summary>
		protected virtual void LoadImports()
		{
			List<Part> list = new List<Part>(this.ModelParts);

			while (true)
			{
				List<Part> tempParts = new List<Part>();

				foreach (Part part in list)
				{
					part.LoadImports(tempParts);
				}

				foreach (Part part in tempParts)
				{
					AddModelPart(part);
				}

				if (tempParts.Count == 0)
				{
					break;
				}
				else
				{
					list = tempParts;
				}
			}

			// Both collections are remapped once, after all import passes have finished adding
			// parts.
			Parts.Remap();
			ModelParts.Remap();	
		}

		#region Diag

		/// <summary>
		/// Calls to this method are compiled in only when TRACE is defined, and the body is empty.
		/// </summary>
		[Conditional("TRACE")]
		internal static void DebugTrace(object value)
		{
		}

		#endregion

		protected virtual void OnGotFile(object sender, ZipFile.ZipFileEventArgs e)
		{
			// Zip directory entries end with a separator and produce no part.
			if (e.Path.EndsWith("\\") || e.Path.EndsWith("/"))
			{
				return;
			}

			Part part;
		
			// Entries are matched by file name only, so a manifest or content types file in any
			// folder of the archive replaces the instance created lazily.
			if (Path.GetFileName(e.Path) == this.Manifest.Name)
			{
				this._manifest = new Manifest(this);
				part = this._manifest;
			}
			else if (Path.GetFileName(e.Path) == this.ContentTypes.Name)
			{
				this._contentTypes = new ContentTypes(this);
				part = this._contentTypes;
			}
			else
			{
				// Archive paths use "/" and are normalized to "\" to match the part paths used
				// elsewhere.
				part = CreatePart(e.Path.Replace("/", "\\"), null, e.FilePath.Replace("/", "\\"));
			}

			part.IsInArchive = true;
			this.Parts.Add(part);

			if (part.ModelDocument != null)
			{
				this.AddModelPart(part);
			}
		}

		private void AddModelPart(Part part)
		{
			ModelParts.InternalAdd(ModelParts.Count, part, true);
		}

		private void RemoveModelPart(Part part)
		{
			ModelParts.InternalRemove(part, true);
		}
  
		#endregion

		#endregion

		#region Properties

		/// <summary>
		/// Gets the package directory path.
		/// </summary>
		/// <value>The containing folder full path.</value>
		[Category("Design"), Description("Determines the package containing directory path."), DisplayName("Directory Path"), ModelLevel(ModelLevel.Normal)]
		public string DirectoryPath
		{
			get
			{
				// This is cached on first read and not recomputed if _filePath changes later.
				return this._directoryPath ?? (this._directoryPath = Path.GetDirectoryName(this.FilePath));
			}
		}

		[DisplayName("Display Name"), Description("Determines this package display name. Used mostly for debugging purposes."), ModelLevel(ModelLevel.Advanced), Category("Design")]
		public virtual string DisplayName
		{
			[DebuggerStepThrough]
			get
			{
				return this.FilePath;
			}
		}

		[Category("Design"), DisplayName("File Path"), Description("Determines the package file path."), ModelLevel(ModelLevel.Normal)]
		public string FilePath
		{
			get
			{
				if (this._filePath == null)
				{
					return null;
				}

				return this._filePath;
			}
		}

		[ModelLevel(ModelLevel.Advanced), Category("Design"), DisplayName("Is Archive"), Description("Determines if the package is a .ZIP of .CFX file.")]
		public bool IsArchive { get; private set; }

		/// <summary>
		/// Gets or sets the package author name.
		/// </summary>
		/// <value>
		/// The package author name.
		/// </value>
		[ModelLevel(ModelLevel.Normal), Description("Defines the package author name."), DisplayName("Creator"), Category("Design")]
		public virtual string Creator
		{
			[DebuggerStepThrough]
			get
			{
				return this._creator;
			}
			set
			{
				if (value != this._creator)
				{
					this._creator = value;

					OnPropertyChanged("Creator");
				}
			}
		}

		/// <summary>
		/// Gets the creation time, in coordinated universal time (UTC),
		/// of the current package container.
		/// </summary>
		[Description("The creation time, in coordinated universal time (UTC), of the current package container."), DisplayName("Creation Time Utc"), Category("Design"), ModelLevel(ModelLevel.Normal)]
		public DateTime CreationTimeUtc { get; internal set; }

		/// <summary>
		/// Gets the time, in coordinated universal time (UTC), when the
		/// current package was last written to.
		/// </summary>
		[Description("The time, in coordinated universal time (UTC), when the current package was last written to."), Category("Design"), DisplayName("Last Write Time Utc"), ModelLevel(ModelLevel.Normal)]
		public DateTime LastWriteTimeUtc { get; internal set; }

		/// <summary>
		/// Gets a valid full directory path to store temporary files.
		/// </summary>
		[DisplayName("Temp Directory Path"), ReadOnly(true), Category("Design"), Description("Defines a directory path to store temporary files used when the package is opened."), ModelLevel(ModelLevel.Advanced)]
		public string TempDirectoryPath
		{
			get
			{
				// The path is computed once and cached, so it depends on FilePath and IsArchive at
				// the first read. For example, "C:\work\model.cfx" gives "C:\work\model.$cfx$".
				// The fallback uses the system temp path plus the namespace of the runtime type.
				if (_tempDirectoryPath == null)
				{
					string name = Path.GetFileNameWithoutExtension(this.FilePath) + ".$cfx$";
					_tempDirectoryPath = Path.Combine(Path.GetDirectoryName(this.FilePath), name);

					if (this.IsArchive)
					{
						if (!IOUtilities.PathCheckWriteAccess(_tempDirectoryPath))
						{
							_tempDirectoryPath = Path.Combine(Path.Combine(Path.GetTempPath(), this.GetType().Namespace), name);
						}

						// A plain file with the directory's name would block creating the
						// directory, so it is unprotected and deleted.
						if (File.Exists(_tempDirectoryPath))
						{
							IOUtilities.PathUnprotect(_tempDirectoryPath);
							File.Delete(_tempDirectoryPath);
						}
					}
				}
        
				return _tempDirectoryPath;
			}
			set
			{
				if (this._tempDirectoryPath != value)
				{
					this._tempDirectoryPath = value;

					OnPropertyChanged("TempDirectoryPath");
				}
			}
		}

		/// <summary>
		/// Determines if a given file path is a part of the current package.
		/// </summary>
		/// <param name="filePath">
		/// The file path to test.
		/// </param>
		/// <returns>
		/// TRUE if the specified file path is a part of the current package.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// If <paramref name="filePath"/> is null.
		/// </exception>
		public bool IsPart(string filePath)
		{
			if (filePath == null)
			{
				throw new ArgumentNullException("filePath");
			}

			// Paths are compared as plain strings, ignoring case, against the package file and
			// each part's absolute path. They are not normalized first.
			if (string.Compare(filePath, this.FilePath, true, CultureInfo.CurrentCulture) == 0)
			{
				return true;
			}

			foreach (Part part in this.Parts)
			{
				if (string.Compare(filePath, part.AbsoluteFilePath, true, CultureInfo.CurrentCulture) == 0)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Determines if a given file path is external to the current package.
		/// </summary>
		/// <param name="filePath">
		/// The file path to test.
		/// </param>
		/// <returns>
		/// TRUE if the specified file path is external to the current package.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		/// If <paramref name="filePath"/> is null.
		/// </exception>
		public bool IsExternal(string filePath)
		{
			if (filePath == null)
			{
				throw new ArgumentNullException("filePath");
			}

			// Any path not under the package directory counts as external, including paths in
			// sibling folders.
			return !IOUtilities.PathIsChild(this.DirectoryPath, filePath);
		}

		public byte[] SaveToArray()
		{
			return SaveToArray(false);
		}

		public virtual byte[] SaveToArray(bool removeSensitiveInformation)
		{
			// The package is first saved to a temp file with the package extension, then read back
			// in 64 KiB chunks.
			string tempFileName = Path.GetTempFileName() + Package.Extension;
			Save(tempFileName, removeSensitiveInformation);

			using (ChunkedMemoryStream m = new ChunkedMemoryStream())
			{
				using (FileStream fs = new FileStream(tempFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					Runtime.BinaryServices.BinaryServicesConfiguration.Copy(fs, m, 65536);
				}

				return m.ToArray();
			}
		}

		#endregion

		#region Import/Export

		/// <summary>
		/// Extracts all parts to a directory path.
		/// </summary>
		/// <param name="directoryPath">
		/// The directory path to extract the parts to (the directory will be created if it doesn't exist).
		/// </param>
		public void Extract(string directoryPath)
		{
			Extract(directoryPath, false);
		}

		/// <summary>
		/// Extracts all parts to a directory path.
		/// </summary>
		/// <param name="directoryPath">
		/// The directory path to extract the parts to (the directory will be created if it doesn't exist).
		/// </param>
		public virtual void Extract(string directoryPath, bool overwrite)
		{
			if (directoryPath == null)
			{
				throw new ArgumentNullException("directoryPath");
			}

			if (!overwrite)
			{
				// Without overwrite, every destination is checked before anything is copied, so
				// one existing file fails the whole call and leaves the directory unchanged. Parts
				// with no file on disk are skipped in both loops.
				foreach (Part part in this.Parts)
				{
					if (File.Exists(part.AbsoluteFilePath))
					{
						string newPath = CombinePartPath(directoryPath, part.RelativePath);
						if (File.Exists(newPath))
						{
							throw new IOException("The file '" + newPath + "' already exists.");
						}
					}
				}
			}

			foreach (Part part in this.Parts)
			{
				if (File.Exists(part.AbsoluteFilePath))
				{
					string newPath = CombinePartPath(directoryPath, part.RelativePath);
					IOUtilities.PathOverwrite(part.AbsoluteFilePath, newPath, true);
				}
			}
		}

		/// <summary>
		/// Gives a chance to alter (change, \... ()) the default manifest document before being saved to the package.
		/// </summary>
		/// <param name="doc">The manifest document.</param>
		protected internal virtual void SavingManifest(XmlDocument doc)
		{

		}

		/// <summary>
		/// Gives a chance to alter (change, \... ()) the default content types document before being saved to the package.
		/// </summary>
		/// <param name="doc">The manifest document.</param>
		protected internal virtual void SavingContentTypes(XmlDocument doc)
		{
			
		}

		/// <summary>
		/// Saves the current package to another file.
		/// </summary>
		/// <param name="filePath">
		/// The file path where to save the current package.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// If <paramref name="filePath"/> is null.
		/// </exception>
		public void Save(string filePath)
		{
			Save(filePath, false);
		}

		/// <summary>
		/// Saves the current package to another file.
		/// </summary>
		/// <param name="filePath">
		/// The file path where to save the current package.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// If <paramref name="filePath"/> is null.
		/// </exception>
		public virtual void Save(string filePath, bool removeSensitiveInformation)
		{
			if (filePath == null)
			{
				throw new ArgumentNullException("filePath");
			}

			// Trick to help windows released unused lock on the temp file path.
			string tempPath = Path.ChangeExtension(filePath, ".$tmp$");
			if (File.Exists(tempPath))
			{
				File.Delete(tempPath);
			}

			try
			{
				// The archive is written to a sibling ".$tmp$" file, e.g. "C:\out\model.cfx" →
				// "C:\out\model.$tmp$". The target is replaced only after the zip has been closed.
				// On any failure the temp file is deleted and the exception is rethrown, so the
				// existing target stays untouched.
				using (ZipFile zip = new ZipFile(tempPath, ZipFile.Mode.Overwrite))
				{
					// The manifest and content types are written first. The loop below skips them
					// so they are not stored twice.
					Manifest.Save(zip, removeSensitiveInformation);
					ContentTypes.Save(zip, removeSensitiveInformation);

					foreach (Part part in Parts)
					{
						if (part.IsManifest || part.IsContentTypes)
						{
							continue;
						}

						part.Save(zip, removeSensitiveInformation);
					}
				}

				if (File.Exists(tempPath))
				{
					File.Copy(tempPath, filePath, true);
					File.Delete(tempPath);
				}
			}
			catch // make sure the temp file is deleted
			{
				if (File.Exists(tempPath))
				{
					File.Delete(tempPath);
				}
				throw;
			}
		}

		#endregion

		#region Settings

		[Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
		public bool WrapSharingViolations { get; set; }

		#region Parts

		/// <summary>
		/// Gets the (system-defined) content types part.
		/// </summary>
		[Description("The 'ContentTypes' system-defined part."), ModelLevel(ModelLevel.Advanced), Category("Design"), DisplayName("Content Types")]
		public ContentTypes ContentTypes
		{
			get
			{
				if (_contentTypes == null)
				{
					_contentTypes = new ContentTypes(this);
				}

				return _contentTypes;
			}
		}

		/// <summary>
		/// Gets the manifest part.
		/// </summary>
		[Category("Design"), DisplayName("Manifest"), ModelLevel(ModelLevel.Advanced), Description("The manifest system-defined part.")]
		public Manifest Manifest
		{
			get
			{
				if (_manifest == null)
				{
					_manifest = new Manifest(this);
				}

				return _manifest;
			}
		}

		/// <summary>
		/// Gets or sets the root model part.
		/// </summary>
		[ModelLevel(ModelLevel.Normal), Category("Design"), DisplayName("Root Model Part"), Description("Defines the root model part. The root model part is a model part and the entry point to the CodeFluent model.")]
		public Part RootModelPart
		{
			get
			{
				if (_rootModelPart == null)
				{
					if (_rootModelPartRelativePath != null)
					{
						// The getter resolves the root in this order: the relative path given to
						// SetRootModelPart, then the only model part, then the last part in Parts
						// that has no parent and at least one child. With several model parts and
						// no such part, it throws. With no model parts, it returns null.
						_rootModelPart = this.Parts[_rootModelPartRelativePath];
					}

					if (_rootModelPart == null)
					{
						if (this.ModelParts.Count == 1)
						{
							_rootModelPart = this.ModelParts[0];
						}
						else if (this.ModelParts.Count > 1)
						{
							Part rootPart = null;

							// There is no break, so when several parts qualify, the last one in
							// Parts wins.
							foreach (Part part in this.Parts)
							{
								if (part.Parent == null && part.ChildParts.Count > 0)
								{
									rootPart = part;
								}
							}

							if (rootPart == null)
							{
								throw new CodeFluentException(SR.GetString("recursiveImport", this.FilePath));
							}

							_rootModelPart = rootPart;
						}
					}

					if (_rootModelPart != null)
					{
						_rootModelPart.IsRootModel = true;
					}
				}

				return _rootModelPart;
			}
			set
			{
				if (!ReferenceEquals(this._rootModelPart, value))
				{
					this._rootModelPart = value;

					if (_rootModelPart != null)
					{
						// Assigning a non-null root adds it to Parts and ModelParts and flags it
						// as root. Assigning null only clears the field.
						this.Parts.Add(_rootModelPart);
						this.AddModelPart(_rootModelPart);

						this._rootModelPart.IsRootModel = true;
					}

					OnPropertyChanged("RootModelPart");
				}
			}
		}

		#endregion

		#endregion

		#region Diag

		public virtual void CopyTo(string directoryPath)
		{
			CopyTo(directoryPath, PackageCopyOptions.Default, null);
		}

		public virtual void CopyTo(string directoryPath, PackageCopyOptions options)
		{
			CopyTo(directoryPath, options, null);
		}

		public virtual void CopyTo(string directoryPath, PackageCopyOptions options, CopyCallback callback)
		{
            CopyTo(directoryPath, options, callback, null);
		}

        public virtual void CopyTo(string directoryPath, PackageCopyOptions options, CopyCallback callback, CopiedCallback copiedCallback)
        {
            if (directoryPath == null)
            {
                throw new ArgumentNullException("directoryPath");
            }

            // Copying a package onto its own directory is rejected.
            if (IOUtilities.PathIsEqual(this.DirectoryPath, directoryPath))
            {
                throw new ArgumentException(null, "directoryPath");
            }

            // Either flag makes the copy overwrite. With CopyOnlyIfNewer, a target that
            // IsCopySkipped lets through is overwritten, not copied with File.Copy, which would
            // fail on an existing file.
            bool overwrite = (options & (PackageCopyOptions.Overwrite | PackageCopyOptions.CopyOnlyIfNewer)) != 0;
            bool setWritable = (options & PackageCopyOptions.MakeWritable) == PackageCopyOptions.MakeWritable;

            if (this.IsArchive)
            {
                // An archive is copied as its single package file. If the callback declines or the
                // copy is skipped, the method returns and references are not copied.
                string destinationPath = Path.Combine(directoryPath, Path.GetFileName(_filePath));

                if ((callback != null && !callback(this._filePath, destinationPath)) || IsCopySkipped(this._filePath, destinationPath, options))
                {
                    return;
                }

                IOUtilities.PathCreateDirectory(destinationPath);

                if (overwrite)
                {
                    IOUtilities.PathOverwrite(this._filePath, destinationPath, true);
                }
                else
                {
                    File.Copy(this._filePath, destinationPath);
                }

                if (setWritable)
                {
                    IOUtilities.PathUnprotect(destinationPath);
                }

                if (copiedCallback != null)
                {
                    copiedCallback(this._filePath, destinationPath);
                }
                return;
            }

            List<Part> additionalParts = new List<Part>();

            foreach (Part part in this.Parts)
            {
                // External parts are never copied, and they are not scanned for resources either.
                if (part.IsExternal)
                {
                    continue;
                }

                if ((options & PackageCopyOptions.IncludeResources) == PackageCopyOptions.IncludeResources)
                {
                    if (part.IsModel)
                    {
                        additionalParts.Add(part);
                    }
                }

                if (File.Exists(part.AbsoluteFilePath))
                {
                    string destinationPath = CombinePartPath(directoryPath, part.RelativePath);

                    if ((callback == null || callback(part.AbsoluteFilePath, destinationPath)) && !IsCopySkipped(part.AbsoluteFilePath, destinationPath, options))
                    {
                        IOUtilities.PathCreateDirectory(destinationPath);

                        if (overwrite)
                        {
                            IOUtilities.PathOverwrite(part.AbsoluteFilePath, destinationPath, true);
                        }
                        else
                        {
                            File.Copy(part.AbsoluteFilePath, destinationPath);
                        }

                        if (setWritable)
                        {
                            IOUtilities.PathUnprotect(destinationPath);
                        }

                        if (copiedCallback != null)
                        {
                            copiedCallback(part.AbsoluteFilePath, destinationPath);
                        }
                    }
                }
            }

            foreach (Part part in additionalParts)
            {
                if (part.ModelDocument != null)
                {
                    XmlDocument document;

                    document = new XmlLineInfoDocument();
                    IOUtilities.WrapSharingViolationsCallback local = null;
                    if (WrapSharingViolations)
                    {
                        if (local == null)
                        {
                            local = delegate()
                            {
                                document.Load(part.FilePath);
                            };
                        }
                        IOUtilities.WrapSharingViolations(local);
                    }
                    else
                    {
                        document.Load(part.FilePath);
                    }

                    List<string> imports = new List<string>();

                    foreach (XmlNode node in document.SelectNodes("//cf:instance/*[@typeName != '']", Constants.CodeFluentNamespaceManager))
                    {
                        XmlElement element = (XmlElement)node;

                        string fullTypeName = XmlUtilities.GetAttribute<string>(element, "typeName", null);
                        if (fullTypeName == null)
                        {
                            continue;
                        }

                        if (!ConvertUtilities.IsExternalTypeName(fullTypeName))
                        {
                            continue;
                        }

                        string source;
                        string destination;

                        try
                        {
                            string externalPath = element.InnerText;

                            // Rooted resource paths under the package directory keep their
                            // relative layout below directoryPath. Rooted paths elsewhere are
                            // flattened to their file name, so two such files with the same name
                            // land on the same destination.
                            if (Path.IsPathRooted(externalPath))
                            {
                                if (IOUtilities.PathIsChildOrEqual(part.Package.DirectoryPath, externalPath))
                                {
                                    string relativeExternalPath = IOUtilities.PathMakeRelative(part.Package.DirectoryPath, externalPath);
                                    destination = Path.Combine(directoryPath, relativeExternalPath);
                                }
                                else
                                {
                                    destination = Path.Combine(directoryPath, Path.GetFileName(externalPath));
                                }

                                source = externalPath;
                            }
                            else
                            {
                                // Relative resource paths must stay inside both directories.
                                // CombinePartPath throws otherwise, and the catch below skips that
                                // resource.
                                destination = CombinePartPath(directoryPath, externalPath);
                                source = CombinePartPath(part.Package.DirectoryPath, externalPath);
                            }
                        }
                        catch // Invalid mapping
                        {
                            continue;
                        }

                        if (IOUtilities.FileExists(source))
                        {
                            if ((callback == null || callback(source, destination)) && !IsCopySkipped(source, destination, options))
                            {
                                IOUtilities.PathCreateDirectory(destination);

                                if (overwrite)
                                {
                                    IOUtilities.PathOverwrite(source, destination, true);
                                }
                                else
                                {
                                    File.Copy(source, destination);
                                }

                                if (setWritable)
                                {
                                    IOUtilities.PathUnprotect(destination);
                                }

                                if (copiedCallback != null)
                                {
                                    copiedCallback(source, destination);
                                }

                                if ((options & PackageCopyOptions.AddResourcesImports) == PackageCopyOptions.AddResourcesImports)
                                {
                                    var pathMakeRelative = IOUtilities.PathMakeRelative(part.AbsoluteFilePath, source);
                                    XmlElement importElement = null;
                                    foreach (XmlNode importNode in document.SelectNodes("//cf:import", Constants.CodeFluentNamespaceManager))
                                    {
                                        XmlElement candidate = importNode as XmlElement;
                                        // A resource already imported with the same relative path
                                        // gets no second import element. A null relative path is
                                        // compared as an empty string.
                                        if (candidate != null && candidate.GetAttribute("path") == (pathMakeRelative ?? string.Empty))
                                        {
                                            importElement = candidate;
                                            break;
                                        }
                                    }

                                    if (importElement == null)
                                    {
                                        imports.Add(pathMakeRelative);
                                    }
                                }
                            }
                        }
                    }

                    foreach (string import in imports)
                    {
                        XmlElement element = document.CreateElement("cf", Package.ImportElementName, "http://www.sytara.com/codefluent/2005/1");

                        XmlUtilities.SetAttribute(element, "path", import);

                        // Each element is prepended, so the new imports end up at the top of the
                        // document in reverse order of discovery.
                        document.DocumentElement.PrependChild(element);
                    }

                    // The rewritten model is saved over the copy made in the loop above, and only
                    // when at least one import was added.
                    if (imports.Count > 0)
                    {
                        string path = CombinePartPath(directoryPath, part.RelativePath);
                        document.Save(path);
                    }
                }
            }

            if ((options & PackageCopyOptions.IncludeReferences) == PackageCopyOptions.IncludeReferences)
            {
                CopyReferences(directoryPath, options, callback, copiedCallback);
            }
        }

		protected virtual void CopyReferences(string directoryPath, PackageCopyOptions options, CopyCallback callback, CopiedCallback copiedCallback)
		{

		}

		#endregion

		#endregion

		#region INotifyPropertyChanged Members

		/// <summary>
		/// Occurs when a property has changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Called when a property has changed.
		/// </summary>
		/// <param name="name">Property name.</param>
		protected virtual void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		#endregion

		internal void SetRootModelPart(string relativePath)
		{
			this._rootModelPartRelativePath = relativePath;
		}

		#region Collections

		public delegate bool CopyCallback(string source, string destination);

		public delegate void CopiedCallback(string source, string destination);

			/// <summary>
			/// Gets a collection of model parts.
			/// </summary>
			[Description("The list of contained model parts."), Category("Design"), ModelLevel(ModelLevel.Normal), DisplayName("Model Parts")]
		public PartCollection ModelParts { get; private set; }

		/// <summary>
		/// Gets a collection of parts.
		/// </summary>
		[Category("Design"), Description("The list of contained parts."), ModelLevel(ModelLevel.Normal), DisplayName("Parts")]
		public PartCollection Parts { get; private set; }

		#endregion
	}
}
}
