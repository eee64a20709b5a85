/*
 * Declares an assembly-level attribute that carries a product name, an interactive flag, optional
 * feature text and a UI provider type name. Each constructor first calls CheckLicense, then
 * registers the new instance with Bootstrapper, and only then stores its arguments. The properties
 * are plain field-backed accessors with no validation, so null or empty values pass through
 * unchanged. Because AllowMultiple keeps its default of false, an assembly may carry at most one
 * instance.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using x;

namespace SytaRa.License
{
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false)]
    public partial class LicensedAttribute : Attribute
    {
        private bool isInteractive;

        private string productName;

        private string productFeatures;

        /// <summary>
        /// No constructor assigns this, so it is set only by a named argument in the attribute
        /// usage or by the setter, and stays null otherwise.
        /// </summary>
        private string uiProviderTypeName;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LicensedAttribute()
        {
            // Attribute objects are built when reflection reads them, so this check runs on each
            // such read rather than when the assembly loads.
            LicensedAttribute.CheckLicense();
            Bootstrapper.RegisterInstance(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LicensedAttribute(string productName, bool isInteractive)
        {
            LicensedAttribute.CheckLicense();
            Bootstrapper.RegisterInstance(this);
            // ProductName and IsInteractive are set only after the check and registration;
            // with the parameterless constructor they stay null and false.
            this.ProductName = productName;
            this.IsInteractive = isInteractive;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LicensedAttribute(string productName, bool isInteractive, string productFeatures)
        {
            LicensedAttribute.CheckLicense();
            Bootstrapper.RegisterInstance(this);
            this.ProductName = productName;
            this.IsInteractive = isInteractive;
            // Only this overload sets ProductFeatures; the other two constructors leave it null.
            this.ProductFeatures = productFeatures;
        }

        public bool IsInteractive
        {
            // Every accessor is marked NoInlining, so the JIT keeps each get and set as a separate
            // call instead of inlining the field access.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.isInteractive;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.isInteractive = value;
            }
        }

        public string ProductName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.productName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.productName = value;
            }
        }

        public string ProductFeatures
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.productFeatures;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.productFeatures = value;
            }
        }

        public string UIProviderTypeName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.uiProviderTypeName;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.uiProviderTypeName = value;
            }
        }

        /// <summary>
        /// Shared entry point for the constructors; the dialog reaches the same
        /// Bootstrapper.Execute through VerifyLicenseState.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CheckLicense()
        {
            Bootstrapper.Execute();
        }
    }
}
