using System;
using System.Reflection;
using System.Threading.Tasks;
using Valdefen.TalbeNo.Core.Sync;

namespace Valdefen.TalbeNo.Core
{
    /// <summary>
    /// The app's own installer is published as TalbeNo/version/file.msi and installed like a
    /// package.
    /// </summary>
    public static class Updater
    {
        private static readonly Software App = new Software
        {
            Name = "TalbeNo",
            SoftwareName = "TalbeNo",
            Type = SoftwareType.Package
        };

        /// <summary>
        /// Whether a version newer than the running app is published. Where no app started the
        /// AppDomain (a test host), Core's own version, which ships with the app, stands for it.
        /// </summary>
        public static bool UpdateAvailable()
        {
            var latest_version = Blob.GetPackageVersion(App);
            var running = Assembly.GetEntryAssembly() ?? typeof(Updater).Assembly;
            return latest_version != null && latest_version > running.GetName().Version;
        }

        public static async Task InstallUpdate()
        {
            var syncer = Syncer.CurrentSyncer(App) ?? Syncer.CreateSyncer(App);
            if (syncer != null)
                await syncer.Sync();
        }
    }
}
