using System;
using System.Security.Principal;
using System.Threading;
using System.Web;

namespace GalreTo.Runtime
{
    /// <summary>Defines where the identity of the current user is read from.</summary>
    public enum GalreToUserIdentityType
    {
        /// <summary>The web request user, else the thread principal, else the Windows identity.</summary>
        Default,
        /// <summary>The Windows identity of the process.</summary>
        WindowsIdentity,
        /// <summary>The principal of the current thread.</summary>
        ThreadIdentity,
        /// <summary>The user of the current web request.</summary>
        HttpContextIdentity,
    }

    /// <summary>
    /// Represents the current user.
    /// </summary>
    public sealed class GalreToUser
    {
        private GalreToUser(string name, GalreToUserIdentityType identityType)
        {
            Name = name;
            IdentityType = identityType;
        }

        /// <summary>Gets the user name, or null when there is none.</summary>
        public string Name { get; private set; }

        /// <summary>Gets where the name was read from.</summary>
        public GalreToUserIdentityType IdentityType { get; private set; }

        /// <summary>Gets the current user.</summary>
        public static GalreToUser Current
        {
            get { return Get(GalreToUserIdentityType.Default); }
        }

        /// <summary>Gets the current user from a given identity source.</summary>
        public static GalreToUser Get(GalreToUserIdentityType identityType)
        {
            switch (identityType)
            {
                case GalreToUserIdentityType.WindowsIdentity:
                    return new GalreToUser(GetWindowsName(), identityType);

                case GalreToUserIdentityType.ThreadIdentity:
                    return new GalreToUser(GetName(Thread.CurrentPrincipal), identityType);

                case GalreToUserIdentityType.HttpContextIdentity:
                    return new GalreToUser(HttpContext.Current != null ? GetName(HttpContext.Current.User) : null, identityType);

                default:
                    string name = HttpContext.Current != null ? GetName(HttpContext.Current.User) : null;
                    if (string.IsNullOrEmpty(name))
                    {
                        name = GetName(Thread.CurrentPrincipal);
                    }
                    if (string.IsNullOrEmpty(name))
                    {
                        name = GetWindowsName();
                    }
                    return new GalreToUser(name, identityType);
            }
        }

        private static string GetName(IPrincipal principal)
        {
            return principal != null && principal.Identity != null && principal.Identity.IsAuthenticated ? principal.Identity.Name : null;
        }

        private static string GetWindowsName()
        {
            try
            {
                return WindowsIdentity.GetCurrent().Name;
            }
            catch (Exception)
            {
                return Environment.UserName;
            }
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return Name;
        }
    }
}
