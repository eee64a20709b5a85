/*
 * Finds Silverlight SDKs by reading HKEY_LOCAL_MACHINE and picks a runtime assembly file from
 * version flags. GetSdks opens the Microsoft SDKs root and goes through every product key whose
 * name contains "silverlight", passing each version subkey to SilverlightSdk.Get. Get builds an
 * SDK from that key's values, or returns null so the key is skipped. The results are sorted by
 * display version and returned read-only. GetSdkForReferencePath and GetSdk read the registry
 * again on every call and return the first match in that sorted order, or null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Silverlight utilities.
    /// </summary>
    public static class SilverlightUtilities
    {
        /// <summary>
        /// Gets the CodeFluent Runtime path for the current assembly.
        /// </summary>
        /// <param name="slVersion">Silverlight version.</param>
        /// <returns>CodeFluent Runtime path.</returns>
        public static string GetCodeFluentRuntimePath(SilverlightVersion slVersion)
        {
            // The returned file name is combined with the folder of the assembly that holds
            // GalreToRuntimeException, so the file is expected to sit beside it.
            string directory = Path.GetDirectoryName(typeof(GalreToRuntimeException).Assembly.Location);

            // Tests are by flag, not equality. A value that combines Silverlight4 and
            // WindowsPhone70, which Get produces for a v4.0 phone SDK, maps to the Silverlight3
            // file, while Silverlight4 without the phone flag maps to the Silverlight4 file.
            if ((slVersion & SilverlightVersion.Silverlight4) == SilverlightVersion.Silverlight4)
            {
                if ((slVersion & SilverlightVersion.WindowsPhone70) == SilverlightVersion.WindowsPhone70)
                    return Path.Combine(directory, "CodeFluent.Runtime.Silverlight3.dll");
                return Path.Combine(directory, "CodeFluent.Runtime.Silverlight4.dll");
            }
            if ((slVersion & SilverlightVersion.Silverlight3) == SilverlightVersion.Silverlight3)
                return Path.Combine(directory, "CodeFluent.Runtime.Silverlight3.dll");
            // Values that carry neither the Silverlight4 nor the Silverlight3 flags fall back to
            // the generic file.
            return Path.Combine(directory, "CodeFluent.Runtime.Silverlight.dll");
        }

        private static string GetRegistryRootPath()
        {
            // Any pointer size other than 4 bytes, as in a 64-bit process, selects the Wow6432Node
            // path so the lookup reaches the 32-bit registry view.
            if (IntPtr.Size != 4)
                return @"SOFTWARE\Wow6432Node\Microsoft\Microsoft SDKs";
            return @"SOFTWARE\Microsoft\Microsoft SDKs";
        }

        /// <summary>
        /// Gets all the Silverlight SDKs.
        /// </summary>
        /// <returns>List of SDKs.</returns>
        public static IList<SilverlightSdk> GetSdks()
        {
            List<SilverlightSdk> sdks = new List<SilverlightSdk>();
            // OpenSubKey returns null when the root key is missing, and then the empty list is
            // sorted and returned.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(GetRegistryRootPath()))
            {
                if (key != null)
                {
                    foreach (string subKeyName in key.GetSubKeyNames())
                    {
                        // Only product keys whose name contains "silverlight" in any case are
                        // visited, so a phone SDK is found only when its product key name also
                        // contains it.
                        if (subKeyName.IndexOf("silverlight", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            using (RegistryKey keyRoot = key.OpenSubKey(subKeyName))
                            {
                                if (keyRoot != null)
                                {
                                    foreach (string subKeyName2 in keyRoot.GetSubKeyNames())
                                    {
                                        using (RegistryKey keySdk = keyRoot.OpenSubKey(subKeyName2))
                                        {
                                            // Get returns null when the version key lacks the
                                            // ReferenceAssemblies values it needs, and such keys
                                            // are left out.
                                            SilverlightSdk sdk = SilverlightSdk.Get(keySdk);
                                            if (sdk != null)
                                                sdks.Add(sdk);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Sort uses CompareTo, which orders by display version text, for example "v3.0" before
            // "v4.0". Entries with equal display versions keep no guaranteed order.
            sdks.Sort();
            return sdks.AsReadOnly();
        }

        /// <summary>
        /// Gets the corresponding Silverlight SDK using the reference path.
        /// </summary>
        /// <param name="path">Reference path containing Silverlight SDK path.</param>
        /// <returns>The Silverlight SDK/Null if not found.</returns>
        public static SilverlightSdk GetSdkForReferencePath(string path)
        {
            // Returns the first SDK in display-version order whose runtime installation path
            // contains the given path. SDKs without a runtime path are skipped.
            if (path == null)
                throw new ArgumentNullException("path");
            foreach (SilverlightSdk sdk in GetSdks())
            {
                if (sdk.RuntimeInstallationPath != null && IOUtilities.PathIsChild(sdk.RuntimeInstallationPath, path))
                {
                    return sdk;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the Silverlight SDK corresponding to the passed Silverlight version.
        /// </summary>
        /// <param name="version">The Silverlight version</param>
        /// <returns>The corresponding Silverlight SDK/Null if not found.</returns>
        public static SilverlightSdk GetSdk(SilverlightVersion version)
        {
            // Zero and any value that includes the Silverlight1 flag are rejected. The match below
            // uses exact equality, so a phone SDK whose value also carries a WindowsPhone flag is
            // found only when the caller passes that combined value.
            if (version == 0 || ((version & SilverlightVersion.Silverlight1) == SilverlightVersion.Silverlight1))
                throw new ArgumentException(null, "version");
            foreach (SilverlightSdk sdk in GetSdks())
            {
                if (sdk.SilverlightVersion == version)
                {
                    return sdk;
                }
            }
            return null;
        }

        /// <summary>
        /// Represents a Silverlight SDK.
        /// </summary>
        public class SilverlightSdk : IComparable, IComparable<SilverlightSdk>
        {
            private SilverlightSdk()
            {
            }

            /// <summary>
            /// Gets the Silverlight SDK/Null if not found.
            /// </summary>
            /// <param name="key">The registry key.</param>
            /// <returns>The Silverlight SDK.</returns>
            internal static SilverlightSdk Get(RegistryKey key)
            {
                SilverlightSdk sdk = new SilverlightSdk();
                // key.Name is the full registry path. Its last segment becomes the display
                // version, such as "v4.0", and the segment before it, the product key name,
                // becomes Name.
                sdk.DisplayVersion = Path.GetFileName(key.Name);
                if (sdk.DisplayVersion == null)
                    return null;
                sdk.Name = Path.GetFileName(Path.GetDirectoryName(key.Name));
                if (sdk.Name == null)
                    return null;
#pragma warning disable 612, 618
                // Only "v2.0", "v3.0" and "v4.0" set a version flag. Any other display version
                // leaves SilverlightVersion at 0, which GetSdk can never match because it rejects
                // 0.
                switch (sdk.DisplayVersion.ToLowerInvariant())
                {
                    case "v2.0":
                        sdk.SilverlightVersion = Utilities.SilverlightVersion.Silverlight2;
                        break;
                    case "v3.0":
                        sdk.SilverlightVersion = Utilities.SilverlightVersion.Silverlight3;
                        break;
                    case "v4.0":
                        sdk.SilverlightVersion = Utilities.SilverlightVersion.Silverlight4;
                        break;
                }
#pragma warning restore 612, 618
                bool isMobile = sdk.Name.IndexOf("phone", StringComparison.OrdinalIgnoreCase) >= 0;

                // An SDK is kept only if its ReferenceAssemblies subkey exists and has a non-empty
                // SLRuntimeInstallVersion string value.
                using (RegistryKey referenceAssembliesKey = key.OpenSubKey("ReferenceAssemblies"))
                {
                    if (referenceAssembliesKey == null)
                        return null;
                    string runtimeInstallationVersion = referenceAssembliesKey.GetValue("SLRuntimeInstallVersion") as string;
                    if (string.IsNullOrEmpty(runtimeInstallationVersion))
                        return null;

                    // A version string that Version cannot parse leaves Version null but keeps the
                    // SDK, and ToString then shows empty parentheses.
                    try
                    {
                        sdk.Version = new Version(runtimeInstallationVersion);
                    }
                    catch (Exception)
                    {
                    }
                    sdk.RuntimeInstallationPath = referenceAssembliesKey.GetValue("SLRuntimeInstallPath") as string;
                }

                using (RegistryKey installPathKey = key.OpenSubKey("Install Path"))
                {
                    if (installPathKey != null)
                        sdk.InstallationPath = installPathKey.GetValue("Install Path") as string;
                }

                using (RegistryKey assemblyFoldersKey = key.OpenSubKey("AssemblyFoldersEx"))
                {
                    if (assemblyFoldersKey != null)
                    {
                        string librariesKeyName;
                        // "v2.0" is tested first, so a phone product key at v2.0 still uses the
                        // 2.0 libraries key name. The path is read from the libraries key's
                        // default value.
                        if (string.Compare(sdk.DisplayVersion, "v2.0", StringComparison.OrdinalIgnoreCase) == 0)
                            librariesKeyName = "Silverlight 2.0 Libraries";
                        else if (isMobile)
                            librariesKeyName = "Windows Phone";
                        else
                            librariesKeyName = "Silverlight SDK Client Libraries";

                        using (RegistryKey librariesKey = assemblyFoldersKey.OpenSubKey(librariesKeyName))
                        {
                            if (librariesKey != null)
                                sdk.ClientLibrariesPath = librariesKey.GetValue(string.Empty) as string;
                        }
                    }
                }

                // For a phone SDK, the phone version is the path segment after "\Windows Phone\"
                // in the client libraries path. For example, in "X:\Lib\Windows Phone\v7.1\", the
                // start is index + 15 and the segment runs to the next backslash, giving "v7.1".
                if (isMobile)
                {
                    bool hasChild = false;
                    if (sdk.ClientLibrariesPath != null)
                    {
                        int index = sdk.ClientLibrariesPath.IndexOf(@"\Windows Phone\", StringComparison.OrdinalIgnoreCase);
                        if (index >= 0)
                        {
                            int index2 = sdk.ClientLibrariesPath.IndexOf(@"\", index + (@"\Windows Phone\").Length);
                            if (index2 >= 0)
                            {
                                // The runtime and install paths read under this WindowsPhone key
                                // replace the values found earlier, but only when those keys
                                // exist.
                                string rootPath = SilverlightUtilities.GetRegistryRootPath() + @"\WindowsPhone\";
                                string phoneVersion = sdk.ClientLibrariesPath.Substring(index + (@"\Windows Phone\").Length, index2 - (index + (@"\Windows Phone\").Length));
                                using (RegistryKey referenceAssembliesKey = Registry.LocalMachine.OpenSubKey(rootPath + phoneVersion + @"\Silverlight Reference Assemblies"))
                                {
                                    if (referenceAssembliesKey != null)
                                        sdk.RuntimeInstallationPath = referenceAssembliesKey.GetValue(string.Empty) as string;
                                }
                                using (RegistryKey installPathKey = Registry.LocalMachine.OpenSubKey(rootPath + phoneVersion + @"\Install Path"))
                                {
                                    if (installPathKey != null)
                                        sdk.InstallationPath = installPathKey.GetValue("Install Path") as string;
                                }

                                // Only "v7.1" adds WindowsPhone71. Every other phone SDK gets
                                // WindowsPhone70, including one whose client libraries path is
                                // missing or has no version segment.
                                if (string.Compare(phoneVersion, "v7.1", StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    hasChild = true;
                                    sdk.SilverlightVersion |= SilverlightVersion.WindowsPhone71;
                                }
                            }
                        }
                    }
                    if (!hasChild)
                        sdk.SilverlightVersion |= SilverlightVersion.WindowsPhone70;
                }
                return sdk;
            }

            /// <summary>
            /// Gets the Silverlight version.
            /// </summary>
            public Version Version { get; private set; }

            /// <summary>
            /// Gets the Silverlight SDK version.
            /// </summary>
            public SilverlightVersion SilverlightVersion { get; private set; }

            /// <summary>
            /// Gets the Silverlight SDK name.
            /// </summary>
            public string Name { get; private set; }

            /// <summary>
            /// Gets the Silverlight SDK display version.
            /// </summary>
            public string DisplayVersion { get; private set; }

            /// <summary>
            /// Gets the Silverlight SDK runtime installation path.
            /// </summary>
            public string RuntimeInstallationPath { get; private set; }

            /// <summary>
            /// Gets the Silverlight installation path.
            /// </summary>
            public string InstallationPath { get; private set; }

            /// <summary>
            /// Gets the Silverlight client libraries.
            /// </summary>
            public string ClientLibrariesPath { get; private set; }

            /// <summary>
            /// Returns a string that represents the current instance.
            /// </summary>
            /// <returns>A string with name, display version and version.</returns>
            public override string ToString()
            {
                return Name + " " + this.DisplayVersion + " (" + this.Version + ")";
            }

            /// <summary>
            /// The non-generic form casts with as, so an object that is not a SilverlightSdk
            /// becomes null and raises ArgumentNullException.
            /// </summary>
            int IComparable.CompareTo(object obj)
            {
                return CompareTo(obj as SilverlightSdk);
            }

            /// <summary>
            /// Compares the current instance with another object of the same type.
            /// </summary>
            /// <param name="other">An object to compare with this instance.</param>
            /// <returns>A value that indicates the relative order of the objects being compared.</returns>
            public int CompareTo(SilverlightSdk other)
            {
                if (other == null)
                    throw new ArgumentNullException("other");
                // Only DisplayVersion is compared. Name and Version play no part, so SDKs from
                // different product keys with the same display version compare as equal.
                return this.DisplayVersion.CompareTo(other.DisplayVersion);
            }
        }
    }
}
