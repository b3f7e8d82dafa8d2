/*
 * Runs real syncs against the configured container with a fresh software each time. It covers
 * copying catalogues and presets, keeping the old catalogue after a failed sync, installing a
 * package's .msi, and getting no syncer when nothing is published. The Sync helper checks that a
 * syncer is registered as current from its creation until its sync ends.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Valdefen.TalbeNo.Core;
using Valdefen.TalbeNo.Core.Sync;
using Xunit;

namespace Valdefen.TalbeNo.Tests
{
    public class SyncTests
    {
        /// <summary>
        /// Starts or joins a sync as a row's Update command does, and records each report with
        /// whether the syncer was current at that moment.
        /// </summary>
        private static async Task<List<(SyncProgress.ProgressStatus Status, double? Progress, bool Current)>> Sync(Software software)
        {
            var reports = new List<(SyncProgress.ProgressStatus, double?, bool)>();
            var syncer = Syncer.CurrentSyncer(software) ?? Syncer.CreateSyncer(software);
            Assert.Same(syncer, Syncer.CurrentSyncer(software));
            // The last report is recorded with Current false, because Sync removes itself from the
            // running list before raising the final StateChange.
            syncer.ProgressUpdated += (sender, e) =>
                reports.Add((e.Progress.Status, e.Progress.Progress, Syncer.CurrentSyncer(software) == syncer));
            await syncer.Sync();
            Assert.Null(Syncer.CurrentSyncer(software));
            return reports;
        }

        /// <summary>
        /// Repeats Software.LocalFolder, which is internal to Core.
        /// </summary>
        private static string LocalFolder(Software software)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Valdefen", "TalbeNo",
                software.Type == SoftwareType.Preset ? "Presets" : "Catalogues", software.Name);
        }

        [Theory]
        [InlineData(SoftwareType.Catalogue)]
        [InlineData(SoftwareType.Preset)]
        public async Task SyncCopiesTheLatestVersionIntoTheLocalFolder(SoftwareType type)
        {
            var software = Storage.NewSoftware(type);
            // Version 1.0 is older, so old.txt must not appear. Files under 1.1/ keep their
            // subpath, so items/a.txt lands in an items folder.
            Storage.Publish($"{software.Name}/1.0/old.txt", "old");
            Storage.Publish($"{software.Name}/1.1/items/a.txt", "a");
            Storage.Publish($"{software.Name}/1.1/b.txt", "b");
            Func<Version> localVersion = type == SoftwareType.Preset ? (Func<Version>)software.GetPresetVersion : software.GetLocalCatalogueVersion;
            Assert.Null(localVersion());

            var reports = await Sync(software);

            Assert.Equal(new Version(1, 1), localVersion());
            Assert.Equal("a", File.ReadAllText(Path.Combine(LocalFolder(software), "items", "a.txt")));
            Assert.Equal("b", File.ReadAllText(Path.Combine(LocalFolder(software), "b.txt")));
            Assert.False(File.Exists(Path.Combine(LocalFolder(software), "old.txt")));
            // Two files give progress 100*1/2 = 50 and then 100*2/2 = 100, between the two
            // StateChange reports.
            Assert.Equal(new (SyncProgress.ProgressStatus, double?, bool)[]
            {
                (SyncProgress.ProgressStatus.StateChange, null, true),
                (SyncProgress.ProgressStatus.Sync, 50, true),
                (SyncProgress.ProgressStatus.Sync, 100, true),
                (SyncProgress.ProgressStatus.StateChange, null, false)
            }, reports);
        }

        [Fact]
        public async Task FailedSyncLeavesTheCatalogueAsItWas()
        {
            var catalogue = Storage.NewSoftware(SoftwareType.Catalogue);
            Storage.Publish($"{catalogue.Name}/1.0/a.txt", "a");
            await Sync(catalogue);
            Storage.Publish($"{catalogue.Name}/2.0/a.txt", "changed");
            // A file at the staging path passes the Directory.Exists check without being removed,
            // and creating the staging directory over it throws. The sync therefore fails before
            // touching the 1.0 folder.
            File.WriteAllText(LocalFolder(catalogue) + ".sync", "a file where the sync stages its download");

            var reports = await Sync(catalogue);

            Assert.Equal(SyncProgress.ProgressStatus.StateChange, reports.Last().Status);
            Assert.Equal(new Version(1, 0), catalogue.GetLocalCatalogueVersion());
            Assert.Equal("a", File.ReadAllText(Path.Combine(LocalFolder(catalogue), "a.txt")));
        }

        [Fact]
        public async Task InstallRunsTheMsiOfTheLatestVersion()
        {
            var package = Storage.NewSoftware(SoftwareType.Package);
            Storage.Publish($"{package.Name}/1.2.3/setup.msi", $"DisplayName={package.SoftwareName}\nDisplayVersion=1.2.3\n");
            // The record must not exist before the install, so a later match can only come from
            // this sync.
            Assert.Null(RegistryRecord.GetRegistryRecordVersion(package.SoftwareName));

            var reports = await Sync(package);

            Assert.Equal(new Version(1, 2, 3), RegistryRecord.GetRegistryRecordVersion(package.SoftwareName));
            // Reports run StateChange, 100, NaN while the installer runs, then StateChange, so the
            // second-to-last report is the NaN.
            Assert.True(double.IsNaN(reports[reports.Count - 2].Progress.Value));
        }

        [Fact]
        public void NothingPublishedGivesNoSyncer()
        {
            // With no version folder, GetPackageVersion returns null, so no syncer is created or
            // registered.
            Assert.Null(Syncer.CreateSyncer(Storage.NewSoftware(SoftwareType.Plugin)));
        }
    }
}
