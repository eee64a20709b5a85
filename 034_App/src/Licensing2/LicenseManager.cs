using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using App.Packaging;
using App.Records;
using App.Settings;
using b;
using Dialogs;
using Licensing;
using LicenseDialogs;
using NetworkInfoViewer;
using SytaRa.License;

namespace Licensing2
{
    /// <summary>
    /// Finds, loads and removes the licence file of a licensed assembly, asks the licence server for
    /// one, and shows the activation windows.
    /// </summary>
    internal static class LicenseManager
    {
        /// <summary>
        /// The windows RunLicenseHook can show.
        /// </summary>
        internal enum DialogKind
        {
            /// <summary>The product has no licence: offer to activate it.</summary>
            ActivationPrompt,
            /// <summary>The licence server could not be reached: say so and take a key by hand.</summary>
            ActivationUnavailable,
        }

        private static bool isInteractive = true;
        private static string licenseKey;

        static LicenseManager()
        {
            x.Bootstrapper.Execute();
        }

        /// <summary>
        /// False keeps every licensing window closed.
        /// </summary>
        internal static bool IsInteractive
        {
            get { return isInteractive; }
            set { isInteractive = value; }
        }

        /// <summary>
        /// Loads the assembly's licence file. When none loads, or renew asks for a fresh one, the
        /// licence server is asked unless noAutoActivation is set; prompt first asks the user for a
        /// product key. Returns null when no licence results.
        /// </summary>
        internal static PackageInfo LoadLicenseOrDefault(IWin32Window owner, object assembly, bool prompt, bool renew, bool noAutoActivation)
        {
            string path = GetLicenseFilePath(assembly);
            PackageInfo package = renew ? null : PackageInfo.Load(path);
            if (package != null || noAutoActivation)
            {
                return package;
            }
            if (prompt && IsInteractive)
            {
                using (InputRouter keyForm = new InputRouter())
                {
                    if (keyForm.ShowDialog(owner) != DialogResult.OK)
                    {
                        return null;
                    }
                    licenseKey = ((f.IFormText)keyForm).Text;
                }
            }
            return Activate(assembly, path);
        }

        /// <summary>
        /// Asks the licence server for this machine's licence; a refused or failed request gives null.
        /// The server's answer holds the licence records; the product key and this machine's id head
        /// the file written from it.
        /// </summary>
        internal static PackageInfo Activate(object assembly, string path)
        {
            if (ProxySettings.LoadSettings().ActivationMode == ActivationMode.Disabled)
            {
                return null;
            }
            byte[] data = new LicenseClient().TryBuildLicense(licenseKey, (string)GetExecutingVersion(), string.Empty);
            if (data == null)
            {
                return null;
            }
            PackageInfo package = new PackageInfo();
            package.Signature = licenseKey ?? string.Empty;
            package.Salt = GetMachineGuid().ToString();
            package.Save(path, data, new List<RecordKey>());
            return PackageInfo.Load(path);
        }

