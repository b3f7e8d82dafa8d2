using System;
using System.IO;

namespace Valdefen.TalbeNo.Core
{
    public enum SoftwareType
    {
        Package,
        Plugin,
        Catalogue,
        Preset
    }

    /// <summary>
    /// One entry of the manifest in blob storage; its published versions live under Name.
    /// </summary>
    public class Software
    {
        /// <summary>
        /// The file in the local folder that records the synced version.
        /// </summary>
        internal const string VersionFile = "TalbeNo.version";

        public string Name { get; set; }
        public string SoftwareName { get; set; }
        public SoftwareType Type { get; set; }
        public string ReleaseNotesLink { get; set; }
        public byte[] Image { get; set; }

        /// <summary>
        /// %APPDATA%\Valdefen\TalbeNo\Catalogues\Name, or ...\Presets\Name for a preset.
        /// </summary>
        internal string LocalFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Valdefen", "TalbeNo", Type == SoftwareType.Preset ? "Presets" : "Catalogues", Name);

        public Version GetLocalCatalogueVersion() => GetSyncedVersion();

        public Version GetPresetVersion() => GetSyncedVersion();

        /// <summary>
        /// Null when the software was never synced.
        /// </summary>
        private Version GetSyncedVersion()
        {
            var file = Path.Combine(LocalFolder, VersionFile);
            return File.Exists(file) && Version.TryParse(File.ReadAllText(file), out var version) ? version : null;
        }
    }
}
