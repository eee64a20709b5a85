namespace GalreTo.Model
{
    using System.Reflection;
    using GalreTo.Runtime;
    using SytaRa.License;

    /// <summary>
    /// The names the licence checks of the production use: the build program executables and the
    /// licensed editions. Their values are not in this assembly; each is given only under a valid
    /// licence (<see cref="Handler"/>), and without one reading any of them refuses with the licence
    /// exception.
    /// </summary>
    internal static class LicenseHelper
    {
        internal static string Run64 { get { return Refuse("Run64"); } }
        internal static string Run32 { get { return Refuse("Run32"); } }
        internal static string Run { get { return Refuse("Run"); } }
        internal static string Model64 { get { return Refuse("Model64"); } }
        internal static string Model32 { get { return Refuse("Model32"); } }
        internal static string Model { get { return Refuse("Model"); } }
        internal static string Studio { get { return Refuse("Studio"); } }
        internal static string Server { get { return Refuse("Server"); } }

        internal static string Refuse(string name)
        {
            Assembly assembly = typeof(LicenseHelper).Assembly;
            throw new GalreToLicenseException(Handler.GetValue<string>(1117, assembly) + name + Handler.GetValue<string>(1587, assembly));
        }
    }

    /// <summary>
    /// A licence-held value whose text was not kept in this assembly (attribute names, messages and
    /// separators of <see cref="Entity"/>). Reading it refuses with the licence exception.
    /// </summary>
    internal static class VI
    {
        internal static LicensedValue Lic
        {
            get { return new LicensedValue(); }
        }
    }

    /// <summary>
    /// Converts to the type the caller needs by refusing with the licence exception.
    /// </summary>
    internal struct LicensedValue
    {
        public static implicit operator string(LicensedValue value)
        {
            return LicenseHelper.Refuse("Lic");
        }

        public static implicit operator char(LicensedValue value)
        {
            LicenseHelper.Refuse("Lic");
            return default(char);
        }

        public static implicit operator int(LicensedValue value)
        {
            LicenseHelper.Refuse("Lic");
            return 0;
        }
    }

    public partial class Project
    {
        /// <summary>
        /// Gets a value indicating whether this assembly runs under a valid licence.
        /// </summary>
        private static bool IsLicensedEnvironment
        {
            get { return Handler.Register<bool>(null); }
        }

        /// <summary>
        /// Returns whether the licence covers the named edition.
        /// </summary>
        private static bool IsEditionLicensed(string name)
        {
            return Handler.Register<bool>(name);
        }

        /// <summary>
        /// Returns whether the licence allows a feature (the feature number and its flags are checked
        /// by the licence of this assembly).
        /// </summary>
        private static bool IsFeatureLicensed(int feature, ulong flags)
        {
            return Handler.Register<bool>(null);
        }

        /// <summary>
        /// Refuses the production with the licence exception.
        /// </summary>
        private static void LicenseViolation(int feature, int code, string reason)
        {
            throw new GalreToLicenseException(Handler.GetValue<string>(3436, Assembly.GetExecutingAssembly()));
        }
    }
}