        /// <summary>
        /// Deletes the assembly's licence file; false when there was none or it could not be deleted.
        /// </summary>
        internal static bool DeleteLicenseFile(IWin32Window owner, object assembly)
        {
            string path = GetLicenseFilePath(assembly);
            try
            {
                if (!File.Exists(path))
                {
                    return false;
                }
                File.Delete(path);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// True when the assembly's licence file loads and has not expired. Never asks the server.
        /// </summary>
        internal static bool IsLicenseValid(Assembly assembly)
        {
            PackageInfo package = LoadLicenseOrDefault(null, assembly, false, false, true);
            return package != null && !package.IsExpired();
        }

        /// <summary>
        /// Registers a product key: false unless the key is well formed and the licence server grants
        /// a licence for it.
        /// </summary>
        internal static bool IsLicenseCompatible(object assembly, object key)
        {
            if (!Numerics.LargeInteger.HasGuidValue(key))
            {
                return false;
            }
            licenseKey = (string)key;
            return Activate(assembly, GetLicenseFilePath(assembly)) != null;
        }

        /// <summary>
        /// The product name the assembly's LicensedAttribute gives, else its AssemblyProduct, else its
        /// simple name.
        /// </summary>
        internal static string GetAssemblyProductName(object assembly)
        {
            Assembly asm = (Assembly)assembly;
            foreach (LicensedAttribute licensed in asm.GetCustomAttributes(typeof(LicensedAttribute), false))
            {
                if (!string.IsNullOrEmpty(licensed.ProductName))
                {
                    return licensed.ProductName;
                }
            }
            foreach (AssemblyProductAttribute product in asm.GetCustomAttributes(typeof(AssemblyProductAttribute), false))
            {
                if (!string.IsNullOrEmpty(product.Product))
                {
                    return product.Product;
                }
            }
            return asm.GetName().Name;
        }

        /// <summary>
        /// The licence file of an assembly: its simple name with the licence extension, in the
        /// machine's licensing data folder.
        /// </summary>
        internal static string GetLicenseFilePath(object assembly)
        {
            return Path.Combine((string)GetDataDirectory(false), ((Assembly)assembly).GetName().Name + PackageInfo.Extension);
        }

        /// <summary>
        /// The licensing data folder, created when missing: per user for exportable data (settings),
        /// per machine-user otherwise (licence files).
        /// </summary>
        internal static object GetDataDirectory(bool isExportable)
        {
            string root = Environment.GetFolderPath(isExportable ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.LocalApplicationData);
            string folder = Path.Combine(Path.Combine(root, "SytaRa"), "License");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Shows the activation windows when the process may show windows. ActivationPrompt shows the
        /// message, then takes a product key and asks the licence server; ActivationUnavailable shows
        /// the network state and takes a key by hand. A refused activation ends with the notice.
        /// </summary>
        internal static void RunLicenseHook(object assembly, DialogKind kind, object owner, Dictionary<string, object> arguments)
        {
            if (!IsInteractive)
            {
                return;
            }
            IWin32Window window = owner as IWin32Window;
            Form keyForm;
            if (kind == DialogKind.ActivationPrompt)
            {
                using (LicenseDialog prompt = new LicenseDialog())
                {
                    object message;
                    if (prompt.MessageLabel != null && arguments.TryGetValue("message", out message))
                    {
                        prompt.MessageLabel.Text = (string)message;
                    }
                    if (prompt.ShowDialog(window) != DialogResult.OK)
                    {
                        return;
                    }
                }
                keyForm = new InputRouter();
            }
            else
            {
                keyForm = new NetworkInfoForm();
            }
            using (keyForm)
            {
                if (keyForm.ShowDialog(window) != DialogResult.OK)
                {
                    return;
                }
                licenseKey = ((f.IFormText)keyForm).Text;
            }
            if (Activate(assembly, GetLicenseFilePath(assembly)) == null)
            {
                using (NoticeDialog notice = new NoticeDialog())
                {
                    notice.ShowDialog(window);
                }
            }
        }

        /// <summary>
        /// Ids -1 to -99. What each stands for is kept in the hidden table, which is not shipped, so
        /// every one reads as the default of T.
        /// </summary>
        internal static T GetValueById<T>(int id)
        {
            return default(T);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetExecutingVersion()
        {
            return typeof(LicenseManager).Assembly.GetName().Version.ToString();
        }

        /// <summary>
        /// This machine's id: the MD5 hash of its name.
        /// </summary>
        internal static Guid GetMachineGuid()
        {
            return new Guid(ComputeMd5(Environment.MachineName));
        }

        /// <summary>
        /// MD5 hash of the text's UTF-16 bytes.
        /// </summary>
        internal static byte[] ComputeMd5(object text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(Encoding.Unicode.GetBytes((string)text));
            }
        }

        /// <summary>
        /// Machine, user and runtime, as sent with a key request.
        /// </summary>
        internal static object BuildSystemInfo()
        {
            return string.Concat(Environment.MachineName, " ", Environment.UserName, " ", Environment.Version, " ", IntPtr.Size * 8, "-bit");
        }

        /// <summary>
        /// The product key last entered in this process, or null.
        /// </summary>
        internal static object GetLicenseKey()
        {
            return licenseKey;
        }
    }
}
