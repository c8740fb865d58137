/*
 * Installs and configures a PDF printing application for a billing client from a console run. Main
 * loads the settings, lets key=value arguments overwrite them and saves them back, then turns the
 * product setting into an enum or exits. If the environment reports the application missing, Main
 * finds the installer next to the executable or downloads it, runs it silently and waits for it to
 * exit. Main then reads the install path from the registry, runs a first start when needed, finds
 * the client instance by the vtk setting and creates the virtual printer, plus a conversion
 * profile and printer mapping when none exist. The product, registry and client lookup steps each
 * end the process with their own exit code when they fail.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Reflection;
using System.Text.RegularExpressions;

namespace ralvolor
{
    class Program
    {
        /// <summary>
        /// Holds the same dictionary instance that the config object returns, so later
        /// setSettingValue calls are visible here. Its lookups ignore case, so a cfg line "VTK=..."
        /// still satisfies settings["vtk"].
        /// </summary>
        private static Dictionary<string, string> settings;

        static void Main(string[] args)
        {
            // Help is shown only when there is exactly one argument. The regex is unanchored, so
            // it matches the pattern anywhere in the argument: "/help", "-?" and "x-helpy" all
            // show help and end the run before any logging or config work.
            if (args.Length == 1 && new Regex(@"(-\?|\/\?|-help|\/help)").Match(args[0]).Success)
            {
                DisplayHelp();
                return;
            }

            string curPath = Environment.CurrentDirectory;
            // Log files go to the working directory, which can differ from the executable's folder
            // where the cfg file is kept.
            TeldevikLogger.LogfileDir = curPath;
            TeldevikLogger.writeLog(LogEnum.INFO, "---------- TeldevikPDFcreator installer elindult. ----------");

            var cfg = new TeldevikConfig();
            // The constructor has already loaded the cfg file, or created it with default values,
            // before this line runs.
            settings = cfg.getSettings();

            TeldevikEnviroment enviroment = new TeldevikEnviroment();

            var progName = Assembly.GetExecutingAssembly().GetName().Name; 
            var progVerzio = Assembly.GetExecutingAssembly().GetName().Version;

            TeldevikLogger.writeLog(LogEnum.INFO, progName + "Program verzió: " + progVerzio);
            Console.WriteLine(progName + "Program verzió: " + progVerzio);
            TeldevikLogger.writeLog(LogEnum.INFO, "Operációs renszer: " + enviroment.OsName);
            Console.WriteLine("Operációs renszer: " + enviroment.OsName);
            Console.WriteLine();

            // Any argument other than the help form is read as a setting override. For example,
            // "vtk=1234567890 product=mu" replaces both values in memory and then in the cfg file.
            if (args.Length > 0)
            {
                TeldevikLogger.writeLog(LogEnum.INFO, "Beállítások feülírása a paracssori paraméterek alapján.. ");
                Console.WriteLine("Beállítások feülírása a paracssori paraméterek alapján.. ");
                Console.WriteLine();
                foreach (string arg in args)
                {
                    // The key is the text before the first '=' and the value is the text up to the
                    // next '='.
                    string[] paraArr = arg.Split('=');
                    cfg.setSettingValue(paraArr[0], paraArr[1]);
                }
                // Rewrites the cfg file with the merged settings, so the overrides also apply to
                // later runs that have no arguments.
                cfg.updateCfgFile();
            }

            TeldevikEnviroment.CliVTK = settings["vtk"];
            // Each single backslash becomes four. For example, c:\emailszamla\ turns into
            // c:\\\\emailszamla\\\\ before it is stored for the profile export path.
            TeldevikEnviroment.ConversionProfilePdfExportPath = settings["szpath"].Replace(@"\", @"\\\\");

            // The comparison ignores case, so "SZ7" and "sz7" both select SZ7. Any other value
            // logs an error and ends the process with the invalid-product exit code.
            switch (settings["product"].ToLower())
            {
                case "sz7":
                    enviroment.ProductType = ProductTypeEnum.SZ7;
                    break;
                case "mu":
                    enviroment.ProductType = ProductTypeEnum.MU;
                    break;
                case "qs":
                    enviroment.ProductType = ProductTypeEnum.QS;
                    break;
                default:
                    TeldevikLogger.writeLog(LogEnum.HIBA, "Hibás a megadott PRODUCT paraméter: " + settings["product"] + ". A telepítés nem folytatható.");
                    Console.WriteLine("Hibás a megadott PRODUCT paraméter: " + settings["product"] + ". A telepítés nem folytatható.");
                    Environment.Exit((int)ExitCodes.INVALID_PRODUCT_PARAMETER);
                    break;
            }

            if (enviroment.IsPDFcreatorInstalled.Equals(false))
            {
                TeldevikLogger.writeLog(LogEnum.INFO, "A PDFcreator program : NINCS Telepítve a számítógépen");
                Console.WriteLine("A PDFcreator program : NINCS Telepítve a számítógépen");
                Console.WriteLine();

                var pdfInstallerPath = curPath + "\\pdfcreator.exe";

                // Defaults to the version-5 download. Only an OS name containing "Windows 7"
                // switches to the version-4 download. The local file name is the same in both
                // cases.
                string uriToDl = enviroment.UriPDFcreator5;
                string installerFileName;
                string dlMessage;
                if (enviroment.OsName.Contains("Windows 7"))
                {
                    dlMessage = "Fájl letöltése innen: " + enviroment.UriPDFcreator4;
                    uriToDl = enviroment.UriPDFcreator4;
                    installerFileName = "pdfcreator.exe";
                }
                else
                {
                    installerFileName = "pdfcreator.exe";
                    dlMessage = "Fájl letöltése innen: " + enviroment.UriPDFcreator5;
                }

                // The download runs only when the installer is missing from the executable's
                // folder. The download target is built from the working directory instead.
                if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, installerFileName)))
                {
                    TeldevikLogger.writeLog(LogEnum.INFO, "A PDFcreator telepítője (pdfcreator.exe) nem található meg a ralvolor.exe mellett. Letöltése ide: " + pdfInstallerPath);
                    TeldevikLogger.writeLog(LogEnum.INFO, dlMessage);
                    Console.WriteLine("A PDFcreator telepítője (pdfcreator.exe) nem található meg a ralvolor.exe mellett. letöltése ide: " + pdfInstallerPath);
                    Console.WriteLine(dlMessage);
                    Console.WriteLine("Kérem várjon....");
                    Console.WriteLine();
                    TeldevikFileHandler.dlFile(uriToDl, pdfInstallerPath);
                }

                TeldevikLogger.writeLog(LogEnum.INFO, "A PDFcreator telepítője (pdfcreator.exe) megtalálható, futtatás " + pdfInstallerPath);
                Console.WriteLine("A PDFcreator telepítője (pdfcreator.exe) megtalálható, futtatás " + pdfInstallerPath);

                // Requests a very silent install in Hungarian with no icons and no optional
                // components, so no user input is needed.
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo()
                {
                    CreateNoWindow = false,
                    UseShellExecute = false,
                    FileName = "pdfcreator.exe",
                    WindowStyle = System.Diagnostics.ProcessWindowStyle.Normal,
                    LoadUserProfile = true,
                    Arguments = "/verysilent /NoIcons /Lang=hu /COMPONENTS=\"none\"",
                    ErrorDialog = true
                };

                try
                {

                    using (System.Diagnostics.Process pro = System.Diagnostics.Process.Start(startInfo))
                    {
                        // WaitForExit returns false after each 10-minute timeout, so the loop
                        // prints a progress line at the start and again after every 10 minutes. It
                        // waits as long as the installer keeps running.
                        do
                        {
                            if (!pro.HasExited)
                            {
                                pro.Refresh();
                                Console.WriteLine();
                                TeldevikLogger.writeLog(LogEnum.INFO, "A PDFcreator telepítése folyamatban....");
                                Console.WriteLine("A PDFcreator telepítése folyamatban.... Kérem Várjon!!");
                            }
                        } while (!pro.WaitForExit(1000*60*10));  //10 perc timeout
                        Console.WriteLine();
                        // A non-zero exit code is only logged. The run continues, and the registry
                        // check below decides whether installation really failed.
                        if (pro.ExitCode.Equals(0))
                        {
                            TeldevikLogger.writeLog(LogEnum.INFO, "A PDFcreator telepítő sikeresen lefutott.");
                            Console.WriteLine("A PDFcreator telepítő sikeresen lefutott.");
                            Console.WriteLine();
                        }
                        else
                        {
                            TeldevikLogger.writeLog(LogEnum.HIBA, "A PDFcreator telepítő hibát észlelet és a következő hibakóddal lépett ki: " + pro.ExitCode);
                            Console.WriteLine("A PDFcreator telepítő hibát észlelet és a következő hibakóddal lépett ki: {0}", pro.ExitCode);
                        }
                    }
                }
                catch (Exception)
                {
                    TeldevikLogger.writeLog(LogEnum.HIBA, "kivétel történt a pdfcreatorsetup futtatásakor. Exitcode:  {myProcess.ExitCode}");
                    // Rethrows after logging, so a failure to start the installer ends the program
                    // with the original exception.
                    throw;
                }
            }
            else
            {
                TeldevikLogger.writeLog(LogEnum.INFO, "A PDFcreator program: Telepítve van a számítógépen");
                Console.WriteLine("A PDFcreator program: Telepítve van a számítógépen");
                Console.WriteLine();
            }


            // The null-conditional returns null when the subkey is missing, and 'as String'
            // returns null when the value is not a string. Either case leads to the exit below.
            TeldevikEnviroment.PdfCreatorInstallPath = TeldevikEnviroment.baseKeyHKLM.OpenSubKey(TeldevikEnviroment.pdfCreatorRegKey)?.GetValue("ApplicationPath") as String;
            if (TeldevikEnviroment.PdfCreatorInstallPath == null)
            {
                TeldevikLogger.writeLog(LogEnum.HIBA, "A PDFcreator telepítési útvonala nem található a registryben. A telepítés nem folytatható.");
                Console.WriteLine("A PDFcreator telepítési útvonala nem található a registryben. A telepítés nem folytatható.");
                Environment.Exit((int)ExitCodes.PDFCREATOR_INSTALLATION_FAILED);
            }

            // Uses the same installed flag as the install branch above. The start-and-close run
            // lets the application load its initial settings before printers and profiles are
            // configured.
            if (!enviroment.IsPDFcreatorInstalled)
            {
                TeldevikLogger.writeLog(LogEnum.INFO, "PDFcerator első indítása, a kezdeti beállítások betöltése...");
                Console.WriteLine("PDFcerator első indítása, a kezdeti beállítások betöltése...");
                TeldevikEnviroment.StartAndClosePDFCreator();
            }

            TeldevikLogger.writeLog(LogEnum.INFO, "A telepített kliens program regisztrációs adatainak vizsgálata...");
            Console.WriteLine("A telepített kliens program regisztrációs adatainak vizsgálata...");
            Console.WriteLine();

            // When the lookup succeeds, the printer name used below is read from
            // PdfCreatorPrinterName. When it fails, the process exits with the
            // client-not-installed code.
            if (enviroment.createPdfPrinterNameByVtk())
            {
                Console.WriteLine("Sikerült megtalálni a programpéldányt a megadott VTK:  " + TeldevikEnviroment.CliVTK + " alapján.");
                TeldevikLogger.writeLog(LogEnum.INFO, "Sikerült megtalálni a programpéldányt a megadott VTK:  " + TeldevikEnviroment.CliVTK + " alapján.");
                Console.WriteLine("A PDFCreator virtuális nyomtató neve: " + TeldevikEnviroment.PdfCreatorPrinterName + ".");
                TeldevikLogger.writeLog(LogEnum.INFO, "A PDFCreator virtuális nyomtató neve: " + TeldevikEnviroment.PdfCreatorPrinterName);
                Console.WriteLine();
                Console.WriteLine("A telepítő megpróbálja telepíteni a virtuális nyomtatót");
                TeldevikLogger.writeLog(LogEnum.INFO, "A telepítő megpróbálja telepíteni a virtuális nyomtatót");
                Console.WriteLine();


                PdfCreatorHandler.installPdfCreatorVirtualPrinter(TeldevikEnviroment.PdfCreatorPrinterName);
                // A true result keeps the existing profile untouched. On false, the conversion
                // profile is added first and the printer mapping second.
                if (PdfCreatorHandler.createVirtualPrinterMapping(TeldevikEnviroment.PdfCreatorPrinterName))
                {
                    Console.WriteLine("A profil már létezik. A profilbeállítások módosítását a pdfcreator programon belül teheti meg.");
                    TeldevikLogger.writeLog(LogEnum.INFO, "A profil már létezik. A profilbeállítások módosítását a pdfcreator programon belül teheti meg.");
                }
                else
                {
                    PdfCreatorHandler.addConversionProfile();
                    PdfCreatorHandler.addPrinterMapping();
                }
            }
            else
            {
                Console.WriteLine("NEM Sikerült megtalálni a programpéldányt a megadott VTK:  " + settings["vtk"] + " alapján. A telepítés nem folytatható.");
                TeldevikLogger.writeLog(LogEnum.INFO, "NEM Sikerült megtalálni a programpéldányt a megadott VTK:  " + settings["vtk"] + " alapján. A telepítés nem folytatható.");
                Environment.Exit((int)ExitCodes.SZ7CLINET_NOT_INSTALLED);
            }
            TeldevikLogger.writeLog(LogEnum.INFO, "---------- TeldevikPDFcreator installer befejeződdött. ----------");
            Console.WriteLine();
            Console.WriteLine("A telepítés véget ért. A telepítő hamarosán bezárul.");
        }

        /// <summary>
        /// Prints usage text and blocks until a key is pressed. Main returns right after this, so
        /// help never changes the cfg file.
        /// </summary>
        private static void DisplayHelp()
        {
            Console.WriteLine("A telepítő célájla, hogy PDFcreator programot telepítse és beállítsa az számlázó program használatához.");
            Console.WriteLine("A program használati pramétereit ralvolor.cfg fájlban vagy parancssori paraméterként lehet megadni.");
            Console.WriteLine("Amennyiben a cfg fájl nem létezik a prgram első futásnál legenerálja. A prancssori paraméterek felülírják a cfg fájlban megadott paramétereket");
            Console.WriteLine();
            Console.WriteLine("Program használat:");
            Console.WriteLine("  ralvolor.exe ");
            Console.WriteLine();    
            Console.WriteLine("  ralvolor.exe  [options]"); 
            Console.WriteLine();
            Console.WriteLine("Options:");
            Console.WriteLine("  vtk=<value>    : A kliens VTK paraméter");
            Console.WriteLine("  product=<value>: A product paraméter lehetséges értékei sz7 mu qs");
            Console.WriteLine("  szpath=<value> : A számlapdf metnési helye");
            Console.WriteLine();
            Console.WriteLine("Example:");
            Console.WriteLine();
            Console.WriteLine(@"ralvolor.exe"); 
            Console.WriteLine();
            // The doubled backslashes in the example reach the console as typed, because the
            // literal is verbatim.
            Console.WriteLine(@"ralvolor.exe vtk=1111111115 product=sz7 szpath=""c:\\email szamla\\""");
            Console.WriteLine("Press any key to exit...");
            Console.ReadKey();
        }
    }
}
