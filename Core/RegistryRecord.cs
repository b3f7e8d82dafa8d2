/*
 * Looks up the installed version of a program in the machine-wide Uninstall registry records,
 * matching DisplayName exactly.
 */
using System;
using Microsoft.Win32;

namespace Valdefen.TalbeNo.Core
{
    public static class RegistryRecord
    {
        /// <summary>
        /// The DisplayVersion of the Uninstall record whose DisplayName is softwareName; null when
        /// there is none.
        /// </summary>
        public static Version GetRegistryRecordVersion(string softwareName)
        {
            using (var uninstall = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall"))
            {
                // A missing Uninstall key means nothing is installed.
                if (uninstall == null) return null;
                foreach (var name in uninstall.GetSubKeyNames())
                {
                    using (var record = uninstall.OpenSubKey(name))
                    {
                        // The first record whose DisplayName matches decides the result. If its
                        // DisplayVersion is missing or is not a version, null is returned without
                        // trying later records.
                        if (record?.GetValue("DisplayName") as string != softwareName) continue;
                        return Version.TryParse(record.GetValue("DisplayVersion") as string, out var version) ? version : null;
                    }
                }
            }
            return null;
        }
    }
}
