using System;
using System.Reflection;
using System.Text;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing;
using Microsoft.Win32;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Provides some utilities about system features.
    /// </summary>
    public static class SystemUtilities
    {
        /// <summary>
        /// Retrieves the NetBIOS name of the local computer. This name is established at system startup, when the system reads it from the registry.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool GetComputerNameEx(ComputerNameFormat nameType, StringBuilder nameBuffer, ref Int32 bufferSize);

        #region QueryUnbiasedInterruptTime

        /// <summary>
        /// Retrieves the current interrupt time from the system interrupt time counter. 
        /// The unbiased interrupt-time count does not include time the system spends in sleep or hibernation.
        /// </summary>
        /// <param name="UnbiasedTime"></param>
        /// <returns></returns>
        [DllImport("Kernel32.dll", SetLastError = true)]
        static extern bool QueryUnbiasedInterruptTime(out UInt64 UnbiasedTime); // http://msdn.microsoft.com/en-us/library/windows/desktop/ee662307(v=vs.85).aspx

        #endregion

        #region OpenProcessToken

        /// <summary>
        /// The native signatures use Int32 handles and flags, matching the constant values below.
        /// </summary>
        [DllImport("Advapi32.dll", SetLastError = true)]
        static extern bool OpenProcessToken(IntPtr processHandle, Int32 desiredAccess, out IntPtr tokenHandle);

        [DllImport("Advapi32.dll", SetLastError = true)]
        static extern bool GetTokenInformation(IntPtr tokenHandle, Int32 tokenInformationClass, out TokenElevationType tokenInformation, Int32 tokenInformationLength, out Int32 returnLength);

        [DllImport("Kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(IntPtr handle);

        const Int32 TOKEN_QUERY = 0x00000008;
        const Int32 TokenElevationTypeInformation = 18;

        #endregion // OpenProcessToken

        const int PROCESSOR_ARCHITECTURE_INTEL = 0;
        const int PROCESSOR_ARCHITECTURE_IA64 = 6;
        const int PROCESSOR_ARCHITECTURE_AMD64 = 9;

        /// <summary>
        /// Gets current process elevation.
        /// </summary>
        /// <returns>Default if we could not read the process data. Else a <see cref="TokenElevationType"/> enumeration.</returns>
        public static TokenElevationType GetTokenElevationType()
        {
            TokenElevationType elevation = TokenElevationType.Unknown;
            // Process tokens exist only on Windows; elsewhere the elevation is unknown.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return elevation;

            // IntPtr.Size is passed as the buffer length even though the output is an enum; the
            // return value is ignored, so a failed query leaves the result Unknown only if the
            // call did not write it.
            int tokenInfLength = IntPtr.Size;
            IntPtr procToken = IntPtr.Zero;

            // This is the pseudo handle from GetCurrentProcess, which needs no closing; only the
            // token handle is closed.
            if (!OpenProcessToken(SystemUtilities.GetCurrentProcess(), TOKEN_QUERY, out procToken))
            {
                return elevation;
            }

            try
            {
                int returnLength;
                GetTokenInformation(procToken, TokenElevationTypeInformation, out elevation, tokenInfLength, out returnLength);

            }
            finally
            {
                CloseHandle(procToken);
            }

            return elevation;
        }

        /// <summary>
        /// Gets a user friendly description of the architecture type of this process.
        /// </summary>
        /// <remarks>
        /// Is 64 bits = false on 64bits systems == Is32BitsOn64Bits = true.
        /// </remarks>
        public static string BitnessDescription
        {
            get
            {
                // A 64-bit process is tested first because IsWow64 is false for it even on a
                // 64-bit OS.
                if (Is64BitsProcess)
                {
                    return "64 bits";
                }

                if (IsWow64)
                {
                    return "32 bits on a 64 bits OS";
                }

                return "32 bits";
            }
        }

        /// <summary>
        /// Defines the computer name formats.
        /// </summary>
        public enum ComputerNameFormat
        {
            /// <summary>The NetBIOS name.</summary>
            NetBIOS,
            /// <summary>The DNS host name.</summary>
            DnsHostname,
            /// <summary>The DNS domain name.</summary>
            DnsDomain,
            /// <summary>The fully qualified DNS name.</summary>
            DnsFullyQualified,
            /// <summary>The physical NetBIOS name.</summary>
            PhysicalNetBIOS,
            /// <summary>The physical DNS host name.</summary>
            PhysicalDnsHostname,
            /// <summary>The physical DNS domain name.</summary>
            PhysicalDnsDomain,
            /// <summary>The physical fully qualified DNS name.</summary>
            PhysicalDnsFullyQualified,
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SYSTEM_INFO
        {
            public short wProcessorArchitecture;
            public short wReserved;
            public int dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public IntPtr dwActiveProcessorMask;
            public int dwNumberOfProcessors;
            public int dwProcessorType;
            public int dwAllocationGranularity;
            public short wProcessorLevel;
            public short wProcessorRevision;
        }

        [DllImport("kernel32.dll")]
        private static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll")]
        static extern bool IsWow64Process(IntPtr hProcess, out bool wow);

        /// <summary>
        /// Indicates whether current process is Wow64 (running in a 64 bits kernel).
        /// </summary>
        /// <returns></returns>
        public static bool IsWow64
        {
            get
            {
                try
                {
                    bool isOn64;

                    if (!IsWow64Process(SystemUtilities.GetCurrentProcess(), out isOn64))
                    {
                        return false; // Can't say
                    }

                    return isOn64;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Indicates whether this process is running in 64 bits mode.
        /// </summary>
        /// <returns></returns>
        public static bool Is64BitsProcess
        {
            get
            {
                // The pointer size is 8 only in a 64-bit process.
                return IntPtr.Size == 8;
            }
        }

        /// <summary>
        /// Gets processor architecture of current system, including 64 bits.
        /// </summary>
        public static ProcessorArchitecture ProcessorArchitecture
        {
            get
            {
                // Without the Windows system information the operating system bitness decides.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    return Environment.Is64BitOperatingSystem ? ProcessorArchitecture.Amd64 : ProcessorArchitecture.X86;

                SYSTEM_INFO systemInfo = new SYSTEM_INFO();
                // GetNativeSystemInfo reports the real hardware even from a WOW64 process.
                SystemUtilities.GetNativeSystemInfo(ref systemInfo);

                // wProcessorArchitecture is a short, and the int constants are compile-time values
                // that fit in it, so they work as case labels.
                switch (systemInfo.wProcessorArchitecture)
                {
                    case PROCESSOR_ARCHITECTURE_IA64:
                        {
                            return ProcessorArchitecture.IA64;
                        }
                    case PROCESSOR_ARCHITECTURE_INTEL:
                        {
                            return ProcessorArchitecture.X86;
                        }
                    case PROCESSOR_ARCHITECTURE_AMD64:
                        {
                            return ProcessorArchitecture.Amd64;
                        }
                    default:
                        {
                            return ProcessorArchitecture.None; // unknown
                        }
                }
            }
        }

        /// <summary>
        /// Gets the path to bin directory of program files (x86), for the current system and OS bitness.
        /// </summary>
        public static string X86ProgramFiles
        {
            get
            {
                // A 64-bit process sees the 32-bit folder under ProgramFiles(x86). A 32-bit
                // process gets ProgramFiles, which such a process resolves to the 32-bit folder.
                if (8 == IntPtr.Size)
                {
                    return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                }
                else
                {
                    return Environment.GetEnvironmentVariable("ProgramFiles");
                }
            }
        }

        /// <summary>
        /// Searches for an ASCII string in the haystack, performs case insensitive search
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="asciiString"></param>
        /// <returns></returns>
        static bool SearchCaseInsensitive(byte[] bytes, string asciiString)
        {
            // A null or empty haystack never matches, so a missing registry value gives no false
            // hit.
            if (bytes == null || bytes.Length == 0)
            {
                return false;
            }

            byte[] b = Encoding.ASCII.GetBytes(asciiString);

            if (b.Length > bytes.Length)
            {
                return false;
            }

            // The inclusive bound leaves room for a match ending at the last byte; for example, a
            // 10-byte haystack with a 3-byte needle tests starting positions 0 through 7.
            for (int i = 0; i <= bytes.Length - b.Length; i++)
            {
                bool match = true;

                // Test substring

                for (int j = 0; j < b.Length; j++)
                {
                    // Each byte is widened to a char, so only ASCII letters fold case; bytes of
                    // 128 and above compare exactly.
                    char oByte = (char)bytes[i + j];
                    char sByte = (char)b[j];

                    if (char.ToLowerInvariant(oByte) != char.ToLowerInvariant(sByte))
                    {
                        match = false;
                        break;
                    }

                }

                if (match)
                {
                    return true;
                }
            }

            return false;
        }

        #region Dpi Settings

        /// <summary>
        /// Gets the current DPI settings.
        /// </summary>
        /// <returns></returns>
        public static SizeF GetDpiSettings()
        {
            try
            {
                // A zero handle gives a screen-wide Graphics object.
                using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) // Use null
                {
                    return new SizeF(g.DpiX, g.DpiY);
                }
            }
            catch
            {
                // On failure the result is 0 by 0, and callers must not divide by it.
                return default(SizeF);
            }
        }

        #endregion // Dpi Settings

        /// <summary>
        /// Gets a value indicating whether current windows version is seven or above.
        /// </summary>
        static bool IsWindows7OrAbove
        {
            get
            {
                OperatingSystem os = Environment.OSVersion;

                // Version 6.1 and above passes, while 6.0 does not.
                return os.Platform == PlatformID.Win32NT
                       &&
                       (
                            (os.Version.Major == 6 && os.Version.Minor >= 1)
                            ||
                            os.Version.Major > 6
                       );
            }
        }

        /// <summary>
        /// Gets the time elapsed since startup, in a timespan object.
        /// </summary>
        public static TimeSpan TimeSinceStartup
        {
            get
            {
                if (!IsWindows7OrAbove)
                {
                    // Environment.TickCount wraps after about 24.9 days, so this fallback can
                    // return a negative span.
                    return TimeSpan.FromMilliseconds(Environment.TickCount);
                }

                ulong val;

                if (!SystemUtilities.QueryUnbiasedInterruptTime(out val))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // The interrupt time is in 100 ns units, the same unit as TimeSpan ticks, so no
                // scaling is needed.
                return TimeSpan.FromTicks((long)val);
            }
        }

        /// <summary>
        /// Gets the kernel tick count, starting 0 at system startup.
        /// </summary>
        public static int TickCount
        {
            get
            {
                if (!IsWindows7OrAbove)
                {
                    return Environment.TickCount;
                }

                ulong val;

                if (!SystemUtilities.QueryUnbiasedInterruptTime(out val))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                // Dividing by 10,000 turns 100 ns units into milliseconds. The cast through uint
                // wraps the result like Environment.TickCount; for example, 2^31 ms comes out as
                // int.MinValue.
                return (int)(uint)(val / 10000);
            }
        }

        /// <summary>
        /// Retrieves a NetBIOS or DNS name associated with the local computer.
        /// </summary>
        /// <param name="format">The requested name format</param>
        /// <returns>The name of the local computer in case of a success, otherwise null</returns>
        public static string GetComputerName(ComputerNameFormat format)
        {
            return GetComputerName(format, false);
        }

        /// <summary>
        /// Retrieves a NetBIOS or DNS name associated with the local computer.
        /// </summary>
        /// <param name="format">The requested name format</param>
        /// <param name="throwOnError">Whether we should throw a Win32Exception if we can't retrieve the computer name</param>
        /// <returns>The name of the local computer in case of a success, otherwise null</returns>
        public static string GetComputerName(ComputerNameFormat format, bool throwOnError)
        {
            int bufferSize = 0;
            int errorCode = 0;

            // WARNING: On Win2K and XP buffer size doesn't include the null terminated char, but it does on Vista...

            GetComputerNameEx(format, null, ref bufferSize);
            // Error 234 is the expected "more data" reply to a size probe. Any other result,
            // success included, means the name cannot be read this way.
            errorCode = Marshal.GetLastWin32Error();

            // bufferSize now holds the required length, which is used to size the builder.
            if (errorCode != 234) // buffer's too small
            {
                if (throwOnError)
                {
                    throw new Win32Exception(errorCode);
                }

                return null;
            }

            StringBuilder res = new StringBuilder(bufferSize);

            if (!GetComputerNameEx(format, res, ref bufferSize))
            {
                if (throwOnError)
                {
                    // This rethrows the probe's error code, not the code from the second call.
                    throw new Win32Exception(errorCode);
                }

                return null;
            }

            return res.ToString();
        }

        /// <summary>
        /// Attempts to detect if this application is being run from a virtual machine.
        /// </summary>
        /// <returns>
        /// null if this app isn't run from a VM, otherwise an user-friendly string value corresponding to the name of the virtualization software used.
        /// </returns>
        public static string GetVirtualMachineInformation()
        {
            try
            {
                using (RegistryKey vmKey = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\services\\mssmbios\\Data", false))
                {
                    if (vmKey != null)
                    {
                        byte[] smBios = (byte[])vmKey.GetValue("SMBiosData");

                        // The SMBiosData key stores information about the System Management Bios in binary format.
                        // There are no public strucures for this in .NET, however we can still look for relevant strings
                        // Reference: http://msdn.microsoft.com/en-us/library/windows/desktop/hh448449(v=vs.85).aspx

                        if (SearchCaseInsensitive(smBios, "Microsoft Corporation - Virtual Machine"))
                        {
                            return "Hyper-V";
                        }

                        // Any remaining Microsoft mention is reported as Virtual PC.
                        if (SearchCaseInsensitive(smBios, "Microsoft")) // This was probably caused by Microsoft Hyper-V weirdness, but its still a VM.
                        {
                            return "Virtual PC";
                        }

                        if (SearchCaseInsensitive(smBios, "VMWare"))
                        {
                            return "VMWare";
                        }

                        if (SearchCaseInsensitive(smBios, "VBox"))
                        {
                            return "Virtual Box";
                        }

                        if (SearchCaseInsensitive(smBios, "Bochs"))
                        {
                            return "Bochs";
                        }

                        if (SearchCaseInsensitive(smBios, "QEMU"))
                        {
                            return "QEMU";
                        }

                        if (SearchCaseInsensitive(smBios, "Plex86"))
                        {
                            return "Plex86";
                        }

                        if (SearchCaseInsensitive(smBios, "Parallels"))
                        {
                            return "Parallels";
                        }

                        if (SearchCaseInsensitive(smBios, "Xen"))
                        {
                            return "Xen";
                        }

                        if (SearchCaseInsensitive(smBios, "Virtual"))
                        {
                            return "Generic Virtual Machine";
                        }
                    }
                }
            }
            catch
            {
            }

            // Registry or access failures also end here, so null means either not detected or
            // could not check.
            return null;
        }
    }
}
