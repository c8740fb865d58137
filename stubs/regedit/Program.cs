// Stand-in for Windows' regedit.exe, which can't be had here: `regedit.exe /s file.reg` imports the
// file into the registry (Mono's own). Keys of HKEY_CURRENT_USER and HKEY_LOCAL_MACHINE with string
// values, the only ones that ralvolor and the sample registration write; other lines (the header,
// blank lines, comments) are skipped.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace ralvolor.stubs
{
    class Program
    {
        private static readonly Regex keyLine = new Regex(@"^\[(HKEY_CURRENT_USER|HKEY_LOCAL_MACHINE)\\(.+)\]$");
        private static readonly Regex valueLine = new Regex(@"^""((?:[^""\\]|\\.)*)""=""((?:[^""\\]|\\.)*)""$");

        static int Main(string[] args)
        {
            if (args.Length != 2 || !args[0].Equals("/s", StringComparison.OrdinalIgnoreCase))
            {
                Console.Error.WriteLine("Használat: regedit.exe /s <fájl>.reg");
                return 1;
            }
            RegistryKey key = null;
            foreach (string fileLine in File.ReadAllLines(args[1]))
            {
                string line = fileLine.Trim();
                Match keyMatch = keyLine.Match(line);
                Match valueMatch = valueLine.Match(line);
                if (keyMatch.Success)
                {
                    key?.Close();
                    RegistryKey baseKey = keyMatch.Groups[1].Value == "HKEY_CURRENT_USER" ? Registry.CurrentUser : Registry.LocalMachine;
                    key = baseKey.CreateSubKey(keyMatch.Groups[2].Value);
                }
                else if (valueMatch.Success && key != null)
                {
                    key.SetValue(Unescape(valueMatch.Groups[1].Value), Unescape(valueMatch.Groups[2].Value));
                }
            }
            key?.Close();
            return 0;
        }

        private static string Unescape(string text)
        {
            return Regex.Replace(text, @"\\(.)", "$1");
        }
    }
}
