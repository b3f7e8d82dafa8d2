/*
 * Checks that the stored licence key round-trips through the registry and that the server grants
 * nothing for a test key; the user's own key is put back afterwards.
 */
using Valdefen.TalbeNo.Core;
using Xunit;

namespace Valdefen.TalbeNo.Tests
{
    public class LicensingTests
    {
        [Fact]
        public void StoredKeyIsReadBackAndTheServerGrantsNoLicence()
        {
            var stored_key = Licensing.GetLicenseKey();
            try
            {
                Licensing.SetLicenseKey("TEST-KEY-0001");
                Assert.Equal("TEST-KEY-0001", Licensing.GetLicenseKey());

                new Licensing().RetrieveLicense();

                Assert.Null(Licensing.UserLicense);
            }
            finally
            {
                // RegistryKey.SetValue rejects null, hence the empty string.
                Licensing.SetLicenseKey(stored_key ?? string.Empty);
            }
        }
    }
}
