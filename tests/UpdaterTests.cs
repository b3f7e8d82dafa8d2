/*
 * Checks that Updater sees an update only when a version above Core's assembly version is
 * published, and that installing it leaves that version in the Uninstall record.
 */
using System;
using System.Threading.Tasks;
using Azure.Storage.Blobs.Models;
using Valdefen.TalbeNo.Core;
using Xunit;

namespace Valdefen.TalbeNo.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public async Task NewerPublishedVersionIsFoundAndInstalled()
        {
            // The app's blobs live under the fixed name TalbeNo, so versions from earlier runs are
            // deleted first.
            foreach (var blob in Storage.Container.GetBlobs(new GetBlobsOptions { Prefix = "TalbeNo/" }))
                Storage.Container.DeleteBlob(blob.Name);
            var running = typeof(Updater).Assembly.GetName().Version;
            Storage.Publish($"TalbeNo/{running}/TalbeNo.msi", $"DisplayName=TalbeNo\nDisplayVersion={running}\n");
            Assert.False(Updater.UpdateAvailable());

            // Major+1 makes this version newer whatever the random minor is.
            var newer = new Version(running.Major + 1, new Random().Next(65535));
            Storage.Publish($"TalbeNo/{newer}/TalbeNo.msi", $"DisplayName=TalbeNo\nDisplayVersion={newer}\n");
            Assert.True(Updater.UpdateAvailable());

            await Updater.InstallUpdate();

            Assert.Equal(newer, RegistryRecord.GetRegistryRecordVersion("TalbeNo"));
        }
    }
}
