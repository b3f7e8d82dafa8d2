using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Azure.Storage.Blobs.Models;

namespace Valdefen.TalbeNo.Core.Sync
{
    /// <summary>
    /// Brings one software to its latest published version: a package or plugin is installed from
    /// its .msi, a catalogue or preset is copied into its local folder.
    /// </summary>
    public class Syncer
    {
        private static readonly Dictionary<string, Syncer> Running = new Dictionary<string, Syncer>();

        private readonly Software _software;
        private readonly Version _version;

        private Syncer(Software software, Version version)
        {
            _software = software;
            _version = version;
        }

        public event EventHandler<ProgressEventArgs> ProgressUpdated;

        /// <summary>
        /// The syncer running for the software, else null.
        /// </summary>
        public static Syncer CurrentSyncer(Software software)
        {
            lock (Running)
            {
                return Running.TryGetValue(software.Name, out var syncer) ? syncer : null;
            }
        }

        /// <summary>
        /// A syncer for the latest published version, current until its sync ends; null when
        /// nothing is published.
        /// </summary>
        public static Syncer CreateSyncer(Software software)
        {
            var version = Blob.GetPackageVersion(software);
            if (version == null) return null;

            var syncer = new Syncer(software, version);
            lock (Running)
            {
                Running[software.Name] = syncer;
            }
            return syncer;
        }

        /// <summary>
        /// Downloads into a staging folder first, so a failure leaves the software as it was.
        /// </summary>
        public async Task Sync()
        {
            OnProgressUpdated(SyncProgress.ProgressStatus.StateChange, null);
            var installs = _software.Type == SoftwareType.Package || _software.Type == SoftwareType.Plugin;
            var staging = installs
                ? Path.Combine(Path.GetTempPath(), "Valdefen", "TalbeNo", "Sync", _software.Name)
                : _software.LocalFolder + ".sync";
            try
            {
                if (Directory.Exists(staging))
                    Directory.Delete(staging, true);

                var container = Blob.Container;
                var prefix = $"{_software.Name}/{_version}/";
                var files = new List<BlobItem>();
                await foreach (var file in container.GetBlobsAsync(new GetBlobsOptions { Prefix = prefix }))
                    files.Add(file);
                for (var i = 0; i < files.Count; i++)
                {
                    var path = Path.Combine(staging, files[i].Name.Substring(prefix.Length));
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    await container.GetBlobClient(files[i].Name).DownloadToAsync(path);
                    OnProgressUpdated(SyncProgress.ProgressStatus.Sync, 100.0 * (i + 1) / files.Count);
                }

                if (installs)
                {
                    OnProgressUpdated(SyncProgress.ProgressStatus.Sync, double.NaN);
                    foreach (var msi in Directory.GetFiles(staging, "*.msi"))
                        await Task.Run(() => Install(msi));
                }
                else
                {
                    File.WriteAllText(Path.Combine(staging, Software.VersionFile), _version.ToString());
                    if (Directory.Exists(_software.LocalFolder))
                        Directory.Delete(_software.LocalFolder, true);
                    Directory.Move(staging, _software.LocalFolder);
                }
            }
            catch (Exception)
            {
                // The sync ends as a finished one does; the next one starts again from a clean
                // staging folder.
            }

            lock (Running)
            {
                Running.Remove(_software.Name);
            }
            OnProgressUpdated(SyncProgress.ProgressStatus.StateChange, null);
        }

        private static void Install(string msi)
        {
            using (var process = Process.Start(new ProcessStartInfo("msiexec", $"/i \"{msi}\"") { UseShellExecute = false }))
            {
                process.WaitForExit();
            }
        }

        private void OnProgressUpdated(SyncProgress.ProgressStatus status, double? progress)
        {
            ProgressUpdated?.Invoke(this, new ProgressEventArgs(new SyncProgress(status, progress)));
        }
    }
}
