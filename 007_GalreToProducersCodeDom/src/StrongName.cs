/*
 * Wraps the unmanaged strong-name functions exported by mscoree.dll. It reads a public key or
 * public key token from an assembly file, or creates a new key pair, writes it to disk and returns
 * its token. Each method calls the native functions, copies the result from unmanaged memory into
 * a managed byte array, and releases the native buffers it received through StrongNameFreeBuffer.
 * Failures become a Win32Exception built from the code StrongNameErrorInfo reports. The two read
 * methods instead return null when that code's upper 16 bits are 0x8013.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Provides native helpers for strong name assemblies.
    /// </summary>
    public sealed class StrongName
    {
        #region Native Methods

        /// <summary>
        /// Returns the HRESULT of the last failed strong-name call; each failure path below either
        /// inspects it or passes it to Win32Exception.
        /// </summary>
        [DllImport("mscoree.dll", SetLastError = true)]
        private static extern int StrongNameErrorInfo();

        /// <summary>
        /// Releases buffers allocated by the other native functions; each non-zero pointer received
        /// from them is passed here once.
        /// </summary>
        [DllImport("mscoree.dll", SetLastError = true)]
        private static extern void StrongNameFreeBuffer(IntPtr pbMemory);

        [DllImport("mscoree.dll", SetLastError = true)]
        private static extern bool StrongNameKeyGen([MarshalAs(UnmanagedType.LPWStr)] string wszKeyContainer, int dwFlags, out IntPtr ppbKeyBlob, out int pcbKeyBlob);

        [DllImport("mscoree.dll", SetLastError = true)]
        private static extern bool StrongNameGetPublicKey([MarshalAs(UnmanagedType.LPWStr)] string wszKeyContainer, IntPtr pbKeyBlob, int cbKeyBlob, out IntPtr ppbPublicKeyBlob, out int pcbPublicKeyBlob);

        [DllImport("mscoree.dll", SetLastError = true)]
        private static extern bool StrongNameTokenFromPublicKey(IntPtr pbPublicKeyBlob, int cbPublicKeyBlob, out IntPtr token, out int pcbStrongNameToken);

        /// <summary>
        /// Out parameters by position are: token pointer, token length, public key pointer, public
        /// key length. The read methods bind them to locals whose names do not follow these
        /// positions, so read those calls by position.
        /// </summary>
        [DllImport("mscoree.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool StrongNameTokenFromAssemblyEx(string wszFilePath, out IntPtr ppbStrongNameToken, out int pcbStrongNameToken, out IntPtr ppbPublicKeyBlob, out int pcbPublicKeyBlob);

        #endregion

        /// <summary>
        /// Private so the type cannot be instantiated; all its members are static.
        /// </summary>
        private StrongName()
        {
        }

        /// <summary>
        /// Gets an assembly's public key.
        /// </summary>
        /// <param name="filePath">Path to an assembly.</param>
        /// <returns>The public key, or null if it not strong named.</returns>
        public static byte[] GetPublicKey(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            IntPtr pbPublicKeyBlob;
            int cbStrongNameToken;
            IntPtr pbStrongNameToken;
            int pcbPublicKeyBlob;

            // By position, pbPublicKeyBlob receives the public key and cbStrongNameToken its
            // length, while the first two out arguments receive the token.
            if (!StrongNameTokenFromAssemblyEx(filePath, out pbStrongNameToken, out pcbPublicKeyBlob, out pbPublicKeyBlob, out cbStrongNameToken))
            {
                int hr = StrongNameErrorInfo();
                // The arithmetic shift and mask keep the upper 16 bits. For hr 0x80131044 the
                // result is 0x8013, so the method returns null instead of throwing.
                int facility = (hr >> 16) & 0xFFFF;
                if (facility != 0x8013) // see winerror.h
                {
                    throw new Win32Exception(hr);
                }

                return null;
            }

            byte[] result = new byte[cbStrongNameToken];
            Marshal.Copy(pbPublicKeyBlob, result, 0, cbStrongNameToken);

            // Both buffers are freed only after the copy, because the copy reads from the native
            // key buffer.
            if (pbStrongNameToken != IntPtr.Zero)
            {
                StrongNameFreeBuffer(pbStrongNameToken);
            }

            if (pbPublicKeyBlob != IntPtr.Zero)
            {
                StrongNameFreeBuffer(pbPublicKeyBlob);
            }

            return result;
        }

        /// <summary>
        /// Gets an assembly's public key token.
        /// </summary>
        /// <param name="filePath">Path to an assembly.</param>
        /// <returns>The public key token, or null if it not strong named.</returns>
        public static byte[] GetPublicKeyToken(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            IntPtr pbPublicKeyBlob;
            int cbStrongNameToken;
            IntPtr pcbStrongNameToken;
            int pbPublicKeyBlob2;

            // Here the first two out arguments carry the token: pcbStrongNameToken points at it
            // and pbPublicKeyBlob2 holds its length. The public key buffer is received only so it
            // can be freed.
            if (!StrongNameTokenFromAssemblyEx(filePath, out pcbStrongNameToken, out pbPublicKeyBlob2, out pbPublicKeyBlob, out cbStrongNameToken))
            {
                int intPtrErrorInfo = StrongNameErrorInfo();
                // Same rule as in GetPublicKey: upper 16 bits of 0x8013 yield null, and any other
                // failed HRESULT throws.
                int intPtrErrorInfo2 = (intPtrErrorInfo >> 16) & 0xFFFF;
                if (intPtrErrorInfo2 != 0x8013) // see winerror.h
                {
                    throw new Win32Exception(intPtrErrorInfo);
                }

                return null;
            }

            byte[] result = new byte[pbPublicKeyBlob2];
            Marshal.Copy(pcbStrongNameToken, result, 0, pbPublicKeyBlob2);

            if (pcbStrongNameToken != IntPtr.Zero)
            {
                StrongNameFreeBuffer(pcbStrongNameToken);
            }

            if (pbPublicKeyBlob != IntPtr.Zero)
            {
                StrongNameFreeBuffer(pbPublicKeyBlob);
            }

            return result;
        }

        /// <summary>
        /// Generates a strong name key file (.snk).
        /// </summary>
        /// <param name="filePath">File path.</param>
        /// <returns>The generated strong name key.</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.String.ToLower()")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "System.ComponentModel.Win32Exception.#ctor(System.Int32)")]
        public static byte[] GenerateFile(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            // Starting each pointer at IntPtr.Zero lets the finally block free only the buffers
            // that a native call actually filled, whichever step fails.
            IntPtr snk = IntPtr.Zero;
            IntPtr publicKey = IntPtr.Zero;
            IntPtr token = IntPtr.Zero;

            try
            {
                int publicKeyLength;
                // A null container with zero flags yields a new key pair blob in snk. The out
                // length is the size of that whole blob, and that blob is what gets written to the
                // file.
                if (!StrongNameKeyGen(null, 0, out snk, out publicKeyLength))
                {
                    throw new Win32Exception(StrongNameErrorInfo());
                }

                int tokenLength;
                // Extracts the public key from the blob; tokenLength receives the public key's
                // length and is passed on as that length.
                if (!StrongNameGetPublicKey(null, snk, publicKeyLength, out publicKey, out tokenLength))
                {
                    throw new Win32Exception(StrongNameErrorInfo());
                }

                int length;
                // The token derived from the public key is the value returned to the caller.
                if (!StrongNameTokenFromPublicKey(publicKey, tokenLength, out token, out length))
                {
                    throw new Win32Exception(StrongNameErrorInfo());
                }

                byte[] buffer = new byte[length];
                Marshal.Copy(token, buffer, 0, length);

                byte[] keyBuffer = new byte[publicKeyLength];
                Marshal.Copy(snk, keyBuffer, 0, publicKeyLength);

                // FileMode.Create replaces any existing file at filePath with the key pair blob.
                using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    stream.Write(keyBuffer, 0, keyBuffer.Length);
                }

                // The token was already copied into a managed array, so freeing its native buffer
                // in the finally block does not affect the returned value.
                return buffer;
            }
            finally
            {
                // Frees in reverse order of allocation; this runs on success and after any
                // exception above.
                if (token != IntPtr.Zero)
                {
                    StrongNameFreeBuffer(token);
                }

                if (publicKey != IntPtr.Zero)
                {
                    StrongNameFreeBuffer(publicKey);
                }

                if (snk != IntPtr.Zero)
                {
                    StrongNameFreeBuffer(snk);
                }
            }
        }
    }
}
