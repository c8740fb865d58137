/*
 * Gives each test an isolated ralvolor run: a fresh folder, Mono started in it with an environment
 * that moves both registry hives into that folder, and a reader that takes values straight from
 * Mono's registry files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ralvolor.Tests
{
    /// <summary>
    /// A folder of its own that holds ralvolor.exe and the stand-ins beside it, as the build leaves them,
    /// with a registry of its own: HKLM under MONO_REGISTRY_PATH, HKCU under HOME.
    /// </summary>
    class Ralvolor
    {
        public readonly string Dir;
        public string HttpProxy;

        public Ralvolor()
        {
            // The GUID in N format, 32 hex digits, keeps each instance's folder, and so its
            // registry, apart from every other.
            Dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runs", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            foreach (string file in new[] { "ralvolor.exe", "System.Management.dll", "pdfcreator.exe", "regedit.exe", "teldevik-kliensek.reg" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file), Path.Combine(Dir, file));
            }
        }

        public string CfgPath
        {
            get { return Path.Combine(Dir, "ralvolor.cfg"); }
        }

        public int Run(string arguments, out string output)
        {
            return Mono("ralvolor.exe " + arguments, out output);
        }

        public int Mono(string commandLine, out string output)
        {
            var startInfo = new ProcessStartInfo("mono", commandLine)
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // MONO_IOMAP=all lets Mono resolve Windows-style paths, with backslashes and any
            // letter case, to files in the folder.
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            // HKLM is kept under Dir/registry and HKCU under HOME/.mono/registry, the same places
            // RegistryValue reads.
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
            startInfo.EnvironmentVariables["HOME"] = Dir;
            // The child gets a UTF-8 locale, which the accented messages the tests assert on need.
            startInfo.EnvironmentVariables["LANG"] = "C.UTF-8";
            if (HttpProxy != null)
            {
                startInfo.EnvironmentVariables["http_proxy"] = HttpProxy;
            }
            using (Process process = Process.Start(startInfo))
            {
                // An empty line answers a read of standard input, such as a wait after the exit
                // prompt the help test expects.
                process.StandardInput.WriteLine();
                // Output is read to the end before waiting, so a full pipe can't block the child.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>A string value as Mono keeps it: a folder a key, named in lower case, its values in values.xml.</summary>
        public string RegistryValue(string key, string name)
        {
            // Every part of the key path is lowercased but the value name is not;
            // ConversionProfiles plus \1 becomes
            // Dir/.mono/registry/CurrentUser/software/pdfforge/pdfcreator/settings/conversionprofiles/1/values.xml.
            string[] parts = key.ToLowerInvariant().Split('\\');
            string store = parts[0] == "hkey_local_machine" ? Path.Combine(Dir, "registry", "LocalMachine") : Path.Combine(Dir, ".mono", "registry", "CurrentUser");
            string valuesFile = Path.Combine(new[] { store }.Concat(parts.Skip(1)).Concat(new[] { "values.xml" }).ToArray());
            // Null when the key's file is missing or holds no value of that name.
            return File.Exists(valuesFile)
                ? XDocument.Load(valuesFile).Root.Elements("value").Where(value => (string)value.Attribute("name") == name).Select(value => value.Value).FirstOrDefault()
                : null;
        }
    }
}
