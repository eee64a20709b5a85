using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Security utilities.
    /// </summary>
    public static class SecurityUtilities
    {
        private const int LOGON32_PROVIDER_DEFAULT = 0;
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private static Dictionary<string, bool> _repeatable = new Dictionary<string, bool>();

        private sealed class SafeTokenHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            [DllImport("kernel32.dll")]
            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
            [SuppressUnmanagedCodeSecurity]
            private static extern bool CloseHandle(IntPtr handle);

            private SafeTokenHandle() : base(true) { }

            protected override bool ReleaseHandle()
            {
                return CloseHandle(this.handle);
            }
        }


        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, out SafeTokenHandle phToken);

        /// <summary>
        /// Logons the user.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="domainName">Name of the domain.</param>
        /// <param name="password">The password.</param>
        public static SafeHandleZeroOrMinusOneIsInvalid LogonUser(string userName, string domainName, string password)
        {
            SafeTokenHandle safeTokenHandle;
            // An empty domain is passed as null rather than as an empty string. The logon is
            // interactive with the default provider, and any failure surfaces as a Win32Exception
            // carrying the last error.
            if (!LogonUser(userName, string.IsNullOrEmpty(domainName) ? null : domainName, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out safeTokenHandle))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            return safeTokenHandle;
        }

#pragma warning disable 1591

        public delegate void DoCallback();

