using System;
using System.Threading;
using Infralution.Licensing.WPF;
using IQMP;
using Lantalix.IQMediaPlayer.Licensing;
using Microsoft.Win32;
using Xunit;

// The program's licence, host link and config classes are singletons or share files.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lantalix.IQMediaPlayer.Tests
{
    public class LicenceTests : IDisposable
    {
        private static readonly string Root = FormLoader.ReplacePath(30769);
        private const string Key = "ABCDEFG-HIJKLM-NOPQRS-TUVWX";

        public LicenceTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree(Root, false);
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(Root, false);
        }

        // Runs the start check and returns the events it raised before LicenseChecked.
        private static string Check(bool launchedFromHost)
        {
            var lm = LicenseManager.Instance();
            var raised = "";
            var done = new ManualResetEventSlim();
            EventHandler key = (s, e) => raised += "key ";
            EventHandler free = (s, e) => raised += "free ";
            ErrorHandler error = (m, c, fatal) => raised += fatal ? "fatal " : "error ";
            EventHandler licenseChecked = (s, e) => done.Set();
            lm.LicenseKeyRequest += key;
            lm.FreeLicenseKeyRequest += free;
            lm.ErrorOccurred += error;
            lm.LicenseChecked += licenseChecked;
            lm.CheckLicense(launchedFromHost);
            bool finished = done.Wait(30000);
            lm.LicenseKeyRequest -= key;
            lm.FreeLicenseKeyRequest -= free;
            lm.ErrorOccurred -= error;
            lm.LicenseChecked -= licenseChecked;
            Assert.True(finished);
            return raised.Trim();
        }

        [Fact]
        public void NothingStored_FreeCheckSaysNoKey_AndStartAsksForOne()
        {
            Assert.Equal(FreeLicenseManager.LicenseCheckResult.no_key, FreeLicenseManager.Instance().CopySolution());
            Assert.Equal("free", Check(false));
            Assert.False(LicenseManager.Instance().LicenseOK);
            // Started by the host, the key dialog is asked for instead of the free licence.
            Assert.Equal("key", Check(true));
            Assert.False(LicenseManager.Instance().LicenseOK);
        }

        [Fact]
        public void RegistrationAndActivation_AreRefused_AndNothingStoredPasses()
        {
            var flm = FreeLicenseManager.Instance();
            Assert.False(flm.DetachComponent("ann@school.test", "Ann", "School", out string message));
            Assert.NotEmpty(message);
            Assert.Equal(FreeLicenseManager.LicenseCheckResult.no_key, flm.CopySolution());

            // The details a registration stores, as if the server had accepted it.
            using (var root = Registry.CurrentUser.CreateSubKey(Root))
            using (var key = root.CreateSubKey(FormLoader.ReplacePath(30820)))
            {
                key.SetValue(FormLoader.ReplacePath(30829), FreeLicenseManager.Encrypt("School"));
                key.SetValue(FormLoader.ReplacePath(30840), FreeLicenseManager.Encrypt("ann@school.test"));
                key.SetValue(FormLoader.ReplacePath(30851), FreeLicenseManager.Encrypt("Ann"));
            }
            Assert.False(flm.AttachFile(Key, out message));
            Assert.NotEmpty(message);
            Assert.Equal(FreeLicenseManager.LicenseCheckResult.invalid_key, flm.CopySolution());
            Assert.Equal("fatal", Check(false));
            Assert.False(LicenseManager.Instance().LicenseOK);
        }

        [Fact]
        public void ValidateRegKeyFormat_Wants27CharactersWithDashesAt7And14And21()
        {
            var flm = FreeLicenseManager.Instance();
            Assert.True(flm.ValidateRegKeyFormat(Key));
            Assert.False(flm.ValidateRegKeyFormat(Key + "X"));
            Assert.False(flm.ValidateRegKeyFormat(Key.Replace('-', 'X')));
        }

        [Fact]
        public void EncryptDecrypt_RoundTrip()
        {
            string cipher = FreeLicenseManager.Encrypt("Ann Müller");
            Assert.NotEqual(cipher, FreeLicenseManager.Encrypt("Ann Müller"));
            Assert.Equal("Ann Müller", FreeLicenseManager.Decrypt(cipher));
        }
    }
}
