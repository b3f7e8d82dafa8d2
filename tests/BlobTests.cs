/*
 * Tests Blob against the container that App.config names, using a fresh software name each time so
 * blobs left from other runs cannot match. One test checks manifest parsing and latest-version
 * picking; the other checks release-note listing, download, a failed download and cleanup.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Valdefen.TalbeNo.Core;
using Xunit;

namespace Valdefen.TalbeNo.Tests
{
    public class BlobTests
    {
        [Fact]
        public void ListsTheManifestWithTheLatestVersionOfEach()
        {
            var package = Storage.NewSoftware(SoftwareType.Package);
            var catalogue = Storage.NewSoftware(SoftwareType.Catalogue);
            // XmlSerializer reads Type by its enum name and Image as base64. The catalogue entry
            // leaves SoftwareName and Image out, so they stay null.
            Storage.Publish("Manifest.xml", $@"<AvailableSoftware><Softwares>
                <Software><Name>{package.Name}</Name><SoftwareName>{package.SoftwareName}</SoftwareName><Type>Package</Type>
                    <ReleaseNotesLink>https://notes.example/package</ReleaseNotesLink><Image>AQID</Image></Software>
                <Software><Name>{catalogue.Name}</Name><Type>Catalogue</Type></Software>
                </Softwares></AvailableSoftware>");
            // As text, 9.5 sorts last, so expecting 10.0.1 shows that versions are compared
            // numerically.
            foreach (var version in new[] { "2.0", "10.0.1", "9.5" })
                Storage.Publish($"{package.Name}/{version}/setup.msi", "DisplayName=" + package.SoftwareName);
            // The catalogue's only folder is ReleaseNotes, which does not parse as a version, so
            // GetPackageVersion gives null for it.
            Storage.Publish($"{catalogue.Name}/ReleaseNotes/Spring.pdf", "%PDF");

            var softwares = Blob.GetAvailableSoftware().Softwares;

            Assert.Equal(new[] { package.Name, catalogue.Name }, softwares.Select(x => x.Name));
            Assert.Equal(package.SoftwareName, softwares[0].SoftwareName);
            Assert.Equal(SoftwareType.Package, softwares[0].Type);
            Assert.Equal("https://notes.example/package", softwares[0].ReleaseNotesLink);
            Assert.Equal(new byte[] { 1, 2, 3 }, softwares[0].Image);
            Assert.Equal(SoftwareType.Catalogue, softwares[1].Type);
            Assert.Null(softwares[1].Image);
            Assert.Equal(new Version(10, 0, 1), Blob.GetPackageVersion(softwares[0]));
            Assert.Null(Blob.GetPackageVersion(softwares[1]));
        }

        [Fact]
        public void ReleaseNotesAreListedByNameDownloadedAndCleanedUp()
        {
            var catalogue = Storage.NewSoftware(SoftwareType.Catalogue);
            Storage.Publish($"{catalogue.Name}/ReleaseNotes/Spring.pdf", "%PDF spring");
            Storage.Publish($"{catalogue.Name}/ReleaseNotes/Autumn.pdf", "%PDF autumn");

            var notes = Blob.ReleaseNotes(catalogue).ToList();

            // Blob listings come back in name order, so Autumn comes before Spring.
            Assert.Equal(new[] { "Autumn", "Spring" }, notes.Select(x => x.Name));
            Assert.Equal("%PDF spring", Encoding.UTF8.GetString(notes[1].Download()));
            // Deleting the blob after it was listed makes that note's Download return null.
            Storage.Container.DeleteBlob($"{catalogue.Name}/ReleaseNotes/Autumn.pdf");
            Assert.Null(notes[0].Download());

            // A file placed in the notes folder must be gone after CleanUp.
            Directory.CreateDirectory(Blob.ReleaseNote.FolderLocation);
            File.WriteAllText(Path.Combine(Blob.ReleaseNote.FolderLocation, "Spring.pdf"), "%PDF spring");
            Blob.ReleaseNote.CleanUp();
            Assert.Empty(Directory.GetFiles(Blob.ReleaseNote.FolderLocation));
        }
    }
}