#pragma warning restore 1591

        /// <summary>
        /// Impersonates and do specified action.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="domainName">Name of the domain.</param>
        /// <param name="password">The password.</param>
        /// <param name="action">The action.</param>
        /// <exception cref="System.ArgumentNullException">
        /// userName
        /// or
        /// password
        /// or
        /// action
        /// </exception>
        public static void ImpersonateAndDo(string userName, string domainName, string password, DoCallback action)
        {
            if (userName == null)
                throw new ArgumentNullException("userName");
            if (password == null)
                throw new ArgumentNullException("password");
            if (action == null)
                throw new ArgumentNullException("action");

            SafeHandleZeroOrMinusOneIsInvalid safeHandle = LogonUser(userName, domainName, password);

            // The token handle is disposed only after the inner using block ends. This means
            // impersonation is undone before the token is closed, even when the action throws.
            using (safeHandle)
            {
                using (WindowsIdentity.Impersonate(safeHandle.DangerousGetHandle()))
                {
                    action();
                }
            }
        }

        internal static object SyncObject
        {
            get
            {
                // Two threads may both create an object here. CompareExchange keeps only the first
                // one, so every caller locks on the same instance.
                if (_syncObject == null)
                {
                    Object o = new Object();
                    Interlocked.CompareExchange(ref _syncObject, o, null);
                }
                return _syncObject;
            }
        }

        private static object _syncObject;

        /// <summary>
        /// Determines whether the specified hash algorithm is repeatable.
        /// </summary>
        /// <param name="hashAlgorithmType">An hash algorithm type.</param>
        public static bool IsRepeatableHashAlgorithm(string hashAlgorithmType)
        {
            if (hashAlgorithmType == null)
                throw new ArgumentNullException("hashAlgorithmType");

            bool repeatable;
            lock (SyncObject)
            {
                // The result is cached per algorithm name, and the name comparison is
                // case-sensitive. Each distinct spelling is therefore tested once and kept for the
                // life of the process.
                if (!_repeatable.TryGetValue(hashAlgorithmType, out repeatable))
                {
                    // Hashing the same random bytes with two separate instances shows whether the
                    // output depends on per-instance state. A keyed algorithm that generates its
                    // own random key gives different results here and is reported as not
                    // repeatable.
                    Guid guid = Guid.NewGuid();

                    HashAlgorithm algorithm1;
                    try
                    {
                        algorithm1 = HashAlgorithm.Create(hashAlgorithmType);
                        if (algorithm1 == null)
                            throw new ArgumentException("Invalid hash algorithm '" + hashAlgorithmType + "'.", "hashAlgorithmType");
                    }
                    catch (Exception exception)
                    {
                        throw new ArgumentException("Invalid hash algorithm '" + hashAlgorithmType + "'.", "hashAlgorithmType", exception);
                    }

                    // Only the first instance is checked for a valid name, because the same name
                    // is expected to create the second instance as well.
                    HashAlgorithm algorithm2 = HashAlgorithm.Create(hashAlgorithmType);

                    repeatable = ConvertUtilities.IsSame(algorithm1.ComputeHash(guid.ToByteArray()), algorithm2.ComputeHash(guid.ToByteArray()));

                    _repeatable.Add(hashAlgorithmType, repeatable);
                }
            }

            return repeatable;
        }

        /// <summary>
        /// Protects the string using Crypt32 API.
        /// </summary>
        public static string ProtectData(string plainText, bool localMachine)
        {
            if (plainText == null)
                throw new ArgumentNullException("plainText");

            // The text is encoded as UTF-8 before protection and returned as Base64, and
            // UnprotectData reverses both steps in the opposite order.
            return Convert.ToBase64String(ProtectData(Encoding.UTF8.GetBytes(plainText), localMachine));
        }

        /// <summary>
        /// Unprotects the string using Crypt32 API.
        /// </summary>
        public static string UnprotectData(string cipherText, bool localMachine)
        {
            if (cipherText == null)
                throw new ArgumentNullException("cipherText");

            // Any failure returns null instead of throwing. That includes input that is not
            // Base64, a blob from another user or machine, or a wrong scope.
            try
            {
                byte[] data = UnprotectData(Convert.FromBase64String(cipherText), localMachine);
                if (data == null)
                    return null;
                return Encoding.UTF8.GetString(data);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>The CryptProtectData function performs encryption on the data in a DATA_BLOB structure.
        /// Typically, only a user with the same logon credential as the user who encrypted the data can 
        /// decrypt the data. In addition, the encryption and decryption operations usually must be done 
        /// on the same computer.</summary>
        /// <param name="plainText">Clear text data to be encrypted.</param>
        /// <returns>Returns a byte array containing encrypted data</returns>
        public static byte[] ProtectData(byte[] plainText, bool localMachine)
        {
            if (plainText == null)
                return null;

            // The data can only be unprotected with the same scope. CurrentUser ties it to this
            // user, and LocalMachine lets any account on this computer unprotect it.
            return ProtectedData.Protect(plainText, null, localMachine ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser);
        }

        /// <summary>The CryptUnprotectData function decrypts data that was previously encrypted by the 
        /// CryptProtectData function.</summary>
        /// <param name="cipherText">Encrypted data to be decrypted.</param>
        /// <returns>Decrypted data.</returns>
        public static byte[] UnprotectData(byte[] cipherText, bool localMachine)
        {
            if (cipherText == null)
                return null;

            return ProtectedData.Unprotect(cipherText, null, localMachine ? DataProtectionScope.LocalMachine : DataProtectionScope.CurrentUser);
        }

        /// <summary>
        /// Defines the data blob structure.
        /// </summary>
        private struct DATA_BLOB
        {
            /// <summary>
            /// The size of the <see cref="pbData" /> buffer, in bytes.
            /// </summary>
            public int cbData;
            /// <summary>
            /// A pointer to a buffer that contains the data.
            /// </summary>
            public IntPtr pbData;
        }

        /// <summary>
        /// Encrypts the specified secure string using the Crypt32 API.
        /// </summary>
        /// <param name="text">The secure string.</param>
        /// <param name="scope">The scope.</param>
        /// <returns>Encrypted array or null.</returns>
        public static byte[] Encrypt(SecureString text, DataProtectionScope scope)
        {
            if (text == null)
                return null;

            DATA_BLOB output;
            output = new DATA_BLOB();

            IntPtr bstr = Marshal.SecureStringToBSTR(text);

            bool returnCode = false;

            try
            {
                DATA_BLOB inData;
                inData = new DATA_BLOB();
                // A BSTR holds UTF-16 characters, so the byte count is twice the length without
                // the terminator. For example, 5 characters give 10 bytes.
                inData.cbData = text.Length * 2;
                inData.pbData = bstr;

                // Flag 1 forbids any prompt, and flag 4 is added for machine scope, matching the
                // constants declared below.
                returnCode = CryptProtectData(ref inData, null, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, (scope == DataProtectionScope.LocalMachine) ? (1 | 4) : 1, ref output);
            }
            finally
            {
                // The unmanaged copy of the secret is zeroed before it is freed, even when the
                // call throws.
                Marshal.ZeroFreeBSTR(bstr);
            }

            // Failure gives null rather than an exception, so callers must check the result.
            if (!returnCode)
                return null;

            try
            {
                byte[] bytes = new byte[output.cbData];
                Marshal.Copy(output.pbData, bytes, 0, output.cbData);
                return bytes;
            }
            finally
            {
                // The protected buffer is wiped before release after it has been copied to managed
                // memory.
                RtlZeroMemory(output.pbData, new IntPtr(output.cbData));
                Marshal.FreeHGlobal(output.pbData);
            }
        }

        /// <summary>
        /// Decrypts the specified encrypted buffer using the Crypt32 API.
        /// </summary>
        /// <param name="data">The data (encrypted byte array).</param>
        /// <param name="scope">The scope.</param>
        /// <returns>Secure string.</returns>
        public static SecureString Decrypt(byte[] data, DataProtectionScope scope)
        {
            if (data == null)
                return null;

            DATA_BLOB output;
            output = new DATA_BLOB();

            DATA_BLOB input;
            input = new DATA_BLOB();

            input.cbData = data.Length;
            input.pbData = Marshal.AllocHGlobal(data.Length);

            try
            {
                Marshal.Copy(data, 0, input.pbData, input.cbData);

                if (!CryptUnprotectData(ref input, null, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, scope == DataProtectionScope.LocalMachine ? (1 | 4) : 1, ref output))
                    return null;
            }
            finally
            {
                Marshal.FreeHGlobal(input.pbData);
            }

            SecureString result = new SecureString();

            try
            {
                // read all 16-bit characters and build a SecureString out of them
                IntPtr characters = output.pbData;
                // Each character takes two bytes. For example, 10 output bytes give 5 characters,
                // and an odd trailing byte would be ignored.
                for (int i = 0; i < output.cbData / 2; i++)
                {
                    result.AppendChar((char)Marshal.ReadInt16(characters));
                    characters = new IntPtr(characters.ToInt64() + 2);
                }

                return result;
            }
            finally
            {
                // The decrypted plaintext is wiped from unmanaged memory whether or not building
                // the SecureString succeeds.
                RtlZeroMemory(output.pbData, new IntPtr(output.cbData));
                Marshal.FreeHGlobal(output.pbData);
            }
        }

        [DllImport("Crypt32.dll", EntryPoint = "CryptProtectData", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool CryptProtectData(ref DATA_BLOB pDataIn, string szDataDescr, IntPtr pOptionalEntropy, IntPtr pvReserved, IntPtr pPromptStruct, int dwFlags, ref DATA_BLOB pDataOut);

        [DllImport("Crypt32.dll", EntryPoint = "CryptUnprotectData", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool CryptUnprotectData(ref DATA_BLOB pDataIn, string szDataDescr, IntPtr pOptionalEntropy, IntPtr pvReserved, IntPtr pPromptStruct, int dwFlags, ref DATA_BLOB pDataOut);

        private const int CRYPTPROTECT_UI_FORBIDDEN = 1;
        private const int CRYPTPROTECT_LOCAL_MACHINE = 4;

        [DllImport("kernel32.dll", EntryPoint = "RtlZeroMemory")]
        private static extern void RtlZeroMemory(IntPtr address, IntPtr length);

        [DllImport("kernel32.dll", EntryPoint = "LocalFree", SetLastError = true)]
        private static extern IntPtr LocalFree(IntPtr handle);

        /// <summary>
        /// Returns the secure string as insecure text.
        /// </summary>
        /// <param name="text">Secure text.</param>
        public static string ToInsecureString(SecureString text)
        {
            if (text == null)
                return null;
            IntPtr ptr = Marshal.SecureStringToBSTR(text);
            // The returned string is an ordinary managed copy of the secret. Only the temporary
            // BSTR is zeroed.
            string result = Marshal.PtrToStringBSTR(ptr);
            Marshal.ZeroFreeBSTR(ptr);
            return result;
        }

        /// <summary>
        /// Returns the text as a secure string.
        /// </summary>
        /// <param name="text">Insecure text.</param>
        public static SecureString ToSecureString(string text)
        {
            if (text == null)
                return null;
            SecureString secureString = new SecureString();
            // Characters are appended one at a time so that the result never holds the text in a
            // managed buffer of its own.
            foreach (var c in text)
            {
                secureString.AppendChar(c);
            }
            return secureString;
        }
    }
}
