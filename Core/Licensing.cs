using System.Configuration;
using System.Net;
using Microsoft.Win32;

namespace Valdefen.TalbeNo.Core
{
    public class Licensing
    {
        private const string KeyPath = @"Software\Valdefen\TalbeNo";

        /// <summary>
        /// What the licence server granted for the stored key; null when it refused or could not
        /// be reached.
        /// </summary>
        public static string UserLicense { get; private set; }

        public static string GetLicenseKey()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                return key?.GetValue("LicenseKey") as string;
            }
        }

        public static void SetLicenseKey(string licenseKey)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue("LicenseKey", licenseKey);
            }
        }

        /// <summary>
        /// Sends the stored key to the licence server (App.config LicenseServer).
        /// </summary>
        public void RetrieveLicense()
        {
            try
            {
                using (var client = new WebClient())
                {
                    UserLicense = client.UploadString(ConfigurationManager.AppSettings["LicenseServer"], GetLicenseKey() ?? string.Empty);
                }
            }
            catch (WebException)
            {
                UserLicense = null;
            }
        }
    }
}
