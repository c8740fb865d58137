using System;
using System.Diagnostics;
using System.IO;

namespace ralvolor.Tests
{
    /// <summary>
    /// A folder of its own that holds ralvolor.exe, as a user gets it, with a registry of its own:
    /// HKLM under MONO_REGISTRY_PATH, HKCU under HOME.
    /// </summary>
    class Ralvolor
    {
        public readonly string Dir;

        public Ralvolor()
        {
            Dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "runs", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Dir);
            foreach (string file in new[] { "ralvolor.exe", "System.Management.dll" })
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
            var startInfo = new ProcessStartInfo("mono", "ralvolor.exe " + arguments)
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
            startInfo.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
            startInfo.EnvironmentVariables["HOME"] = Dir;
            startInfo.EnvironmentVariables["LANG"] = "C.UTF-8";
            using (Process process = Process.Start(startInfo))
            {
                process.StandardInput.WriteLine();
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
