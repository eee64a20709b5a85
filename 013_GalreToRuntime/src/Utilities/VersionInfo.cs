using System;
using System.Runtime.InteropServices;
using System.Security;
using System.IO;
using System.ComponentModel;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Provides a version information about an executable or a dll.
    /// </summary>
    [Obsolete("This class should not be use. Replace it with System.Diagnostics.FileVersionInfo which provides equivalent features", true)]
    public sealed class VersionInfo
    {
        private readonly int _fileVersionMajor, _fileVersionMinor, _fileVersionRevision, _fileVersionBuild;
        private readonly int _productVersionMajor, _productVersionMinor, _productVersionRevision, _productVersionBuild;

        [DllImport("version.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetFileVersionInfo(string sFileName, int handle, int size, byte[] infoBuffer);

        [DllImport("version.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetFileVersionInfoSize(string sFileName, out int handle);
        [DllImport("version.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool VerQueryValue(byte[] pBlock, string pSubBlock, out VS_FIXEDFILEINFO pValue, out int len);
        [DllImport("version.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool VerQueryValue(byte[] pBlock, string pSubBlock, out Translation pValue, out int len);
        [DllImport("version.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool VerQueryValue(byte[] pBlock, string pSubBlock, out IntPtr pValue, out int len);

        /// <summary>
        /// Initializes a new instance of the <see cref="VersionInfo"/> class.
        /// </summary>
        /// <param name="filePath">The PE file path.</param>
        public VersionInfo(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            // A relative path is stored in full, but the native calls below still receive the raw
            // filePath, so they resolve it against the current directory at call time.
            if (!Path.IsPathRooted(filePath))
            {
                this.FilePath = Path.GetFullPath(filePath);
            }
            else
            {
                this.FilePath = filePath;
            }

            int handle;
            int size = GetFileVersionInfoSize(filePath, out handle);
            // A size of 0 signals failure, and the last Win32 error says why.
            if (size == 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            
            byte[] buff = new byte[size];

            if (!GetFileVersionInfo(filePath, handle, size, buff))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            VS_FIXEDFILEINFO valInfo;
            int len;

            if (!VerQueryValue(buff, @"\", out valInfo, out len))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            // Each 32-bit field holds two 16-bit parts; for example, 0x00050002 gives major 5 and
            // minor 2. These are signed ints, so a high word of 0x8000 or more shifts in as
            // negative.
            _fileVersionMajor = valInfo.dwFileVersionMS >> 16;
            _fileVersionMinor = valInfo.dwFileVersionMS & 0xffff;
            _fileVersionRevision = valInfo.dwFileVersionLS >> 16;
            _fileVersionBuild = valInfo.dwFileVersionLS & 0xffff;

            _productVersionMajor = valInfo.dwProductVersionMS >> 16;
            _productVersionMinor = valInfo.dwProductVersionMS & 0xffff;
            _productVersionRevision = valInfo.dwProductVersionLS >> 16;
            _productVersionBuild = valInfo.dwProductVersionLS & 0xffff;

            Translation transInfo;

            // Only the first translation entry is read, and it picks the string table that every
            // later lookup uses.
            if (!VerQueryValue(buff, @"\VarFileInfo\Translation", out transInfo, out len))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            this.LCID = transInfo.LCID;
            this.CodePage = transInfo.codePage;

            // The binary values act only as the fallback; when the string resource exists, its
            // parsed parts overwrite the fields set above.
            string info = GetInfo(buff, transInfo, "FileVersion", this.FileVersion);
            SplitVersion(info, out _fileVersionMajor, out _fileVersionMinor, out _fileVersionRevision, out _fileVersionBuild);
            info = GetInfo(buff, transInfo, "ProductVersion", this.ProductVersion);
            SplitVersion(info, out _productVersionMajor, out _productVersionMinor, out _productVersionRevision, out _productVersionBuild);

            this.Comments = GetInfo(buff, transInfo, "Comments", null);
            this.InternalName = GetInfo(buff, transInfo, "InternalName", null);
            this.ProductName = GetInfo(buff, transInfo, "ProductName", null);
            this.CompanyName = GetInfo(buff, transInfo, "CompanyName", null);
            this.LegalCopyright = GetInfo(buff, transInfo, "LegalCopyright", null);
            this.FileDescription = GetInfo(buff, transInfo, "FileDescription", null);
            this.LegalTrademarks = GetInfo(buff, transInfo, "LegalTrademarks", null);
            this.PrivateBuild = GetInfo(buff, transInfo, "PrivateBuild", null);
            this.OriginalFileName = GetInfo(buff, transInfo, "OriginalFileName", null);
            this.SpecialBuild = GetInfo(buff, transInfo, "SpecialBuild", null);
        }

        private static void SplitVersion(string version, out int major, out int minor, out int revision, out int build)
        {
            major = 0;
            minor = 0;
            revision = 0;
            build = 0;

            int index = 0;

            // Both '.' and ',' separate parts; for example, "1, 2, 3, 4" gives 1, 2, 3 and 4,
            // because int.Parse accepts the leading spaces. Parts past the fourth are ignored, and
            // unparseable parts become 0.
            foreach (string d in version.Split(new char[] { '.', ',' }))
            {
                int val;

                try
                {
                    val = int.Parse(d);
                }
                catch
                {
                    val = 0;
                }

                if (index == 0)
                {
                    major = val;
                }
                else if (index == 1)
                {
                    minor = val;
                }
                else if (index == 2)
                {
                    revision = val;
                }
                else if (index == 3)
                {
                    build = val;
                }
                else
                {
                    break;
                }

                index++;
            }
        }

        private static string GetInfo(byte[] bytes, Translation subBlock, string name, string defaultValue)
        {
            IntPtr val;
            int l;

            // The sub-block key is LCID then code page, each as four hex digits; for example,
            // 0x0409 and 0x04B0 give \StringFileInfo\040904B0\Name.
            if (!VerQueryValue(bytes, @"\StringFileInfo\" + subBlock.LCID.ToString("X4") + subBlock.codePage.ToString("X4") + @"\" + name, out val, out l))
            {
                return defaultValue;
            }

            return Marshal.PtrToStringUni(val);
        }

        [StructLayout(LayoutKind.Sequential)]
        class Translation
        {
            /// <summary>
            /// These two shorts must stay in this order to match the native translation pair.
            /// </summary>
            public short LCID;
            public short codePage;
        }

        /// <summary>
        /// Gets the language identifier of the version information.
        /// </summary>
        /// <value>The LCID.</value>
        public int LCID
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the code page.
        /// </summary>
        /// <value>The code page.</value>
        public int CodePage
        {
            get;
            private set;
        }

        /// <summary>
        /// The field order must match the native fixed-info layout exactly, because VerQueryValue
        /// output is marshalled into it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        class VS_FIXEDFILEINFO
        {
            public int dwSignature;
            public int dwStructVersion;
            public int dwFileVersionMS;
            public int dwFileVersionLS;
            public int dwProductVersionMS;
            public int dwProductVersionLS;
            public int dwFileFlagsMask;
            public FileFlags dwFileFlags;
            public FileOS dwFileOS;
            public FileType dwFileType;
            public int dwFileSubtype;
            public int dwFileDateMS;
            public int dwFileDateLS;
        }

        [Flags]
        enum FileFlags
        {
            Debug  = 0x00000001,
            PreRelease = 0x00000002,
            Patched = 0x00000004,
            PrivateBuild = 0x00000008,
            InfoInferred = 0x00000010,
            SpecialBuild = 0x00000020
        }

        [Flags]
        enum FileOS
        {
            Unknown = 0x00000000
        }

        [Flags]
        enum FileType
        {
            Unknown = 0x00000000
        }

        /// <summary>
        /// Gets the version info of the file.
        /// </summary>
        /// <value>The file version info string.</value>
        public string FileVersion
        {
            get
            {
                return this._fileVersionMajor + "." + this._fileVersionMinor + "." + this._fileVersionRevision + "." + this._fileVersionBuild;
            }
        }

        /// <summary>
        /// Gets the version info of the file.
        /// </summary>
        /// <value>The file version info integer.</value>
        public int FileVersionMajor
        {
            get
            {
                return this._fileVersionMajor;
            }
        }
            /// <summary>
            /// Gets the version info of the file.
            /// </summary>
            /// <value>The version info integer.</value>
            public int FileVersionMinor
        {
            get
            {
                return this._fileVersionMinor;
            }
        }
        
        /// <summary>
        /// Gets the version info of the file.
        /// </summary>
        /// <value>The file version info integer.</value>
        public int FileVersionRevision
        {
            get
            {
                return this._fileVersionRevision;
            }
        }

        /// <summary>
        /// Gets the version info of the file.
        /// </summary>
        /// <value>The file version info integer.</value>
        public int FileVersionBuild
        {
            get
            {
                return this._fileVersionBuild;
            }
        }

        /// <summary>
        /// Gets the product version info of the file.
        /// </summary>
        /// <value>The product version info string.</value>
        public string ProductVersion
        {
            get
            {
                return this._productVersionMajor + "." + this._productVersionMinor + "." + this._productVersionRevision + "." + this._productVersionBuild;
            }
        }

        /// <summary>
        /// Gets the product version info of the file.
        /// </summary>
        /// <value>The product version info integer.</value>
        public int ProductVersionMajor
        {
            get
            {
                return this._productVersionMajor;
            }
        }
        /// <summary>
        /// Gets the product version info of the file.
        /// </summary>
        /// <value>The product version info integer.</value>
        public int ProductVersionMinor
        {
            get
            {
                return this._productVersionMinor;
            }
        }
        /// <summary>
        /// Gets the product version info of the file.
        /// </summary>
        /// <value>The product version info integer.</value>
        public int ProductVersionRevision
        {
            get
            {
                return this._productVersionRevision;
            }
        }
        /// <summary>
        /// Gets the product version info of the file.
        /// </summary>
        /// <value>The product version info integer.</value>
        public int ProductVersionBuild
        {
            get
            {
                return this._productVersionBuild;
            }
        }

        /// <summary>
        /// Gets the 'Comments' information string.
        /// </summary>
        /// <value>The 'Comments' information string.</value>
        public string Comments
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the 'InternalName' information string.
        /// </summary>
        /// <value>The 'InternalName' information string.</value>
        public string InternalName
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the 'ProductName' information string.
        /// </summary>
        /// <value>The 'ProductName' information string.</value>
        public string ProductName
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the 'CompanyName' information string.
        /// </summary>
        /// <value>The 'CompanyName' information string.</value>
        public string CompanyName
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the 'LegalCopyright' information string.
        /// </summary>
        /// <value>The 'LegalCopyright' information string.</value>
        public string LegalCopyright
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the 'FileDescription' information string.
        /// </summary>
        /// <value>The 'FileDescription' information string.</value>
        public string FileDescription
        {
            get;
            private set;
        }
        /// <summary>
        /// Gets the 'LegalTrademarks' information string.
        /// </summary>
        /// <value>The 'LegalTrademarks' information string.</value>
        public string LegalTrademarks
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the 'PrivateBuild' information string.
        /// </summary>
        /// <value>The 'PrivateBuild' information string.</value>
        public string PrivateBuild
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the 'OriginalFileName' information string.
        /// </summary>
        /// <value>The 'OriginalFileName' information string.</value>
        public string OriginalFileName
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the 'SpecialBuild' information string.
        /// </summary>
        /// <value>The 'SpecialBuild' information string.</value>
        public string SpecialBuild
        {
            get;
            private set;
        }
        
        /// <summary>
        /// Gets the file path.
        /// </summary>
        /// <value>The file path.</value>
        public string FilePath
        {
            get;
            private set;
        }
    }
}
