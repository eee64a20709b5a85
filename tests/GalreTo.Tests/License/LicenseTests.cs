using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Packaging;
using App.Settings;
using LicenseManager = Licensing2.LicenseManager;
using SytaRa.License;
using Xunit;

namespace GalreTo.Tests.License
{
    // The string table's data is not shipped: hidden texts read as null, hidden flags as false.
    // No test writes a licence file; none exists for this test assembly.
    public class LicenseTests
    {
        private static readonly Assembly Asm = typeof(LicenseTests).Assembly;
        private const string Key = "ABCDEF-GHJKMN-PQRSTU-VWXYZ1-234567";

        [Fact]
        public void GatedValueWithoutLicenceFileIsRefused()
        {
            LicenseException e = Assert.Throws<LicenseException>(() => Handler.GetValue<int>(1, Asm));
            Assert.Contains("does not have an appropriate license", e.Message);
            Handler.ThrowOnInvalidLicense = false;
            try
            {
                Assert.Equal(0, Handler.GetValue<int>(1, Asm));
            }
            finally
            {
                Handler.ThrowOnInvalidLicense = true;
            }
            // A refused load is not cached: the next lookup is refused again.
            Assert.Throws<LicenseException>(() => Handler.GetValue<string>(2, Asm));
            Assert.False(Handler.GetValue<bool>(-2000));
        }

        [Fact]
        public void MissingOrForeignLicenceFileIsRefused()
        {
            Assert.Null(PackageInfo.Load(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + PackageInfo.Extension)));
            Assert.Null(PackageInfo.Load(typeof(Handler).Assembly.Location));
            Assert.False(LicenseManager.IsLicenseValid(Asm));
            Assert.False(Handler.GetValue<bool>(-2002));
        }

        [Fact]
        public void ProxySettingsReadDefaultsAndCannotStoreUnderHiddenNames()
        {
            ProxySettings settings = ProxySettings.LoadSettings();
            Assert.Equal(b.ActivationMode.AllowedAnyTime, settings.ActivationMode);
            Assert.Equal(-1, Handler.GetValue<int>(-1002));
            Assert.Null(Handler.GetValue<string>(-1001));
            Assert.False(settings.TrySave());
            // The settings root and attribute names are hidden texts.
            Assert.Throws<ArgumentNullException>(() => settings.ProxyServerPort = 8080);
        }

        [Fact]
        public void ProductKeyIsRefusedWithoutTheHiddenKeyAlphabet()
        {
            Assert.Throws<TypeInitializationException>(() => Handler.GetValue<bool>(-2004, Asm, Key));
            Assert.False(Handler.Register<bool>(Key));
        }

        [Fact]
        public void KeyEntryDialogCannotBeBuiltWithoutItsHiddenIconKey()
        {
            Assert.Throws<ArgumentNullException>(() => new InputRouter());
        }

        [Fact]
        public void ActivationPromptOpensClosesAndServerRefuses()
        {
            List<string> opened = new List<string>();
            List<Form> before = Application.OpenForms.Cast<Form>().ToList();
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().Except(before).ToList())
                    {
                        opened.Add(form.GetType().Name);
                        form.Close();
                    }
                };
                timer.Start();
                LicenseManager.RunLicenseHook(Asm, LicenseManager.DialogKind.ActivationPrompt, null, new Dictionary<string, object> { { "message", "activate?" } });
            }
            Assert.Equal(new[] { "LicenseDialog" }, opened.Distinct());
            Assert.Null(LicenseManager.Activate(Asm, LicenseManager.GetLicenseFilePath(Asm)));
        }
    }
}
