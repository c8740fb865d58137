/*
 * Gathers the machine-specific settings for the save and PDF setup. The constructor picks the 32-
 * or 64-bit registry views, the system folder and the registry paths. It reads szssrv.xml for the
 * database and archive homes, writes an altered copy into the archive home, lists which known
 * system files exist, and checks once whether the PDF printer program is installed. Callers then
 * read these values through properties, export registry trees with regedit, derive a printer name
 * from the client entry matching CliVTK, test installed software through the Uninstall keys, and
 * start and close the PDF program. The base registry keys and most PDF settings are static, so
 * they are shared process-wide and hold nothing until a constructor or a caller sets them.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Xml;
using System.Xml.Schema;

namespace ralvolor
{
    class TeldevikEnviroment
    {
        private readonly bool is64bit;
        private string sysPath;
        private readonly List<string> possibleSysFiles;
        /// <summary>
        /// Subset of possibleSysFiles that existed when the constructor ran, kept in the same
        /// order; the setter lets callers replace it.
        /// </summary>
        private List<string> sysFilesToCompress;
        private readonly string uri7zip = "http://downloads.example/userfiles/file/wmf/7zr.exe";
        private readonly string uriPDFcreator4 = "http://downloads.example/userfiles/file/wmf/pdfszamla/PDFCreator4Setup.exe";
        private readonly string uriPDFcreator5 = "http://downloads.example/userfiles/file/wmf/pdfszamla/PDFCreator5Setup.exe";
        private readonly string uriTaskSchedulerDll = "http://downloads.example/userfiles/file/wmf/szsmentes/Microsoft.Win32.TaskScheduler.dll";
        private readonly string osName;
        private readonly string szssrvXmlName;
        private readonly string szssrvXmlPath;
        /// <summary>
        /// Path of the altered szssrv.xml copy in the archive home; stays null when szssrv.xml is
        /// absent from the system folder.
        /// </summary>
        private string dummyXmlPath;
        private readonly XmlDocument szssrvXmlDoc;
        private readonly XmlNodeList dbServiceNodes;
        private readonly string raimaDbHome;
        private readonly string raimaArchHome;
        /// <summary>
        /// Opened in the registry view matching the OS; being static, every new instance reopens
        /// and overwrites them, and they are null until a constructor has run.
        /// </summary>
        public static RegistryKey baseKeyHKLM;
        public static RegistryKey baseKeyHKCU;

        /// <summary>
        /// Full hive-prefixed paths in the form regedit /e expects, used by exportTeldevikRegKeys.
        /// </summary>
        private readonly string szsregkey;
        private readonly string indasregkey;
        private readonly string szsdbcliregkey;
        /// <summary>
        /// Paths relative to baseKeyHKLM, one per ProductTypeEnum value, whose subkeys are searched
        /// for the client entry.
        /// </summary>
        private readonly string sz7ClientsregKey;
        private readonly string muClientsregKey;
        private readonly string qsClientsregKey;
        private ProductTypeEnum productType;
        public static string pdfCreatorRegKey;
        /// <summary>
        /// Set by createPdfPrinterNameByVtk as the last segment of the matched client key, then
        /// '-', then CliVTK.
        /// </summary>
        private static string pdfCreatorPrinterName;
        private static readonly string pdfCreatorPrinterMappingsRegKey = "SOFTWARE\\pdfforge\\PDFCreator\\Settings\\ApplicationSettings\\PrinterMappings";
        private static string virtualPrintersMappingsPcs;
        private static readonly string pdfCreatorConversionProfilesRegKey = "SOFTWARE\\pdfforge\\PDFCreator\\Settings\\ConversionProfiles";
        private static string conversionProfilesPcs;
        private static string conversionProfileUUID;
        private static string conversionProfileName;
        private static string conversionProfilePdfExportPath;
        private static string pdfCreatorInstallPath;



        /// <summary>
        /// Registry value name compared against CliVTK in each client subkey.
        /// </summary>
        private readonly string VTKRegAtrName = "Ident";

        /// <summary>
        /// Computed once in the constructor; installing the program later does not update it.
        /// </summary>
        private readonly bool isPDFcreatorInstalled;

        private static string cliVTK;

        public TeldevikEnviroment()
        {
            // On a 64-bit OS the files are taken from the 32-bit system folder (SystemX86), and
            // the product keys are read under WOW6432Node through the 64-bit view, so both
            // branches reach the same 32-bit registry data.
            is64bit = Environment.Is64BitOperatingSystem;
            if (is64bit)
            {
                baseKeyHKLM = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                baseKeyHKCU = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                sysPath = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
                szsregkey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\3TELDEVIK";
                indasregkey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\SOLSAZO";
                szsdbcliregkey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\WOW6432Node\\SZDBCLIENTS";
                sz7ClientsregKey = "SOFTWARE\\Wow6432Node\\3TELDEVIK\\SETUP\\Product\\SZERVIZ7\\Module";
                muClientsregKey = "SOFTWARE\\Wow6432Node\\3TELDEVIK\\SETUP\\Product\\MODUPROU\\Module";
                qsClientsregKey = "SOFTWARE\\Wow6432Node\\3TELDEVIK\\SETUP\\Product\\QSERVICE\\Module";
                pdfCreatorRegKey = "SOFTWARE\\pdfforge\\PDFCreator\\Program";

            }
            else //32 bites operációs rendszerkörnyezet esetén a System mappába lehet belépni
            {
                baseKeyHKLM = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                baseKeyHKCU = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                sysPath = Environment.GetFolderPath(Environment.SpecialFolder.System);
                szsregkey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\3TELDEVIK";
                indasregkey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\SOLSAZO";
                szsdbcliregkey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\SZDBCLIENTS";
                sz7ClientsregKey = "SOFTWARE\\3TELDEVIK\\SETUP\\Product\\SZERVIZ7\\Module";
                muClientsregKey = "SOFTWARE\\3TELDEVIK\\SETUP\\Product\\MODUPROU\\Module";
                qsClientsregKey = "SOFTWARE\\3TELDEVIK\\SETUP\\Product\\QSERVICE\\Module";
                pdfCreatorRegKey = "SOFTWARE\\pdfforge\\PDFCreator\\Program";

            }

            // GetOSName queries WMI; if no Win32_OperatingSystem instance is returned, First()
            // throws and construction fails.
            osName = GetOSName();

            szssrvXmlName = "szssrv.xml";
            szssrvXmlPath = Path.Combine(sysPath, szssrvXmlName);

            // When szssrv.xml is missing, szssrvXmlDoc, raimaDbHome, raimaArchHome, dbServiceNodes
            // and dummyXmlPath all stay null.
            if (File.Exists(szssrvXmlPath))
            {
                szssrvXmlDoc = new XmlDocument();
                szssrvXmlDoc.Load(szssrvXmlPath);
                // The document needs a serverparams root holding an szssrv element with
                // archivehome and dbhome attributes; otherwise this line or the next two throw.
                XmlNode serverParamsNode = szssrvXmlDoc.SelectSingleNode("serverparams").SelectSingleNode("szssrv");

                raimaArchHome = serverParamsNode.Attributes["archivehome"].Value;
                raimaDbHome = serverParamsNode.Attributes["dbhome"].Value;

                // Selects every element anywhere in the document that carries a dbstartcheck
                // attribute.
                dbServiceNodes = szssrvXmlDoc.SelectNodes("//*[@dbstartcheck]");

                // Every such attribute is overwritten with this fixed value in memory only; the
                // source file in the system folder is never saved.
                string value = "1111111111";
                dummyXmlPath = Path.Combine(raimaArchHome, szssrvXmlName);
                foreach (XmlNode node in dbServiceNodes)
                {
                    // Each matched element is looked up again by name under
                    // serverparams/databases, so it must be a direct child there; otherwise
                    // SelectSingleNode returns null and this line throws.
                    szssrvXmlDoc.SelectSingleNode("serverparams/databases/" + node.Name).Attributes["dbstartcheck"].Value = value;
                }

                // The altered document is saved as szssrv.xml in the archive home, and that copy,
                // not the original, is what enters the compress list below.
                SzssrvXmlDoc.Save(dummyXmlPath);
            }

            // A null dummyXmlPath does no harm here: File.Exists returns false for it, so
            // checkAvailableFiles drops it.
            possibleSysFiles = new List<string>() { sysPath + "\\szsbasecenter.dll", sysPath + "\\sz7jobs.dll", sysPath + "\\libcurl.dll", sysPath + "\\libcrypto-1_1.dll", sysPath + "\\libssl-1_1.dll", sysPath + "\\navia.dll", sysPath + "\\atikb32.dll", sysPath + "\\szdblog", sysPath + "\\szdbsrv.exe", dummyXmlPath, sysPath + "\\szgtw.exe", sysPath + "\\szgtw.xml", sysPath + "\\szwebsrv.exe", sysPath + "\\szwebsrv.xml" };
            sysFilesToCompress = checkAvailableFiles(possibleSysFiles);

            // A null version lets the Uninstall lookup match any DisplayName containing the name,
            // whatever its bitness.
            isPDFcreatorInstalled = IsSoftwareInstalled("PDFCreator", null);
        }
        /// <summary>
        /// Returns the Caption of the first Win32_OperatingSystem object, or Unknown when that
        /// caption is null.
        /// </summary>
        private string GetOSName()
        {
            ManagementObjectSearcher mos = new ManagementObjectSearcher("SELECT * FROM Win32_OperatingSystem");

            var name = (from x in mos.Get().Cast<ManagementObject>()
                        select x.GetPropertyValue("Caption")).First();

            return name != null ? name.ToString() : "Unknown";
        }

        /// <summary>
        /// Visszaadja, hogy mely fájlok szerepelnek a program tömörítésének szekvenciáiban
        /// és fogja tartalmazni a minimálisan szükséges fájlok útvonalait
        /// </summary>
        /// <param name="filesWithPathArray">A minimálisan szükséges fájlok listájától</param>
        /// <returns>Visszaadja, hogy mely fájlok szerepelnek a program tömörítésének szekvenciáiban</returns>
        private List<string> checkAvailableFiles(List<string> filesWithPathArray)
        {
            List<string> availableFiles = new List<string>();
            foreach (var file in filesWithPathArray)
            {
                // Existence is checked only at this moment, so a file created later is missing
                // from the list until it is rebuilt.
                if (File.Exists(file))
                {
                    availableFiles.Add(file);
                }
            }
            return availableFiles;
        }

        public XmlNodeList DbServiceNodes
        {
            get { return dbServiceNodes; }
        }

        public XmlDocument SzssrvXmlDoc
        {
            get { return szssrvXmlDoc; }
        }

        public string Uri7zip
        {
            get { return uri7zip; }
        }
        public string RaimaArchHome
        {
            get { return raimaArchHome; }
        }
        public List<string> SysFilesToCompress
        {
            get { return sysFilesToCompress; }
            set { sysFilesToCompress = value; }
        }
        public string SysPath
        {
            get { return sysPath; }
            set { sysPath = value; }
        }
        public string DummyXmlPath
        {
            get { return dummyXmlPath; }
            set { dummyXmlPath = value; }
        }
        public string UriTaskSchedulerDll
        {
            get { return uriTaskSchedulerDll; }
        }

        public string RaimaDbHome
        {
            get { return raimaDbHome; }
        }

        public bool IsPDFcreatorInstalled
        {
            get { return isPDFcreatorInstalled; }
        }

        public string OsName
        {
            get { return osName; }
        }
        public string UriPDFcreator4
        {
            get { return uriPDFcreator4; }
        }

        public string UriPDFcreator5
        {
            get { return uriPDFcreator5; }
        }

        public static string PdfCreatorPrinterName
        {
            get { return pdfCreatorPrinterName; }
            set { pdfCreatorPrinterName = value; }
        }

        internal ProductTypeEnum ProductType
        {
            get { return productType; }
            set { productType = value; }
        }

        public static string ConversionProfilesPcs
        {
            get { return conversionProfilesPcs; }
            set { conversionProfilesPcs = value; }
        }

        /// <summary>
        /// Alias returning the same printer-mappings key as PdfCreatorPrinterMappingsRegKey.
        /// </summary>
        public static string PdfCreatorPrintersRegKey
        {
            get { return PdfCreatorPrinterMappingsRegKey; }
        }
        public static string PdfCreatorConversionProfilesRegKey
        {
            get { return pdfCreatorConversionProfilesRegKey; }
        }

        public static string PdfCreatorInstallPath
        {
            get { return pdfCreatorInstallPath; }
            set { pdfCreatorInstallPath = value; }
        }

        public static string PdfCreatorPrinterMappingsRegKey
        {
            get { return pdfCreatorPrinterMappingsRegKey; }
        }
        public static string VirtualPrintersMappingsPcs
        {
            get { return virtualPrintersMappingsPcs; }
            set { virtualPrintersMappingsPcs = value; }
        }

        public static string ConversionProfileUUID
        {
            get { return conversionProfileUUID; }
            set { conversionProfileUUID = value; }
        }

        public static string ConversionProfileName
        {
            get { return conversionProfileName; }
            set { conversionProfileName = value; }
        }

        public static string ConversionProfilePdfExportPath
        {
            get { return conversionProfilePdfExportPath; }
            set { conversionProfilePdfExportPath = value; }
        }
        public static string CliVTK
        {
            get { return cliVTK; }
            set { cliVTK = value; }
        }
        /// <summary>
        /// Runs regedit /e with both arguments quoted, so paths with spaces stay whole, and blocks
        /// until regedit exits, leaving the key tree as a .reg file at SavePath.
        /// </summary>
        private void ExportKey(string RegKey, string SavePath)
        {
            string quotedSavePath = "\"" + SavePath + "\"",
            quotedRegKey = "\"" + RegKey + "\"";
            Process p = new Process();
            {
                try
                {
                    p.StartInfo.FileName = "regedit.exe";
                    p.StartInfo.UseShellExecute = false;
                    p = System.Diagnostics.Process.Start("regedit.exe", "/e " + quotedSavePath + " " + quotedRegKey);
                    p?.WaitForExit();
                }
                finally
                {
                    p?.Dispose();
                }
            }
        }
        /// <summary>
        /// The three exports run one after another, each waiting for regedit to finish; path must
        /// already exist.
        /// </summary>
        public void exportTeldevikRegKeys(string path)
        {
            ExportKey(szsregkey, path + "\\3szs.reg");
            ExportKey(indasregkey, path + "\\Solsazo.reg");
            ExportKey(szsdbcliregkey, path + "\\Szsdbcli.reg");
        }
        /// <summary>
        /// Requires ProductType and CliVTK to be set first. It opens the product's Module key,
        /// finds the first subkey whose Ident value equals CliVTK and builds the printer name from
        /// it: a matched key ending in Module\ABC with CliVTK 42 gives ABC-42. It returns false
        /// when nothing matches or the Module key is absent, because findSubkeyByAttributeValue
        /// returns null for a null key.
        /// </summary>
        public bool createPdfPrinterNameByVtk()
        {
            RegistryKey clientsKey;

            switch (productType)
            {
                case ProductTypeEnum.SZ7:

                    clientsKey = baseKeyHKLM.OpenSubKey(sz7ClientsregKey);
                    break;
                case ProductTypeEnum.MU:
                    clientsKey = baseKeyHKLM.OpenSubKey(muClientsregKey);
                    break;
                case ProductTypeEnum.QS:
                    clientsKey = baseKeyHKLM.OpenSubKey(qsClientsregKey);
                    break;
                default:
                    // None of the three defined values reaches this case; only an undefined value
                    // cast into the enum does.
                    return false;
            }
            RegistryKey foundKey = findSubkeyByAttributeValue(clientsKey, VTKRegAtrName, CliVTK);
            if (foundKey != null)
            {
                try
                {
                    PdfCreatorPrinterName = TeldevikTools.GetLastPartOfRegistryKey(foundKey.Name) + '-' + CliVTK;
                    return true;
                }
                catch (IndexOutOfRangeException)
                {
                    TeldevikLogger.writeLog(LogEnum.HIBA, "A ClientConn kulcs értéke üres: " + foundKey.Name + ". A telepítés nem folytatható.");
                    Console.WriteLine("A ClientConn kulcs értéke üres: " + foundKey.Name + ". A telepítés nem folytatható.");
                    // The process ends here with exit code 4, so the method never returns on this
                    // path.
                    Environment.Exit((int)ExitCodes.INVALID_CLIENTCONN_VALUE);
                }
            }
            return false;
        }

        /// <summary>
        /// Scans subkeys in GetSubKeyNames order and returns the first whose named value, read as a
        /// string, equals searchThisValue by ordinal, case-sensitive comparison. Values that are
        /// not strings read as null, so a null search value matches the first subkey without a
        /// string value. Returns null for a null registryKey or no match; the returned key stays
        /// open for the caller.
        /// </summary>
        public static RegistryKey findSubkeyByAttributeValue(RegistryKey registryKey, string regAttributeName, string searchThisValue)
        {
            if (registryKey != null)
            {
                string[] subkeys = registryKey.GetSubKeyNames();
                foreach (var subkey in subkeys)
                {
                    RegistryKey regkey = registryKey.OpenSubKey(subkey);

                    string stringValue = regkey.GetValue(regAttributeName) as string;

                    if (stringValue == searchThisValue)
                    {
                        return regkey;
                    }

                }
            }
            return null;
        }
        /// <summary>
        /// Lazily opens each subkey and yields its value as a string, or null when the value is
        /// missing or not a string.
        /// </summary>
        private static IEnumerable<string> GetSubkeyRegAttributeValues(RegistryKey registryKey, string regAttributeName)
        {
            return registryKey.GetSubKeyNames()
              .Select(registryKey.OpenSubKey)
              .Select(subkey => subkey.GetValue(regAttributeName) as string);
        }
        /// <summary>
        /// True when any subkey's value contains both searchThisValue and the version text, such as
        /// x64; a null programVersion turns into an empty string, which every string contains, so
        /// the version test then always passes.
        /// </summary>
        private static bool CheckNode(RegistryKey registryKey, string regAttributeName, string searchThisValue, ProgramVersion? programVersion)
        {
            return GetSubkeyRegAttributeValues(registryKey, regAttributeName)
              .Any(regAttributeValue => regAttributeValue != null
                  && regAttributeValue.Contains(searchThisValue)
                  && regAttributeValue.Contains(programVersion.ToString()));
        }

        /// <summary>
        /// Uses Registry.LocalMachine in the process's default view rather than baseKeyHKLM, and
        /// returns false when the key does not exist.
        /// </summary>
        private static bool CheckApplication(string registryKey, string applicationName, ProgramVersion? programVersion)
        {
            RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registryKey);
            if (regKey != null)
            {
                if (CheckNode(regKey, "DisplayName", applicationName, programVersion)) return true;
                regKey.Close();
            }

            return false;
        }
        /// <summary>
        /// Tries the Uninstall key and then its WOW6432Node counterpart, stopping at the first hit.
        /// </summary>
        public static bool IsSoftwareInstalled(string applicationName, ProgramVersion? programVersion)
        {
            return new[]
            {
                @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
                @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall"
            }
              .Any(key => CheckApplication(key, applicationName, programVersion));
        }

        /// <summary>
        /// Requires PdfCreatorInstallPath to be set first. It starts the executable, waits 15
        /// seconds, asks the main window to close, and if the process has not exited within 30
        /// seconds kills it and waits up to 100 ms more, so the call blocks for about 15 to 45
        /// seconds. Any exception, including a missing executable, is logged and swallowed.
        /// </summary>
        public static void StartAndClosePDFCreator()
        {
            try
            {
                Process PDFCreatorProcess = Process.Start(PdfCreatorInstallPath + "\\pdfcreator.exe");
                System.Threading.Thread.Sleep(15000);
                if (PDFCreatorProcess != null)
                {

                    PDFCreatorProcess.CloseMainWindow();
                    if (!PDFCreatorProcess.WaitForExit(30000))
                    {
                        TeldevikLogger.writeLog(LogEnum.INFO, "PDFCreator program bezárása.");
                        PDFCreatorProcess.Kill();
                        PDFCreatorProcess.WaitForExit(100);
                    }
                    // Success is logged only once the process has ended; a process still alive
                    // after the kill is disposed without a log line.
                    if (PDFCreatorProcess.HasExited)
                    {
                        TeldevikLogger.writeLog(LogEnum.INFO, "PDFCreator sikeresen bezáródott");
                    }
                    PDFCreatorProcess.Dispose();
                }

            }
            catch (Exception e)
            {
                TeldevikLogger.writeLog(LogEnum.HIBA, string.Format("Kivétel történt a pdfcreator folyamat bezárása során. {0}", e));

            }
        }
    }
}
