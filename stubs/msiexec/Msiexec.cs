// Stand-in for Windows Installer (msiexec), which can't be had here. "msiexec /i FILE" installs a
// stand-in package: FILE holds KEY=VALUE lines (DisplayName, DisplayVersion, ...), and each is
// written as a value of the Uninstall record named by its DisplayName, in Mono's own registry.
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;

internal static class Msiexec
{
    private static int Main(string[] args)
    {
        if (args.Length != 2 || !string.Equals(args[0], "/i", StringComparison.OrdinalIgnoreCase))
        {
            Console.Error.WriteLine("usage: msiexec /i FILE");
            return 1639;
        }

        var values = File.ReadAllLines(args[1])
            .Select(x => x.Split(new[] { '=' }, 2))
            .Where(x => x.Length == 2)
            .ToDictionary(x => x[0].Trim(), x => x[1].Trim());
        using (var record = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + values["DisplayName"]))
        {
            foreach (var value in values)
                record.SetValue(value.Key, value.Value);
        }
        return 0;
    }
}
