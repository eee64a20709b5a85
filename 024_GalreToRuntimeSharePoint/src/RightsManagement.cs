/*
 * Keeps per-role Read, Write, Create and Delete settings for an entity part and decides whether a
 * principal holds a right. Rules live in a dictionary keyed by role name, ignoring case. Accesses,
 * Serialize and Deserialize move the rules to and from XML, while Merge and RemoveUnknownRoles
 * edit them. HasRight walks the rules whose role the principal is in: any Deny wins, and at least
 * one Allow is needed. GetAllRoles, GetDataSource and NormalizeRoleName build editing rows whose
 * HTML role names map back to the stored keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using GalreTo.Runtime.Utilities;
using System.Security.Principal;
using System.Collections;
using System.Web;
using System.Web.Security;
using Microsoft.SharePoint;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// Unset is the zero value, so a new field starts as Unset; in HasRight it neither grants nor
    /// denies.
    /// </summary>
    public enum EntityPartAccess
    {
        Unset,
        Allow,
        Deny,
    }

    /// <summary>
    /// HasRight handles Write, Create and Delete by name and sends Read, and any other value, to
    /// its Read check.
    /// </summary>
    public enum EntityPartRight
    {
        Read,
        Write,
        Create,
        Delete,
    }

    [Serializable()]
    public class EntityPartAuthorization
    {
        /// <summary>
        /// Maps role name to rule, compared ordinally ignoring case wherever this class creates it;
        /// null means no rule table, which HasRight treats as deny rather than as open.
        /// </summary>
        private Dictionary<string, EntityPartRoleAccess> _accesses;

        public EntityPartAuthorization()
        {
            
        }

        /// <summary>
        /// When true, HasRight grants every right without looking at the rules.
        /// </summary>
        public bool IsAnonymous { get; set; }

        /// <summary>
        /// Array view used by XML serialization; the getter creates an empty table if none exists,
        /// and the setter rebuilds the table, so of two entries whose names differ only in case the
        /// later one is kept.
        /// </summary>
        public EntityPartRoleAccess[] Accesses
        {
            get
            {
                if (_accesses == null)
                {
                    _accesses = new Dictionary<string, EntityPartRoleAccess>(StringComparer.OrdinalIgnoreCase);
                }
                return ConvertUtilities.ToArray<EntityPartRoleAccess>(_accesses.Values);
            }
            set
            {
                // Null clears the table, which HasRight then treats as deny for a non-anonymous
                // authorization.
                if (value == null)
                {
                    _accesses = null;
                    return;
                }
                _accesses = new Dictionary<string, EntityPartRoleAccess>(StringComparer.OrdinalIgnoreCase);
                foreach (EntityPartRoleAccess access in value)
                {
                    _accesses[access.RoleName] = access;
                }
            }
        }

        /// <summary>
        /// Checks a principal (can be an IPrincipal, an SPUser or null) for a right in the authorization.
        /// A null or anonymous authorization has all rights.
        /// </summary>
        /// <param name="principal">An instance of System.Security.Principal.IPrincipal or a SPUser</param>
        public static bool HasRight(EntityPartAuthorization auth, object principal, EntityPartRight right)
        {
            return HasRight(null, auth, principal, right);
        }

        /// <summary>
        /// Asks the ASP.NET role provider for all roles of the login name and compares with
        /// current-culture case folding, which can differ from the ordinal matching of the stored
        /// keys.
        /// </summary>
        static bool IsInRoleProviderRole(SPUser user, string roleName)
        {
            foreach (string r in Roles.GetRolesForUser(user.LoginName))
            {
                if (String.Compare(r, roleName, StringComparison.CurrentCultureIgnoreCase) == 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Decides in this order: a null or anonymous authorization grants; no table or a null
        /// principal refuses; then every rule whose role the principal holds is checked. A Deny
        /// returns false at once, an Allow only sets the result, and Unset does nothing. Example
        /// for Read: with rules A = Allow and B = Deny, a user in both gets false whatever the
        /// order; a user only in A gets true; a user in no rule's role gets false.
        /// </summary>
        internal static bool HasRight(System.Web.UI.Control owner, EntityPartAuthorization auth, object principal, EntityPartRight right)
        {
            if (auth == null ||
                auth.IsAnonymous)
            {
                return true;
            }
            if (auth._accesses == null)
            {
                return false;
            }
            if (principal == null)
            {
                return false;
            }

            IPrincipal iprincipal = null;

            // SPUser is tried first; any other object must be an IPrincipal or an
            // ArgumentException is thrown.
            SPUser user = principal as SPUser;
            if (user == null)
            {
                iprincipal = principal as IPrincipal;
                if (iprincipal == null)
                {
                    throw new ArgumentException(null, "principal");
                }
            }

            bool ok = false;

            foreach (EntityPartRoleAccess access in auth._accesses.Values)
            {
                // For an IPrincipal, membership comes from IPrincipal.IsInRole. For an SPUser it
                // comes from the role provider when roles are enabled, and otherwise from a
                // SharePoint group of the user with the rule's name.
                if (iprincipal != null)
                {
                    if (!iprincipal.IsInRole(access.RoleName))
                    {
                        continue;
                    }
                }
                else if (Roles.Enabled)
                {
                    if (!IsInRoleProviderRole(user, access.RoleName))
                    {
                        continue;
                    }
                }
                else
                {
                    SPGroup group = null;
                    // Any exception from the group lookup is swallowed, so a missing group just
                    // makes this rule not apply.
                    try
                    {
                        group = user.Groups[access.RoleName];
                    }
                    catch
                    {
                    }
                    if (group == null)
                    {
                        continue;
                    }
                }

                switch (right)
                {
                    case EntityPartRight.Write:
                        if (access.Write == EntityPartAccess.Deny)
                        {
                            return false;
                        }
                        if (access.Write == EntityPartAccess.Allow)
                        {
                            ok = true;
                        }
                        break;

                    case EntityPartRight.Delete:
                        if (access.Delete == EntityPartAccess.Deny)
                        {
                            return false;
                        }
                        if (access.Delete == EntityPartAccess.Allow)
                        {
                            ok = true;
                        }
                        break;

                    case EntityPartRight.Create:
                        if (access.Create == EntityPartAccess.Deny)
                        {
                            return false;
                        }
                        if (access.Create == EntityPartAccess.Allow)
                        {
                            ok = true;
                        }
                        break;

                    // Read and any unlisted right end up here.
                    default:
                        if (access.Read == EntityPartAccess.Deny)
                        {
                            return false;
                        }
                        if (access.Read == EntityPartAccess.Allow)
                        {
                            ok = true;
                        }
                        break;
                }
            }

            // no access, deny all
            return ok;
        }

        /// <summary>
        /// Returns null both for null input and for any parse failure, so callers can't tell
        /// malformed XML from no authorization.
        /// </summary>
        public static EntityPartAuthorization Deserialize(string s)
        {
            if (s == null)
            {
                return null;
            }
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(EntityPartAuthorization));
                // The XML reader created below prohibits DTDs and has no XmlResolver, so no
                // external resources are fetched while parsing.
                using (TextReader reader = new StringReader(s))
                using (XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    return (EntityPartAuthorization)ser.Deserialize(xmlReader);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Drops rules whose role no longer exists, matching names as returned by GetAllRoles(false).
        /// </summary>
        public void RemoveUnknownRoles()
        {
            if ((_accesses == null) ||
                (_accesses.Count == 0))
            {
                return;
            }
            // Starts from every stored key and strikes each role that currently exists; whatever
            // is left names a rule for a vanished role and is removed.
            DistinctDictionary<string> ds = new DistinctDictionary<string>(_accesses.Keys);
            // GetAllRoles(false) gives plain names, which match the stored keys.
            foreach (string role in EntityPartAuthorization.GetAllRoles(false))
            {
                ds.Remove(role);
            }
            foreach (string u in ds)
            {
                _accesses.Remove(u);
            }
        }

        /// <summary>
        /// Writes the public IsAnonymous and Accesses properties as XML; Deserialize reads the same
        /// shape back.
        /// </summary>
        public string Serialize()
        {
            XmlSerializer ser = new XmlSerializer(typeof(EntityPartAuthorization));
            using (StringWriter writer = new StringWriter())
            {
                ser.Serialize(writer, this);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Overlays the given entries onto auth by key, creating auth or its table when missing, so
        /// the passed object is changed in place. Entries left fully unset are then dropped, and an
        /// anonymous result with no rules becomes null. Example: a null auth with one all-unset
        /// entry gives a new, empty, non-anonymous authorization. An empty or null dictionary
        /// returns auth untouched, even when auth is null.
        /// </summary>
        public static EntityPartAuthorization Merge(EntityPartAuthorization auth, IDictionary<string, EntityPartRoleAccess> accesses)
        {
            if ((accesses == null) ||
                (accesses.Count == 0))
            {
                return auth;
            }
            if (auth == null)
            {
                auth = new EntityPartAuthorization();
            }
            if (auth._accesses == null)
            {
                auth._accesses = new Dictionary<string, EntityPartRoleAccess>(StringComparer.OrdinalIgnoreCase);
            }
            foreach (KeyValuePair<string, EntityPartRoleAccess> kv in accesses)
            {
                auth._accesses[kv.Key] = kv.Value;
            }
            // Loops over a copied list because removing from the dictionary while enumerating its
            // Values would throw.
            foreach (EntityPartRoleAccess access in new List<EntityPartRoleAccess>(auth._accesses.Values))
            {
                if (access.IsUnset)
                {
                    auth._accesses.Remove(access.RoleName);
                }
            }
            if ((auth._accesses.Count == 0) &&
                auth.IsAnonymous)
            {
                return null;
            }
            return auth;
        }

        /// <summary>
        /// This is an iterator: nothing runs, not even the principal check, until the result is
        /// enumerated, so the ArgumentException surfaces at the first iteration rather than at the
        /// call.
        /// </summary>
        public static IEnumerable<string> GetRoles(object principal)
        {
            IPrincipal iprincipal = null;

            SPUser user = principal as SPUser;
            if (user == null)
            {
                iprincipal = principal as IPrincipal;
                if (iprincipal == null)
                {
                    throw new ArgumentException(null, "principal");
                }
            }

            if (iprincipal != null) // called with IPrincipal
            {
                if (Roles.Enabled)
                {
                    foreach (string role in Roles.GetRolesForUser(iprincipal.Identity.Name))
                    {
                        yield return role;
                    }
                }
                else
                {
                    // A failure to find the user in the current web is swallowed and yields no
                    // roles.
                    try
                    {
                        user = SPContext.Current.Web.Users[iprincipal.Identity.Name];
                    }
                    catch { }
                    if (user != null)
                    {
                        foreach (SPGroup group in user.Groups)
                        {
                            yield return group.Name;
                        }
                    }
                }
                // Stops here so the SPUser branch below, where user may still be null, never runs
                // for an IPrincipal.
                yield break;
            }

            // called with SPUser

            if (Roles.Enabled)
            {
                foreach (string role in Roles.GetRolesForUser(user.LoginName))
                {
                    yield return role;
                }
            }
            else
            {
                foreach (SPGroup group in user.Groups)
                {
                    yield return group.Name;
                }
            }
            yield break;
        }

        /// <summary>
        /// Uses the HTML form, as needed for the editing rows.
        /// </summary>
        public static IEnumerable<string> GetAllRoles()
        {
            return GetAllRoles(true);
        }

        /// <summary>
        /// When htmlFormat is true, names and descriptions are HTML-encoded and a group description
        /// is appended as HTML after the name; NormalizeRoleName strips it off and decodes again.
        /// </summary>
        public static IEnumerable<string> GetAllRoles(bool htmlFormat)
        {
            if (Roles.Enabled)
            {
                // Role provider names get no description, only HTML encoding when requested.
                return htmlFormat ? Array.ConvertAll<string, string>(Roles.GetAllRoles(), HttpUtility.HtmlEncode) : Roles.GetAllRoles();
            }

            List<string> roles = new List<string>();

            string roleName;
            foreach (SPGroup group in SPContext.Current.Web.Groups)
            {
                roleName = htmlFormat ? HttpUtility.HtmlEncode(group.Name) : group.Name;
                if (htmlFormat &&
                    (!String.IsNullOrEmpty(group.Description)))
                {
                    // The group name is encoded first, so the first '<' is always this appended
                    // markup, which NormalizeRoleName relies on. Example: group Sales with
                    // description Team becomes Sales<br/><span ...>Team</span>, which normalizes
                    // back to Sales.
                    roleName += "<br/><span style=\"color:#B2B2B2;\">" + HttpUtility.HtmlEncode(group.Description) + "</span>";
                }
                roles.Add(roleName);
            }
            return roles;
        }

        /// <summary>
        /// Builds one row per role that exists now, in HTML form, filled from the stored rule whose
        /// key equals the normalized name; stored rules for vanished roles get no row. Sorting uses
        /// the default ordering of EntityPartRoleAccess.
        /// </summary>
        public static IEnumerable<EntityPartRoleAccess> GetDataSource(GalreTo.Runtime.SharePoint.WebControls.EntityPart part)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }

            EntityPartAuthorization auth = part.EntityPartAuthorization;

            Dictionary<string, EntityPartRoleAccess> definedAccesses = null;
            if ((auth != null) &&
                (auth._accesses != null))
            {
                definedAccesses = auth._accesses;
            }
            List<EntityPartRoleAccess> list = new List<EntityPartRoleAccess>();
            Merge(list, EntityPartAuthorization.GetAllRoles(), definedAccesses);
            list.Sort();
            return list;
        }

        /// <summary>
        /// Returns the part's own table, so changes by the caller alter the authorization directly;
        /// without a table it returns a fresh empty one that is not attached to the part.
        /// </summary>
        public static IDictionary<string, EntityPartRoleAccess> GetAuthorization(GalreTo.Runtime.SharePoint.WebControls.EntityPart part)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }
            EntityPartAuthorization auth = part.EntityPartAuthorization;
            if ((auth != null) &&
                (auth._accesses != null))
            {
                return auth._accesses;
            }
            return new Dictionary<string, EntityPartRoleAccess>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Takes a name in the HTML form of GetAllRoles(true): cuts everything from the first '&lt;'
        /// and decodes the rest, so "R&amp;amp;D&lt;br/&gt;..." becomes "R&amp;D".
        /// </summary>
        public static string NormalizeRoleName(string name)
        {
            if (name == null)
            {
                return null;
            }
            int index = name.IndexOf('<');
            if (index >= 0)
            {
                return HttpUtility.HtmlDecode(name.Substring(0, index));
            }
            return HttpUtility.HtmlDecode(name);
        }

        /// <summary>
        /// Each row keeps the HTML role name for display but is looked up by the normalized name;
        /// the four rights are copied into a new object, so editing a row leaves the stored rule
        /// unchanged.
        /// </summary>
        private static void Merge(List<EntityPartRoleAccess> list, IEnumerable<string> roles, Dictionary<string, EntityPartRoleAccess> definedAccesses)
        {
            EntityPartRoleAccess r;
            EntityPartRoleAccess existing;
            foreach (string role in roles)
            {
                r = new EntityPartRoleAccess();
                r.RoleName = role;
                if ((definedAccesses != null) &&
                    definedAccesses.TryGetValue(EntityPartAuthorization.NormalizeRoleName(role), out existing))
                {
                    r.Read = existing.Read;
                    r.Write = existing.Write;
                    r.Create = existing.Create;
                    r.Delete = existing.Delete;
                }
                list.Add(r);
            }
        }
    }
}
