using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using GalreTo.Model;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Represents a file a producer writes. The hash of what was last produced is kept, so a file
    /// changed by hand since then is reported by <see cref="HasBeenChanged"/> and can be kept.
    /// </summary>
    public class GeneratedFile : IDisposable
    {
        private readonly Project _project;
        private readonly string _fullPath;
        private readonly bool _trackMetaData;
        private StreamWriter _writer;

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneratedFile"/> class that keeps track of
        /// what is produced.
        /// </summary>
        /// <param name="project">The project, or null.</param>
        /// <param name="path">The file path.</param>
        public GeneratedFile(Project project, string path)
            : this(project, path, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GeneratedFile"/> class.
        /// </summary>
        /// <param name="project">The project, or null.</param>
        /// <param name="path">The file path.</param>
        /// <param name="trackMetaData">Whether the hash of the produced content is kept.</param>
        public GeneratedFile(Project project, string path, bool trackMetaData)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            _project = project;
            _fullPath = Path.GetFullPath(path);
            _trackMetaData = trackMetaData;
        }

        /// <summary>
        /// Gets the project.
        /// </summary>
        public Project Project
        {
            get
            {
                return _project;
            }
        }

        /// <summary>
        /// Gets the full path of the file.
        /// </summary>
        public string FullPath
        {
            get
            {
                return _fullPath;
            }
        }

        /// <summary>
        /// Gets the writer opened by <see cref="Open"/>, or null.
        /// </summary>
        public TextWriter Writer
        {
            get
            {
                return _writer;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the file was changed since it was last produced. A file
        /// never produced, or produced without tracking, counts as unchanged.
        /// </summary>
        public bool HasBeenChanged
        {
            get
            {
                if (!File.Exists(_fullPath))
                {
                    return false;
                }

                string metaDataPath = GetMetaDataPath(_fullPath);
                if (!File.Exists(metaDataPath))
                {
                    return false;
                }
                return !string.Equals(File.ReadAllText(metaDataPath).Trim(), ComputeHash(_fullPath), StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Determines whether the production of the file for the given item is skipped: a file
        /// changed by hand is kept.
        /// </summary>
        /// <param name="item">The item the file is produced for.</param>
        /// <returns><c>true</c> if the file must be kept as is; otherwise, <c>false</c>.</returns>
        public virtual bool Skip(object item)
        {
            return HasBeenChanged;
        }

        /// <summary>
        /// Opens the file for writing, creating its directory when needed.
        /// </summary>
        /// <param name="producer">The producer, or null.</param>
        /// <param name="encoding">The encoding, or null for UTF-8.</param>
        public void Open(BaseProducer producer, Encoding encoding)
        {
            Close();

            if (producer != null)
            {
                BaseProducer.CreateFileDirectory(_fullPath, producer);
                BaseProducer.PathUnprotect(_fullPath, producer);
            }
            else
            {
                string directory = Path.GetDirectoryName(_fullPath);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
            }
            _writer = new StreamWriter(_fullPath, false, encoding ?? Encoding.UTF8);
        }

        /// <summary>
        /// Replaces the file by a copy of another one.
        /// </summary>
        /// <param name="sourcePath">The source file path.</param>
        public void OverwriteFrom(string sourcePath)
        {
            if (sourcePath == null)
            {
                throw new ArgumentNullException("sourcePath");
            }

            Close();
            string directory = Path.GetDirectoryName(_fullPath);
            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
            if (File.Exists(_fullPath))
            {
                File.SetAttributes(_fullPath, File.GetAttributes(_fullPath) & ~FileAttributes.ReadOnly);
            }
            File.Copy(sourcePath, _fullPath, true);
            SaveMetaData();
        }

        /// <summary>
        /// Creates the event that tells the file was skipped.
        /// </summary>
        /// <returns>The event.</returns>
        public ProductionEventArgs CreateFileSkipEvent()
        {
            return ProductionEventArgs.CreateFileSkipEvent(_fullPath);
        }

        /// <summary>
        /// Creates the event that tells the file was skipped, with the reason.
        /// </summary>
        /// <param name="reason">The reason.</param>
        /// <returns>The event.</returns>
        public ProductionEventArgs CreateFileSkipEvent(string reason)
        {
            return ProductionEventArgs.CreateFileSkipEvent(_fullPath, reason);
        }

        /// <summary>
        /// Closes the writer and records what was produced.
        /// </summary>
        public void Dispose()
        {
            if (_writer != null)
            {
                Close();
                SaveMetaData();
            }
        }

        private void Close()
        {
            if (_writer != null)
            {
                _writer.Dispose();
                _writer = null;
            }
        }

        private void SaveMetaData()
        {
            if (!_trackMetaData || !File.Exists(_fullPath))
            {
                return;
            }

            string metaDataPath = GetMetaDataPath(_fullPath);
            Directory.CreateDirectory(Path.GetDirectoryName(metaDataPath));
            File.WriteAllText(metaDataPath, ComputeHash(_fullPath));
        }

        /// <summary>
        /// Gets the path of the file that keeps the hash of a produced file: one file per produced
        /// path, under the user's local application data.
        /// </summary>
        private static string GetMetaDataPath(string fullPath)
        {
            string key;
            using (SHA1 sha = SHA1.Create())
            {
                key = ToHexa(sha.ComputeHash(Encoding.UTF8.GetBytes(fullPath.ToUpperInvariant())));
            }
            return Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GalreTo"), "GeneratedFiles"), key);
        }

        private static string ComputeHash(string path)
        {
            using (SHA1 sha = SHA1.Create())
            using (FileStream stream = File.OpenRead(path))
            {
                return ToHexa(sha.ComputeHash(stream));
            }
        }

        private static string ToHexa(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
