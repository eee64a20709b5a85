/*
 * Caches one license package per assembly and answers numbered queries about it, with settings and
 * error handling controlled by static flags. The GetValue overloads pick an assembly (given or the
 * caller's) and pass through GetValueCore or GetExtendedValue. Small negative ids go straight to
 * LicenseManager or the proxy settings, and the -2000 range loads or deletes license files without
 * touching the cache. Any other id loads and caches the package under a shared lock, then reads a
 * hash or a property from it. A failed load may show a dialog and then throws or returns
 * default(T), depending on the flags.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using App.Packaging;
using App.Settings;
using Licensing2;
using Numerics;

namespace SytaRa.License
{
    public sealed partial class Handler
    {
        /// <summary>
        /// Successful packages only, keyed by Assembly.FullName; failed loads are not stored, so
        /// the next query for that assembly tries to load again.
        /// </summary>
        private static Dictionary<string, PackageInfo> _licenses;
        /// <summary>
        /// Loaded by the Options getter on first access and reused afterwards.
        /// </summary>
        private static ProxySettings _options;
        /// <summary>
        /// Created only through GetSyncRoot; read the lock through that method, not this field.
        /// </summary>
        private static object _lock;
        private static IWin32Window _owner;
        private static bool _throwOnInvalidLicense;
        private static bool _warnOnInvalidLicense;
        private static bool _noAutoActivate;
        /// <summary>
        /// InitializeLicensing runs before the cache exists. After that, both the throw and warn
        /// flags default to true, so a missing license prompts and then throws until a caller turns
        /// them off.
        /// </summary>
        static Handler()
        {
            InitializeLicensing();
            _licenses = new Dictionary<string, PackageInfo>();
            SetThrowOnInvalidLicense(true);
            SetWarnOnInvalidLicense(true);
        }
        private Handler()
        {
            InitializeLicensing();
            RegisterInstance(this);
        }
        private static ProxySettings Options
        {
            get
            {
                if (_options == null)
                    _options = (ProxySettings)CreateSettings();
                return _options;
            }
        }
        public static IWin32Window Owner
        {
            get
            {
                return _owner;
            }
            set
            {
                _owner = value;
            }
        }
        public static bool ThrowOnInvalidLicense
        {
            get
            {
                return _throwOnInvalidLicense;
            }
            set
            {
                _throwOnInvalidLicense = value;
            }
        }
        public static bool WarnOnInvalidLicense
        {
            get
            {
                return _warnOnInvalidLicense;
            }
            set
            {
                _warnOnInvalidLicense = value;
            }
        }
        public static bool NoAutoActivation
        {
            get
            {
                return _noAutoActivate;
            }
            set
            {
                _noAutoActivate = value;
            }
        }
        /// <summary>
        /// Forwards to LicenseManager.IsInteractive, which is separate from
        /// Environment.UserInteractive; the warning checks below use the latter.
        /// </summary>
        public static bool IsInteractive
        {
            get
            {
                return GetIsInteractive();
            }
            set
            {
                SetIsInteractive(value);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSyncRoot()
        {
            // CompareExchange installs an object only if the field is still null, so racing first
            // callers all get the same instance and any extra new object is discarded.
            if (_lock == null)
            {
                Interlocked.CompareExchange(ref _lock, new object(), null);
            }
            return _lock;
        }
        /// <summary>
        /// Only bool is accepted as T, and any other type throws InvalidOperationException. A null
        /// key checks the calling assembly with IsLicenseValid, while a non-null key goes through
        /// TryCheckLicense.
        /// </summary>
        public static T Register<T>(string key)
        {
            if (typeof(T) != typeof(bool))
            {
                throw new InvalidOperationException();
            }
            if (key == null)
            {
                return (T)(object)LicenseManager.IsLicenseValid(Assembly.GetCallingAssembly());
            }
            return (T)(object)TryCheckLicense(Assembly.GetCallingAssembly(), key);
        }
        /// <summary>
        /// Any exception from the compatibility check is reported as false instead of reaching
        /// Register's caller.
        /// </summary>
        private static bool TryCheckLicense(object assembly, object key)
        {
            try
            {
                return CheckLicense(assembly, key);
            }
            catch
            {
                return false;
            }
        }
        public static T GetValue<T>(int i, Assembly asm, object arg0)
        {
            return GetExtendedValue<T>(i, asm, arg0);
        }
        public static T GetValue<T>(int i, object arg0)
        {
            return GetExtendedValue<T>(i, Assembly.GetCallingAssembly(), arg0);
        }
        /// <summary>
        /// Only id -2004 is handled here, and it requires argument to be a string. Every other id
        /// returns default(T), such as false, 0 or null.
        /// </summary>
        private static T GetExtendedValue<T>(int i, object assembly, object argument)
        {
            if (i == -2004)
            {
                return (T)(object)LargeInteger.HasGuidValue((string)argument);
            }
            return default(T);
        }
        public static T GetValue<T>(int i, Assembly asm)
        {
            return GetValueCore<T>(i, asm);
        }
        public static T GetValue<T>(int i)
        {
            return GetValueCore<T>(i, Assembly.GetCallingAssembly());
        }
        /// <summary>
        /// Runs only when warnings are on and the process is user-interactive. The "ref" entry is
        /// the product name followed directly by "track=activation".
        /// </summary>
        internal static void ReportLicenseFailure(object assembly)
        {
            if (GetWarnOnInvalidLicense() && IsUserInteractive())
            {
                Dictionary<string, object> dictionary = new Dictionary<string, object>();
                dictionary["ref"] = JoinLicenseText(GetLicenseName(assembly), "track=activation");
                dictionary["_token"] = "__cd__";
                LicenseManager.RunLicenseHook(assembly, LicenseManager.DialogKind.ActivationUnavailable, GetOwner(), dictionary);
            }
        }
        private static T GetValueCore<T>(int i, object o)
        {
            // Ids -1 through -99 are answered entirely by LicenseManager; -100 and lower fall
            // through.
            if (i < 0 && i > -100)
                return LicenseManager.GetValueById<T>(i);
            if (i == -1000)
            {
                // The mode is boxed as an int, so T must be int here; unboxing to another type
                // throws InvalidCastException.
                return (T)(object)(int)(Options.ActivationMode);
            }
            if (i == -1001)
            {
                return (T)(object)Options.ProxyServerName;
            }
            if (i == -1002)
            {
                return (T)(object)Options.ProxyServerPort;
            }
            if (i == -2000)
            {
                // Ids -2000, -2001 and -2003 differ only in which of the two boolean flags is
                // true. They report whether a package was returned and never read or fill the
                // cache.
                return (T)(object)(LicenseManager.LoadLicenseOrDefault(Owner, o, false, false, NoAutoActivation) != null);
            }
            if (i == -2002)
            {
                // A successful delete evicts the cached package, so the next property query loads
                // the file again.
                bool deleted = LicenseManager.DeleteLicenseFile(Owner, o);
                if (deleted)
                {
                    _licenses.Remove(((Assembly)o).FullName);
                }
                return (T)(object)deleted;
            }
            if (i == -2001)
            {
                return (T)(object)(LicenseManager.LoadLicenseOrDefault(Owner, o, true, false, NoAutoActivation) != null);
            }
            if (i == -2003)
            {
                return (T)(object)(LicenseManager.LoadLicenseOrDefault(Owner, o, false, true, NoAutoActivation) != null);
            }
            object syncRoot;
            // Holding the lock across lookup and load makes one thread load a given assembly while
            // others wait and then hit the cache.
            Monitor.Enter(syncRoot = GetSyncRoot());
            PackageInfo package;
            try
            {
                if (!_licenses.TryGetValue(((Assembly)o).FullName, out package))
                {
                    try
                    {
                        package = LicenseManager.LoadLicenseOrDefault(Owner, o, false, false, NoAutoActivation);
                        if (package != null)
                        {
                            // Expiration is compared in local time. For example, a package that
                            // expired yesterday is loaded again with the second flag set, the same
                            // call that id -2003 makes.
                            if (package.GetExpiration().ToLocalTime() < DateTime.Now)
                            {
                                package = LicenseManager.LoadLicenseOrDefault(Owner, o, false, true, NoAutoActivation);
                            }
                        }
                    }
                    catch (WebException)
                    {
                        // A network failure is reported through the ActivationUnavailable hook
                        // before the throw-or-default decision.
                        ReportLicenseFailure(o);
                        if (ThrowOnInvalidLicense)
                        {
                            throw new System.ComponentModel.LicenseException(null, null, String.Concat(" could not be used: activation is not available at this time.", LicenseManager.GetAssemblyProductName(o), "__2pq__"));
                        }
                        return default(T);
                    }
                    catch
                    {
                    }
                    if (package == null)
                    {
                        // The prompt needs both the warn flag and a user-interactive process;
                        // throwing is decided separately, so both can happen.
                        if (WarnOnInvalidLicense && Environment.UserInteractive)
                        {
                            Dictionary<string, object> arguments = new Dictionary<string, object>();
                            arguments["message"] = String.Concat(LicenseManager.GetAssemblyProductName(o), " does not have an appropriate license. Would you like to activate this product?");
                            LicenseManager.RunLicenseHook(o, LicenseManager.DialogKind.ActivationPrompt, Owner, arguments);
                        }
                        if (ThrowOnInvalidLicense)
                        {
                            throw new System.ComponentModel.LicenseException(null, null, String.Concat(" does not have an appropriate license.", LicenseManager.GetAssemblyProductName(o), "__rs__"));
                        }
                        return default(T);
                    }
                    // Add cannot meet a duplicate key here, because the key was just missing and
                    // the lock is still held.
                    _licenses.Add(((Assembly)o).FullName, package);
                }
            }
            finally
            {
                // This runs on every exit from the try, including the early returns and both
                // throws.
                Monitor.Exit(syncRoot);
            }
            // Ids -1004 and -1005 return the package hash only when it lists files. With zero
            // files they fall through to the ordinary property lookup.
            if (i == -1004 && package.Files.Count > 0)
            {
                return (T)(object)package.GetHashHigh();
            }
            if (i == -1005 && package.Files.Count > 0)
            {
                return (T)(object)package.GetHashLow();
            }
            object value;
            // A missing property id gives default(T); a present value is unboxed, so T must match
            // its stored type exactly.
            if (!package.Properties.TryGetValue(i, out value))
                return default(T);
            return (T)value;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsLicensingEnabled()
        {
            return true;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsLicensingDisabled()
        {
            return false;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeLicensing()
        {
            // Called from both the static and the instance constructor.
            x.Bootstrapper.Execute();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetThrowOnInvalidLicense(bool value)
        {
            ThrowOnInvalidLicense = value;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetWarnOnInvalidLicense(bool value)
        {
            WarnOnInvalidLicense = value;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CreateSettings()
        {
            // Called only by the Options getter.
            return ProxySettings.LoadSettings();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool GetIsInteractive()
        {
            return LicenseManager.IsInteractive;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetIsInteractive(bool i)
        {
            LicenseManager.IsInteractive = i;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool CheckLicense(object i, object o)
        {
            // Arguments go through unchanged; TryCheckLicense turns its exceptions into false.
            return LicenseManager.IsLicenseCompatible(i, o);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool GetWarnOnInvalidLicense()
        {
            return WarnOnInvalidLicense;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsUserInteractive()
        {
            return Environment.UserInteractive;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetLicenseName(object i)
        {
            return LicenseManager.GetAssemblyProductName(i);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object JoinLicenseText(object i, object o)
        {
            // Both arguments must be strings or null; any other type throws InvalidCastException.
            return String.Concat((string)i, (string)o);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetOwner()
        {
            // Returned as object so it can be passed straight to RunLicenseHook as the dialog
            // owner.
            return Owner;
        }
    }
}
