// Stand-in for Visual Studio's DataProtection (Microsoft.VisualStudio.Data): connection strings are kept
// encrypted for the current user with the Windows data protection API (System.Security.ProtectedData).
using System;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.VisualStudio.Data
{
    public static class DataProtection
    {
        public static string EncryptString(string value)
        {
            if (value == null)
            {
                return null;
            }
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.Unicode.GetBytes(value), null, DataProtectionScope.CurrentUser));
        }

        public static string DecryptString(string value)
        {
            if (value == null)
            {
                return null;
            }
            return Encoding.Unicode.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser));
        }
    }
}
