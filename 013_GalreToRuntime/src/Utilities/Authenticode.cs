using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Provides methods for working with Authenticode, such as signing assemblies and checking signatures.
    /// </summary>
    public static class Authenticode
    {
        /// <summary>
        /// Uses the SHA-1 algorithm in conjunction with the RSA algorithm to encrypt the signature.
        /// </summary>
        public const int Sha1AlgorithmId = 0x00008004;

        /// <summary>
        /// Uses the SHA-256 algorithm in conjunction with the RSA algorithm to encrypt the signature.
        /// </summary>
        public const int Sha256AlgorithmId = 0x0000800c;

        /// <summary>
        /// Uses the SHA-384 algorithm in conjunction with the RSA algorithm to encrypt the signature.
        /// </summary>
        public const int Sha384AlgorithmId = 0x0000800d;

        /// <summary>
        /// Uses the SHA-512 algorithm in conjunction with the RSA algorithm to encrypt the signature.
        /// </summary>
        public const int Sha512AlgorithmId = 0x0000800e;

        /// <summary>
        /// WinVerifyTrust takes this value as its window handle; with the UI choice set to none, no
        /// dialog is shown.
        /// </summary>
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
        /// <summary>
        /// Action identifier passed to WinVerifyTrust; it selects the generic Authenticode
        /// verification policy.
        /// </summary>
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");

        [Flags]
        private enum CertEncoding
        {
            /// <summary>
            /// Encoding flags are ORed together, so CertCreateCertificateContext gets both the
            /// X.509 and PKCS #7 ASN.1 encodings.
            /// </summary>
            X509_ASN_ENCODING = 0x00000001,
            X509_NDR_ENCODING = 0x00000002,
            PKCS_7_ASN_ENCODING = 0x00010000,
            PKCS_7_NDR_ENCODING = 0x00020000,
        }

        /// <summary>
        /// Returns IntPtr.Zero on failure, and SetLastError lets the caller read the Win32 error.
        /// The context it returns is never released in this class.
        /// </summary>
        [DllImport("crypt32.dll", SetLastError = true)]
        private static extern IntPtr CertCreateCertificateContext(
            CertEncoding dwCertEncodingType,
            [In] byte[] pbCertEncoded,
            int cbCertEncoded);

        /// <summary>
        /// Tells SignerSign that the private key lives in a named key container, so
        /// pwszKeyContainer must be set.
        /// </summary>
        private const int PVK_TYPE_KEYCONTAINER = 2;

        // Constants for the SIGNER_SUBJECT_INFO structure.
        private const int SIGNER_SUBJECT_FILE = 0x00000001;

        // Constants for the SIGNER_CERT structure.
        private const int SIGNER_CERT_POLICY_CHAIN = 0x00000002;
        /// <summary>
        /// Shares the value 2 with SIGNER_CERT_POLICY_CHAIN, but the two belong to different
        /// fields: this one goes in SIGNER_CERT.dwCertChoice, the other in
        /// SIGNER_CERT_STORE_INFO.dwCertPolicy.
        /// </summary>
        private const int SIGNER_CERT_STORE = 0x00000002;

        // Constants for the SIGNER_SIGNATURE_INFO structure.
        private const int SIGNER_AUTHCODE_ATTR = 0x00000001;

        /// <summary>
        /// Unicode so the two name strings marshal as LPCWSTR. The layout must match the native
        /// structure field for field, because cbSize is computed from it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SIGNER_ATTR_AUTHCODE
        {
            public int cbSize; // DWORD
            public bool fCommercial; // BOOL 
            public bool fIndividual; // BOOL  
            public string pwszName; // LPCWSTR
            public string pwszInfo; // LPCWSTR
        }

        /// <summary>
        /// Holds only integers and pointers, so the default sequential layout matches native;
        /// pCertStoreInfo points to a SIGNER_CERT_STORE_INFO in unmanaged memory.
        /// </summary>
        private struct SIGNER_CERT
        {
            public int cbSize; // DWORD 
            public int dwCertChoice; // DWORD 
            public IntPtr pCertStoreInfo; // LPVOID 
            public IntPtr hwnd; // HWND 
        }

        /// <summary>
        /// hCertStore is left as zero, so no extra store is given to the signer.
        /// </summary>
        private struct SIGNER_CERT_STORE_INFO
        {
            public int cbSize; // DWORD
            public IntPtr pSigningCert; // PCCERT_CONTEXT 
            public int dwCertPolicy; // DWORD 
            public IntPtr hCertStore; // HCRYPTSTORE 
        }

        /// <summary>
        /// Unicode so the file path marshals as a wide string; hFile stays zero, which lets
        /// SignerSign open the file by name.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SIGNER_FILE_INFO
        {
            public int cbSize; // DWORD 
            public string pwszFileName; // LPCWSTR 
            public IntPtr hFile; // HANDLE 
        }

        /// <summary>
        /// Field order and Unicode strings must match the native layout; the provider name, type
        /// and container name come from the certificate's CSP key.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SIGNER_PROVIDER_INFO
        {
            public int cbSize; // DWORD 
            public string pwszProviderName; // LPCWSTR 
            public int dwProviderType; // DWORD 
            public int dwKeySpec; // DWORD 
            public int dwPvkChoice; // DWORD   
            public string pwszKeyContainer; // LPWSTR    
        }

        /// <summary>
        /// psAuthenticated and psUnauthenticated stay zero, so no extra attributes are added to the
        /// signature.
        /// </summary>
        private struct SIGNER_SIGNATURE_INFO
        {
            public int cbSize; // DWORD 
            public int algidHash; // ALG_ID 
            public int dwAttrChoice; // DWORD 
            public IntPtr pAttrAuthCode; // LPVOID 
            public IntPtr psAuthenticated; // PCRYPT_ATTRIBUTES 
            public IntPtr psUnauthenticated; // PCRYPT_ATTRIBUTES 
        }

        /// <summary>
        /// pdwIndex must point to a writable DWORD, so it is allocated in unmanaged memory and set
        /// to 0 before the call.
        /// </summary>
        private struct SIGNER_SUBJECT_INFO
        {
            public int cbSize; // DWORD 
            public IntPtr pdwIndex; // DWORD * 
            public int dwSubjectChoice; // DWORD 
            public IntPtr pSignerFileInfo; // LPVOID 
        }

        /// <summary>
        /// Field order must match the native WINTRUST_DATA, because cbStruct is taken from this
        /// layout. On 64-bit, every int that comes before an IntPtr is followed by 4 bytes of
        /// padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_DATA
        {
            public int cbStruct; // 4
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public int dwUIChoice; // 4 bytes (plus 4 padding)            
            public int fdwRevocationChecks;
            public int dwUnionChoice; // 4 bytes (plus 4 padding)
            /// <summary>
            /// Points to a WINTRUST_FILE_INFO in unmanaged memory, as selected by dwUnionChoice =
            /// WTD_CHOICE_FILE.
            /// </summary>
            public IntPtr pFile;
            /// <summary>
            /// Left at 0, so no verification state is kept and no close call is needed afterwards.
            /// </summary>
            public int dwStateAction; // 4 bytes (plus 4 padding)
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public int dwProvFlags; // 4 bytes (plus 4 padding)
            public int dwUIContext; // 4 bytes (plus 4 padding)
            public IntPtr pSignatureSettings;
        }

        /// <summary>
        /// With CharSet.Unicode, LPTStr marshals the path as a wide string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WINTRUST_FILE_INFO
        {
            public int cbStruct; // 4
            [MarshalAs(UnmanagedType.LPTStr)]
            public string pcwszFilePath; // 4 + 4
            public IntPtr hFile;
            /// <summary>
            /// Left as zero, so WinVerifyTrust picks the subject type from the file itself.
            /// </summary>
            public IntPtr pgKnownSubject; // 4
        }

        private const int WTD_UI_NONE = 2;
        /// <summary>
        /// Revocation is not checked, so a revoked certificate can still pass IsSigned.
        /// </summary>
        private const int WTD_REVOKE_NONE = 0x00000000;
        private const int WTD_CHOICE_FILE = 1;

        /// <summary>
        /// Returns an HRESULT, where 0 means success; callers wrap any other value in a
        /// Win32Exception.
        /// </summary>
        [DllImport("mssign32.dll", CharSet = CharSet.Unicode)]
        private static extern int SignerSign(
            ref SIGNER_SUBJECT_INFO pSubjectInfo,
            ref SIGNER_CERT pSignerCert,
            ref SIGNER_SIGNATURE_INFO pSignatureInfo,
            ref SIGNER_PROVIDER_INFO pProviderInfo,
            string pwszHttpTimeStamp,
            IntPtr psRequest,
            IntPtr pSipData);

        [DllImport("mssign32.dll", CharSet = CharSet.Unicode)]
        private static extern int SignerTimeStamp(
            ref SIGNER_SUBJECT_INFO pSubjectInfo,
            string pwszHttpTimeStamp,
            IntPtr psRequest,
            IntPtr pSipData);

        /// <summary>
        /// Returns 0 only when the file's signature checks out under the given action.
        /// </summary>
        [DllImport("wintrust.dll")]
        private static extern int WinVerifyTrust(
            IntPtr hwnd,
            [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID,
            ref WINTRUST_DATA pWVTData);

        /// <summary>
        /// Finds a suitable certificate (the first certificate that can be used for Authenticode) in the 'current user \ Personal' store.
        /// </summary>
        /// <returns>A certificate that can be used for Authenticode.</returns>
        public static X509Certificate2 FindSuitableCertificate()
        {
            // Passing a null thumbprint selects the first certificate in the store that passes
            // CanSignCode.
            return FindSuitableCertificate(StoreName.My, StoreLocation.CurrentUser, null);
        }

        private static string RemoveWhitespaces(string text)
        {
            // Null passes straight through, so callers can tell "no thumbprint" apart from an
            // empty one.
            if (text == null)
            {
                return null;
            }

            var builder = new System.Text.StringBuilder();

            foreach (char c in text)
            {
                if (!char.IsWhiteSpace(c))
                {
                    builder.Append(c);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Finds a suitable certificate (the first certificate that can be used for Authenticode) in the specified store, from a location and by thumb print.
        /// </summary>
        /// <param name="storeName">A value that specifies the name of the X509 certificate store to open.</param>
        /// <param name="storeLocation">A value that specifies the location of the X509 certificate store.</param>
        /// <param name="thumbPrint">Certificate thumbprint or null to use the first suitable certificate.</param>
        /// <returns>A certificate that can be used for Authenticode.</returns>
        public static X509Certificate2 FindSuitableCertificate(StoreName storeName, StoreLocation storeLocation, string thumbPrint)
        {
            // Thumbprints copied from certificate dialogs can carry spaces or line breaks.
            // Stripping them and upper-casing gives the bare hex form that the thumbprint search
            // matches against.
            if (thumbPrint != null)
            {
                // sometimes, the thumbprint might have a couple new lines
                thumbPrint = RemoveWhitespaces(thumbPrint).ToUpperInvariant();
            }

            X509Certificate2 result = null;

            X509Store store = new X509Store(storeName, storeLocation);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // A thumbprint that is empty or all whitespace becomes empty here, so it falls
                // back to searching for the first suitable certificate.
                if (string.IsNullOrEmpty(thumbPrint))
                {
                    foreach (X509Certificate2 cert in store.Certificates)
                    {
                        if (CanSignCode(cert))
                        {
                            result = cert;
                            // Store enumeration order decides which certificate is picked when
                            // more than one qualifies.
                            break;
                        }
                    }
                }
                else
                {
                    // validOnly is false, so a thumbprint match is returned even if it is expired
                    // or has no code-signing usage; CanSignCode is not applied on this path.
                    var certificates = store.Certificates.Find(X509FindType.FindByThumbprint, thumbPrint, false);
                    if (certificates.Count == 0)
                    {
                        return null;
                    }

                    result = certificates[0];
                }
            }
            finally
            {
                // Closing the store does not invalidate the certificate objects already taken from
                // it.
                store.Close();
            }
            return result;
        }

        /// <summary>
        /// Signs a file using the Authenticode certificate installed on a windows.
        /// Make sure to call before the certificate has been installed on the windows.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <param name="filePath">The file to sign.</param>
        /// <param name="tsServer">The url of an RFC-3161 compliant timestamping service.</param>
        /// <param name="displayName">The common name for the application to be displayed to users.</param>
        public static void SignFile(X509Certificate2 certificate, string filePath, string tsServer, string displayName)
        {
            // Defaults to SHA-1 and checks that the certificate is suitable for code signing.
            SignFile(certificate, filePath, tsServer, displayName, true);
        }

        /// <summary>
        /// Signs a file using the Authenticode certificate installed on a windows.
        /// Make sure to call before the certificate has been installed on the windows.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <param name="filePath">The file to sign.</param>
        /// <param name="tsServer">The url of an RFC-3161 compliant timestamping service.</param>
        /// <param name="displayName">The common name for the application to be displayed to users.</param>
        /// <param name="checkCertificate">Check if the certificate is suitable for code signing.</param>
        public static void SignFile(X509Certificate2 certificate, string filePath, string tsServer, string displayName, bool checkCertificate)
        {
            // The hash algorithm defaults to SHA-1.
            SignFile(certificate, filePath, tsServer, displayName, Sha1AlgorithmId, checkCertificate);
        }

        /// <summary>
        /// Signs a file using the Authenticode certificate installed on a windows.
        /// Make sure to call before the certificate has been installed on the windows.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <param name="filePath">The file to sign.</param>
        /// <param name="tsServer">The url of an RFC-3161 compliant timestamping service.</param>
        /// <param name="displayName">The common name for the application to be displayed to users.</param>
        /// <param name="hashAlgorithmId">Algorithm that will be used for certificate signing.</param>
        public static void SignFile(X509Certificate2 certificate, string filePath, string tsServer, string displayName, int hashAlgorithmId)
        {
            SignFile(certificate, filePath, tsServer, displayName, hashAlgorithmId, true);
        }

        /// <summary>
        /// Signs a file using the Authenticode certificate installed on a windows.
        /// Make sure to call before the certificate has been installed on the windows.
        /// </summary>
        /// <param name="certificate">The certificate.</param>
        /// <param name="filePath">The file to sign.</param>
        /// <param name="tsServer">The url of an RFC-3161 compliant timestamping service.</param>
        /// <param name="displayName">The common name for the application to be displayed to users.</param>
        /// <param name="hashAlgorithmId">Algorithm that will be used for certificate signing.</param>
        /// <param name="checkCertificate">Check if the certificate is suitable for code signing.</param>
        public static void SignFile(X509Certificate2 certificate, string filePath, string tsServer, string displayName, int hashAlgorithmId, bool checkCertificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }

            // This check runs before the unmanaged allocations, so a rejected certificate leaks
            // nothing.
            if (checkCertificate && !CanSignCode(certificate))
            {
                throw new ArgumentException(null, "certificate");
            }

            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            var rawCertificate = certificate.GetRawCertData();

            // rawCert is a byte[] containing the certificate to attach to the file in DER encoding.
            IntPtr certPointer = CertCreateCertificateContext(CertEncoding.X509_ASN_ENCODING | CertEncoding.PKCS_7_ASN_ENCODING, rawCertificate, rawCertificate.Length);
            // A zero context means the DER bytes could not be parsed; the last Win32 error
            // explains why.
            if (certPointer == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            SIGNER_FILE_INFO fileInfo = new SIGNER_FILE_INFO();
            // The cbSize fields are derived from the managed layouts, so those layouts must stay
            // in step with the native structures.
            fileInfo.cbSize = Marshal.SizeOf(typeof(SIGNER_FILE_INFO));
            // filePath is a string containing the path of the file to sign.
            fileInfo.pwszFileName = filePath;

            SIGNER_SUBJECT_INFO subjectInfo = new SIGNER_SUBJECT_INFO();
            subjectInfo.cbSize = Marshal.SizeOf(typeof(SIGNER_SUBJECT_INFO));
            // This block and the three that follow each allocate unmanaged memory; all four are
            // freed in the finally block after SignerSign.
            subjectInfo.pdwIndex = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int))); // this must get freed, later
            // Index 0 selects the first signature slot of the file.
            Marshal.WriteInt32(subjectInfo.pdwIndex, 0);

            subjectInfo.dwSubjectChoice = SIGNER_SUBJECT_FILE;
            subjectInfo.pSignerFileInfo = Marshal.AllocHGlobal(fileInfo.cbSize); // this must get freed, later
            // fDeleteOld is false because the memory is freshly allocated and holds no earlier
            // structure.
            Marshal.StructureToPtr(fileInfo, subjectInfo.pSignerFileInfo, false); // copy the fileInfo struct we created earlier into the unmanaged memory we allocated on the previous line.

            SIGNER_CERT_STORE_INFO certStoreInfo = new SIGNER_CERT_STORE_INFO();
            certStoreInfo.cbSize = Marshal.SizeOf(typeof(SIGNER_CERT_STORE_INFO));
            // Chain policy asks the signer to build the certificate chain for the signature.
            certStoreInfo.dwCertPolicy = SIGNER_CERT_POLICY_CHAIN;
            certStoreInfo.pSigningCert = certPointer; // this must get freed, later

            SIGNER_CERT signerCert = new SIGNER_CERT();
            signerCert.cbSize = Marshal.SizeOf(typeof(SIGNER_CERT));
            signerCert.dwCertChoice = SIGNER_CERT_STORE;
            signerCert.pCertStoreInfo = Marshal.AllocHGlobal(certStoreInfo.cbSize); // this must get freed, later 
            Marshal.StructureToPtr(certStoreInfo, signerCert.pCertStoreInfo, false); // copy the certStoreInfo struct we created earlier into the unmanaged memory we allocated on the previous line.
            /* signerCert.pCertStoreInfo holds the loaded certificate and a way of accessing the key. Contains:
                cbSize - the size of the structure in bytes.  
                    e.g. Marshal.SizeOf(certStoreInfo)
	            pSigningCert - pointer to the signing certificate context. Get this from the cert in byte form via calling CertCreateCertificateContext with rawCert.
		            e.g. certPointer
	            dwCertPolicy - A DWORD that indicates the certificate validity policy. Here we use SIGNER_CERT_POLICY_CHAIN to indicate default policy.
		            e.g. SIGNER_CERT_POLICY_CHAIN
	            hCertStore - The certificate store that contains the certificate and key container that is used to sign the file. (new in SignerLibrary v1.1.3, for v1.1.2 it's IntPtr.Zero)
		            e.g. IntPtr.Zero
             */

            SIGNER_ATTR_AUTHCODE authCodeAttribute = new SIGNER_ATTR_AUTHCODE();
            // fCommercial, fIndividual and pwszInfo keep their defaults (false and null).
            authCodeAttribute.cbSize = Marshal.SizeOf(typeof(SIGNER_ATTR_AUTHCODE));
            // A null displayName is allowed and leaves the name up to the signing API.
            authCodeAttribute.pwszName = displayName; // A string that contains a friendly name that describes the signer. This name is available in the Version Info resource of the signed executable. If pwszName is NULL, and the signed file does not include a Version Info resource, the subject name is tested for a common name. If the signed file does not include a Version Info resource or a common name, the friendly string "not available" is used. The friendly name cannot exceed 127 Unicode characters, although the actual buffer length is set at 256 Unicode characters.

            SIGNER_SIGNATURE_INFO signatureInfo = new SIGNER_SIGNATURE_INFO();
            signatureInfo.cbSize = Marshal.SizeOf(typeof(SIGNER_SIGNATURE_INFO));
            // Expects one of the *AlgorithmId constants above. The value goes to the API
            // unchecked, so an invalid id only shows up as a failed result.
            signatureInfo.algidHash = hashAlgorithmId;
            signatureInfo.dwAttrChoice = SIGNER_AUTHCODE_ATTR;
            signatureInfo.pAttrAuthCode = Marshal.AllocHGlobal(authCodeAttribute.cbSize); // this must get freed, later
            Marshal.StructureToPtr(authCodeAttribute, signatureInfo.pAttrAuthCode, false);
            /* signatureInfo holds the signature configuration of the file. Contains:
	            cbSize - the size of the structure in bytes
		            e.g. Marshal.SizeOf(signatureInfo)
	            algidHash - the Hash algorithm used to sign the file
		            e.g. ALGORITHM.CALG_MD5, ALGORITHM.CALG_SHA1
	            dwAttrChoice - This member can be SIGNER_AUTHCODE_ATTR, which means the authCodeAttribute contains the information for the signature
		            e.g. SIGNER_AUTHCODE_ATTR
	            pAttrAuthCode - the authCodeAttribute struct that we created earlier, which is copied to unmanaged memory (an IntPtr)
	            psAuthenticated & psUnauthenticated should be both set to IntPtr.Zero
             */

            ICspAsymmetricAlgorithm privateKey = (ICspAsymmetricAlgorithm)certificate.PrivateKey;
            // The cast to ICspAsymmetricAlgorithm requires a CSP-based private key. A certificate
            // with no private key, or a key of another kind, fails here before any signing, and
            // the unmanaged buffers allocated above are not freed on that path.
            SIGNER_PROVIDER_INFO providerInfo = new SIGNER_PROVIDER_INFO();
            providerInfo.cbSize = Marshal.SizeOf(typeof(SIGNER_PROVIDER_INFO));
            providerInfo.pwszProviderName = privateKey.CspKeyContainerInfo.ProviderName;
            providerInfo.dwProviderType = privateKey.CspKeyContainerInfo.ProviderType;
            // Key containers are the only source of private keys used here.
            providerInfo.dwPvkChoice = PVK_TYPE_KEYCONTAINER; // only supported choice
            providerInfo.pwszKeyContainer = privateKey.CspKeyContainerInfo.KeyContainerName;
            /* providerInfo holds the information about the key store and key. Contains:
                cbSize - the size of the structure in bytes
                    e.g. Marshal.SizeOf(providerInfo)
                pwszProviderName - name of the cryptographic service provider (CSP) that contains the signing key container
                    e.g. privateKey.CspKeyContainerInfo.ProviderName
                dwProviderType - This corresponds to the dwProvType parameter of the CryptAcquireContext function in the Platform SDK.
                    e.g. privateKey.CspKeyContainerInfo.ProviderType
                dwPvkChoice - This member determines what information is stored in the union to which pPvk points. Here only PVK_TYPE_KEYCONTAINER is supported (the private key is stored in a key container).
                    e.g. PVK_TYPE_KEYCONTAINER
                pwszKeyContainer - the private key container name
                    e.g. privateKey.CspKeyContainerInfo.KeyContainerName
             */

            int result;
            // Allocations are released in finally, so an exception from the native call does not
            // leak them.
            try
            {
                // Sign the file!
                result = SignerSign(
                        ref subjectInfo,  // file we want to sign
                        ref signerCert,   // certificate to use (includes information how to access the certificate)
                        ref signatureInfo,// authenticode signature details to use (hashing algorithm, display name etc.)
                        ref providerInfo, // crypto key store containing key to use
                        tsServer,
                        IntPtr.Zero,      // psRequest is reserved and must be IntPtr.Zero
                        IntPtr.Zero       // pSipData (out parameter) must be IntPtr.Zero
                    );

                /* Parameters
                    pSubjectInfo [in] 
                        Pointer to a SIGNER_SUBJECT_INFO structure. 
                    pSignerCert [in] 
                        Pointer to a SIGNER_CERT structure that contains information about the signer certificate. 
                    pSignatureInfo [in]  
                        Pointer to a SIGNER_SIGNATURE_INFO structure that contains information about the signature. This parameter can be NULL. If this parameter is NULL, dwAttrChoice is SIGNER_NO_ATTR, pAttrAuthcode is NULL, and the provider flags are cleared. 
                    pProviderInfo [in]  
                        Pointer to a SIGNER_PROVIDER_INFO structure that contains information about the CSP. This parameter can be NULL. If this parameter is NULL, the subject is being specified pre-hashed, and the subject's message digest is being specified directly. 
                    pwszHttpTimeStamp [in]  
                        Pointer to a Unicode string that specifies the URL of an RFC-3161-compliant timestamp server. This parameter can be NULL. If pwszHttpTimestamp is non-NULL, a time stamp attribute is added to the authenticated attributes of the signature. 
                    psRequest[in/out]  
                        Reserved; must be NULL. 
                    pSipData [out]  
                        Reserved; must be NULL. 
                 */
            }
            finally
            {
                // clean up as much of the pointers to unmanaged memory as we can
                Marshal.FreeHGlobal(subjectInfo.pdwIndex);
                // Memory set up by StructureToPtr is freed without DestroyStructure. The file name
                // string marshaled into it is therefore not released here.
                Marshal.FreeHGlobal(subjectInfo.pSignerFileInfo);
                Marshal.FreeHGlobal(signerCert.pCertStoreInfo);
                Marshal.FreeHGlobal(signatureInfo.pAttrAuthCode);
            }

            // The error is thrown only after cleanup; a nonzero HRESULT becomes a Win32Exception.
            if (result != 0)
            {
                throw new Win32Exception(result);
            }
        }

        /// <summary>
        /// Adds a time stamp to a file which is already digitally signed. If the file is not signed, the method fails.
        /// </summary>
        /// <param name="filePath">The file to add a time stamp to.</param>
        /// <param name="tsServer">The url of an RFC-3161 compliant timestamp server.</param>
        public static void TimeStampFile(string filePath, string tsServer)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            // A time-stamp server is required here, unlike SignFile, where a null server simply
            // skips time-stamping.
            if (tsServer == null)
            {
                throw new ArgumentNullException("tsServer");
            }

            SIGNER_FILE_INFO fileInfo = new SIGNER_FILE_INFO();
            fileInfo.cbSize = Marshal.SizeOf(typeof(SIGNER_FILE_INFO));
            fileInfo.pwszFileName = filePath;

            SIGNER_SUBJECT_INFO subjectInfo = new SIGNER_SUBJECT_INFO();
            subjectInfo.cbSize = Marshal.SizeOf(typeof(SIGNER_SUBJECT_INFO));
            // These allocations mirror SignFile: index 0 picks the first signature, and both
            // buffers are freed in finally.
            subjectInfo.pdwIndex = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(int))); // this must get freed, later
            Marshal.WriteInt32(subjectInfo.pdwIndex, 0);

            subjectInfo.dwSubjectChoice = SIGNER_SUBJECT_FILE;
            subjectInfo.pSignerFileInfo = Marshal.AllocHGlobal(fileInfo.cbSize); // this must get freed, later
            Marshal.StructureToPtr(fileInfo, subjectInfo.pSignerFileInfo, false);

            int result;
            try
            {
                result = SignerTimeStamp(
                            ref subjectInfo,    // File that already has been signed and to which we want to add a time stamp
                            tsServer,
                            IntPtr.Zero,
                            IntPtr.Zero
                        );

            }
            finally
            {
                Marshal.FreeHGlobal(subjectInfo.pdwIndex);
                Marshal.FreeHGlobal(subjectInfo.pSignerFileInfo);
            }

            // SignerTimeStamp fails, for example, when the file has no signature yet.
            if (result != 0)
            {
                throw new Win32Exception(result);
            }
        }

        /// <summary>
        /// Checks whether certificate has the correct EnhancedKeyUsage flags.
        /// </summary>
        /// <param name="certificate">Certificate to check.</param>
        /// <returns></returns>
        public static bool CanSignCode(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }

            // Both dates are parsed back from strings formatted for the current culture with "G",
            // using the current culture again. This relies on the round trip giving back the same
            // value.
            var notbefore = DateTime.ParseExact(certificate.GetEffectiveDateString(), "G", null);
            // A certificate that is not yet valid or already expired is rejected before its key
            // usages are checked.
            if (DateTime.Now < notbefore)
            {
                return false;
            }

            var notafter = DateTime.ParseExact(certificate.GetExpirationDateString(), "G", null);
            if (DateTime.Now > notafter)
            {
                return false;
            }

            foreach (X509Extension extension in certificate.Extensions)
            {
                X509EnhancedKeyUsageExtension eku = extension as X509EnhancedKeyUsageExtension;
                if (eku != null)
                {
                    foreach (Oid oid in eku.EnhancedKeyUsages)
                    {
                        // 1.3.6.1.5.5.7.3.3 is the code-signing extended key usage. A certificate
                        // with no EKU extension at all returns false.
                        if (oid.Value == "1.3.6.1.5.5.7.3.3")
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether the specified file is signed.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>
        ///   <c>true</c> if the specified file path is signed; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSigned(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            WINTRUST_FILE_INFO winTrustFileInfo = new WINTRUST_FILE_INFO();
            winTrustFileInfo.cbStruct = Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
            winTrustFileInfo.pcwszFilePath = filePath;

            WINTRUST_DATA winTrustData = new WINTRUST_DATA();
            winTrustData.cbStruct = Marshal.SizeOf(typeof(WINTRUST_DATA));
            winTrustData.dwUIChoice = WTD_UI_NONE;
            winTrustData.dwUnionChoice = WTD_CHOICE_FILE;
            winTrustData.fdwRevocationChecks = WTD_REVOKE_NONE;
            // The file info is copied into unmanaged memory because WINTRUST_DATA holds it through
            // a pointer; the memory is freed after the call.
            winTrustData.pFile = Marshal.AllocHGlobal(winTrustFileInfo.cbStruct);
            Marshal.StructureToPtr(winTrustFileInfo, winTrustData.pFile, false);

            int result;
            try
            {
                // Passing INVALID_HANDLE_VALUE as the window handle, together with WTD_UI_NONE,
                // keeps the check from showing any UI.
                result = WinVerifyTrust(
                    INVALID_HANDLE_VALUE,
                    WINTRUST_ACTION_GENERIC_VERIFY_V2,
                    ref winTrustData);
            }
            finally
            {
                Marshal.FreeHGlobal(winTrustData.pFile);
            }

            // Any nonzero status counts as not signed, whether the file has no signature, an
            // untrusted one, or cannot be read.
            return result == 0;
        }
    }
}
