// Stand-in for PDFCreator, which can't be had here: its installer, the installed program and its
// PrinterHelper.exe in one small program, chosen by the arguments it is started with.
//   pdfcreator.exe /verysilent ...           the installer: copies itself into the PDFCreator folder beside
//                                            it, as pdfcreator.exe and PrinterHelper.exe, and registers it
//   pdfcreator.exe                           the program: writes its first settings at its first start,
//                                            then runs until it is closed
//   PrinterHelper.exe addprinter name="X"    adds printer X; exit code 2 when it is already there
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

namespace ralvolor.stubs
{
    class Program
    {
        private static readonly string settingsRegKey = "SOFTWARE\\pdfforge\\PDFCreator\\Settings";

        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                RunProgram();
                return 0;
            }
            if (args[0].Equals("/verysilent", StringComparison.OrdinalIgnoreCase))
            {
                return Install();
            }
            if (args.Length == 2 && args[0] == "addprinter" && args[1].StartsWith("name="))
            {
                return AddPrinter(args[1].Substring("name=".Length));
            }
            Console.Error.WriteLine("Ismeretlen parancs: " + string.Join(" ", args));
            return 1;
        }

        private static int Install()
        {
            string installPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PDFCreator") + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(installPath);
            foreach (string fileName in new[] { "pdfcreator.exe", "PrinterHelper.exe" })
            {
                File.Copy(Assembly.GetExecutingAssembly().Location, installPath + fileName, true);
            }
            using (RegistryKey uninstallKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\PDFCreator"))
            {
                uninstallKey.SetValue("DisplayName", "PDFCreator");
            }
            using (RegistryKey programKey = Registry.LocalMachine.CreateSubKey("SOFTWARE\\pdfforge\\PDFCreator\\Program"))
            {
                programKey.SetValue("ApplicationPath", installPath);
            }
            return 0;
        }

        private static void RunProgram()
        {
            if (Registry.CurrentUser.OpenSubKey(settingsRegKey) == null)
            {
                string profileGuid = Guid.NewGuid().ToString();
                SetValues(settingsRegKey + "\\ConversionProfiles", "numClasses", "1");
                SetValues(settingsRegKey + "\\ConversionProfiles\\0", "Name", "Alapértelmezett profil", "Guid", profileGuid);
                SetValues(settingsRegKey + "\\ApplicationSettings\\PrinterMappings", "numClasses", "1");
                SetValues(settingsRegKey + "\\ApplicationSettings\\PrinterMappings\\0", "PrinterName", "PDFCreator", "ProfileGuid", profileGuid);
            }
            Thread.Sleep(Timeout.Infinite);
        }

        /// <param name="namesAndValues">name, value, name, value...</param>
        private static void SetValues(string subKey, params string[] namesAndValues)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey))
            {
                for (int i = 0; i < namesAndValues.Length; i += 2)
                {
                    key.SetValue(namesAndValues[i], namesAndValues[i + 1]);
                }
                key.Flush();
            }
        }

        private static int AddPrinter(string name)
        {
            string printerRegKey = "SYSTEM\\CurrentControlSet\\Control\\Print\\Printers\\" + name;
            if (Registry.LocalMachine.OpenSubKey(printerRegKey) != null)
            {
                return 2;
            }
            using (RegistryKey printerKey = Registry.LocalMachine.CreateSubKey(printerRegKey))
            {
                printerKey.SetValue("Name", name);
            }
            return 0;
        }
    }
}
