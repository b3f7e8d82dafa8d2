/*
 * Reads the software container named by BlobConnectionString in App.config: it deserializes the
 * manifest, finds the highest version folder published for a software, and lists release notes as
 * ReleaseNote objects that each download their own blob. Every use of Container builds a new
 * client from the connection string, so callers share no client state. FolderLocation names a temp
 * folder for opened notes, and CleanUp deletes the files in it.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;

namespace Valdefen.TalbeNo.Core
{
    /// <summary>
    /// The container "software": the manifest, Name/version/files for each published version,
    /// and Name/ReleaseNotes/note.pdf for a catalogue's or preset's release notes.
    /// </summary>
    public static class Blob
    {
        internal const string ManifestName = "Manifest.xml";

        internal static BlobContainerClient Container =>
            new BlobContainerClient(ConfigurationManager.AppSettings["BlobConnectionString"], "software");

        public static AvailableSoftware GetAvailableSoftware()
        {
            using (var stream = Container.GetBlobClient(ManifestName).OpenRead())
            {
                return (AvailableSoftware)new XmlSerializer(typeof(AvailableSoftware)).Deserialize(stream);
            }
        }

        /// <summary>
        /// The highest version published for the software; null when none is.
        /// </summary>
        public static Version GetPackageVersion(Software software)
        {
            var prefix = software.Name + "/";
            // Lists only the first level under Name/ and parses each folder name as a Version. A
            // folder such as ReleaseNotes gives null, which Max skips, and Max returns null when
            // nothing is left. Versions compare numerically, so 10.0.1 beats 9.5 and 2.0.
            return Container.GetBlobsByHierarchy(new GetBlobsByHierarchyOptions { Delimiter = "/", Prefix = prefix })
                .Where(x => x.IsPrefix)
                .Select(x => Version.TryParse(x.Prefix.Substring(prefix.Length).TrimEnd('/'), out var version) ? version : null)
                .Max();
        }

        public static IEnumerable<IReleaseNote> ReleaseNotes(Software software)
        {
            // This is a flat listing of every blob under the prefix, and ToList runs the query
            // before returning.
            return Container.GetBlobs(new GetBlobsOptions { Prefix = software.Name + "/ReleaseNotes/" })
                .Select(x => new ReleaseNote(x.Name))
                .ToList();
        }

        public class ReleaseNote : IReleaseNote
        {
            private readonly string _blobName;

            public ReleaseNote(string blobName)
            {
                _blobName = blobName;
                // Name drops the folders and the extension, so Name/ReleaseNotes/Spring.pdf gives
                // Spring.
                Name = Path.GetFileNameWithoutExtension(blobName);
            }

            /// <summary>
            /// Where the opened notes are written, under %TEMP%.
            /// </summary>
            public static string FolderLocation => Path.Combine(Path.GetTempPath(), "Valdefen", "TalbeNo", "ReleaseNotes");

            public string Name { get; }

            public byte[] Download()
            {
                // If the blob was removed after listing, or any other request fails, the result is
                // null rather than an exception.
                try
                {
                    return Container.GetBlobClient(_blobName).DownloadContent().Value.Content.ToArray();
                }
                catch (RequestFailedException)
                {
                    return null;
                }
            }

            /// <summary>
            /// Empties FolderLocation; a note still open in a viewer stays until the next start.
            /// </summary>
            public static void CleanUp()
            {
                if (!Directory.Exists(FolderLocation)) return;
                foreach (var file in Directory.GetFiles(FolderLocation))
                {
                    // Each deletion is tried on its own, so one locked file does not stop the
                    // rest.
                    try
                    {
                        File.Delete(file);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
    }
}
