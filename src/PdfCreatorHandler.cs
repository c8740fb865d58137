/*
 * Sets up a virtual PDF printer for the current Windows user by running an external helper to add
 * the printer, then reading and extending the printer software's settings under HKEY_CURRENT_USER.
 * The methods share their results through static fields of TeldevikEnviroment.
 * createVirtualPrinterMapping fills ConversionProfileUUID and, through
 * getConversionProfileNameByUUID, ConversionProfileName. addConversionProfile reuses that UUID or
 * makes one, and addPrinterMapping writes it beside the printer name, so the UUID must be set
 * before a mapping is added. Both list sections keep a string "numClasses" counter: a new entry
 * goes into the subkey named by the current count, and the counter is then raised by one.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace ralvolor
{
    /// <summary>
    /// Holds no state of its own. Every method reads or writes TeldevikEnviroment statics and the
    /// registry, and the add methods end the whole process through Environment.Exit with an
    /// ExitCodes value instead of reporting failure to the caller.
    /// </summary>
    static class PdfCreatorHandler
    {
        /// <param name="name"> name of the desired print printer e.g PDFCreator</param>
        public static bool installPdfCreatorVirtualPrinter(string name)
        {
            // The result stays false unless the helper exits with code 0 or 2; any other exit code
            // only logs and prints the code.
            var status = false;
            // Double quotes are stripped from the name so it cannot close the quoted argument
            // early. For example, `My "PDF"` becomes `addprinter name="My PDF"`. A null name
            // concatenates as an empty string and gives `name=""`.
            var myProcessInfo = new ProcessStartInfo
            {
                CreateNoWindow = false,
                UseShellExecute = false,
                FileName = TeldevikEnviroment.PdfCreatorInstallPath+ "PrinterHelper.exe",
                WindowStyle = ProcessWindowStyle.Normal,
                LoadUserProfile = true,
                Arguments = "addprinter name=\"" + name?.Replace("\"", "") + "\"",
                ErrorDialog = true
            };
            try {
    
                // Process.Start with UseShellExecute false throws if the helper executable cannot
                // be started. The catch below logs that and rethrows, so the caller sees the
                // original exception. The using block disposes the process handle once the exit
                // code has been read.
                using (Process myProcess = Process.Start(myProcessInfo)) {
                do
                {
                    // The body runs before the first wait, so the "please wait" line is printed
                    // once right away while the helper is still running.
                    if (!myProcess.HasExited)
                    {
                        // Refresh drops cached process information so the next HasExited check
                        // reflects the live process.
                        myProcess.Refresh();
                        Console.WriteLine();
                        Console.WriteLine("A Virtuális nyomtató telepítése folyamatban.... Kérem Várjon!!");
                    }
                } while (!myProcess.WaitForExit(1000*60*10/*Timeout in ms*/));



                    Console.WriteLine();
                // Execution only reaches this point after WaitForExit returned true, so ExitCode
                // can be read. WaitForExit(600000) gives up after ten minutes and the loop waits
                // again, which means a helper that never exits keeps this method waiting, printing
                // the message once per ten-minute round.
                if (myProcess.ExitCode.Equals(0))
                {
                        
                    // Exit code 0 is treated as a fresh install and returns true.
                    TeldevikLogger.writeLog(LogEnum.INFO, "A virtuális nyomtató sikeresen telepítve.");
                    Console.WriteLine("A virtuális nyomtató sikeresen telepítve.");
                    status = true;
                }
                else if (myProcess.ExitCode.Equals(2))
                {
                    // Exit code 2 is treated as "already installed" and also returns true, so
                    // setup goes on as if the install succeeded.
                    Console.WriteLine("A virtuális nyomtató már telepítve van a telepítés folyatatódik. Ugrás a következő lépésre.");
                    TeldevikLogger.writeLog(LogEnum.INFO, "A virtuális nyomtató már telepítve van. Ugrás a következő lépésre.");
                    status = true;
                }
                else
                {
                    // Any other exit code is logged at INFO level and the method returns false
                    // without throwing.
                    TeldevikLogger.writeLog(LogEnum.INFO, $"A virtuális nyomtató telepítése hibát észlelet és a következő hibakóddal lépett ki: {myProcess.ExitCode}");
                    Console.WriteLine($"Nem sikerült telepíteni virtuális nyomtatót a folymat következő hibakóddal lépett ki: {myProcess.ExitCode}");
                }
            }
            } catch (System.Exception)
            {
                // Logs and rethrows, so start failures still reach the caller, unlike the add
                // methods which end the process.
                TeldevikLogger.writeLog(LogEnum.HIBA, "Kivétel történt a Virtuális nyomtató telepítése során. Exitcode:  {myProcess.ExitCode}");
                throw;
            }

            // True only for helper exit codes 0 or 2.
            return status;
        }

        /// <returns>true - voltak a regisztriben a mappingel datok már, false - nem voltak</returns>
        public static bool createVirtualPrinterMapping(string name)
        {
            // Both counters are refreshed into TeldevikEnviroment before the lookup.
            // getNumberOfConversionProfiles ends the process if its key is missing. A missing
            // mappings key surfaces from getNumberOfPrintermappings as a NullReferenceException to
            // this caller, because OpenSubKey returns null for a key that does not exist.
            TeldevikEnviroment.ConversionProfilesPcs = getNumberOfConversionProfiles();
            TeldevikEnviroment.VirtualPrintersMappingsPcs = getNumberOfPrintermappings();

            TeldevikLogger.writeLog(LogEnum.INFO, "VirutalPrinter mapping vizsgálata.");
            Console.WriteLine("VirutalPrinter mapping vizsgálata.");

            var status = false;
            // The lookup searches the mappings section for a subkey whose "PrinterName" value
            // equals name. A null result is handled below as "no mapping", and a using statement
            // tolerates a null resource. Returns true when a mapping for the printer already
            // exists, false when none does.
            using (RegistryKey registryPrinterMapping = TeldevikEnviroment.findSubkeyByAttributeValue(TeldevikEnviroment.baseKeyHKCU.OpenSubKey(TeldevikEnviroment.PdfCreatorPrinterMappingsRegKey), "PrinterName", name))
            {
                if (registryPrinterMapping != null)
                {
                    // The mapped profile GUID becomes the shared UUID, so a later
                    // addConversionProfile call reuses it instead of generating a new one. The
                    // boolean from the name lookup is ignored, so status is true even when no
                    // profile carries that GUID.
                    TeldevikEnviroment.ConversionProfileUUID = registryPrinterMapping.GetValue("ProfileGuid") as string;
                    getConversionProfileNameByUUID(TeldevikEnviroment.ConversionProfileUUID);
                    status = true;
                }
                else
                {
                    // The log line names TeldevikEnviroment.PdfCreatorPrinterName rather than the
                    // name parameter used for the lookup.
                    TeldevikLogger.writeLog(LogEnum.INFO, "Egyetlen profil sincs a virtuális nyomatóhoz kötve: " + TeldevikEnviroment.PdfCreatorPrinterName);
                    Console.WriteLine("Egyetlen profil sincs a virtuális nyomatóhoz kötve");
                }
            }

            return status;
        }

        /// <summary>
        /// Finds the conversion profile whose "Guid" value equals uuid and stores its "Name" value
        /// in ConversionProfileName. Returns true only when such a subkey is found. When none
        /// matches, ConversionProfileName is left as it was. The log lines print
        /// ConversionProfileUUID, which matches uuid only when the caller passed that field.
        /// </summary>
        public static bool getConversionProfileNameByUUID(String uuid)
        {
            TeldevikLogger.writeLog(LogEnum.INFO, "Conversion profil keresése UUDI: " + uuid + "  alapján.");
            Console.WriteLine("Conversion profil keresése UUDI: " + uuid + "  alapján.");

            var status = false;

            using (RegistryKey registryConversionProfile = TeldevikEnviroment.findSubkeyByAttributeValue(TeldevikEnviroment.baseKeyHKCU.OpenSubKey(TeldevikEnviroment.PdfCreatorConversionProfilesRegKey), "Guid", uuid))
            {
                if (registryConversionProfile != null)
                {
                    TeldevikEnviroment.ConversionProfileName = registryConversionProfile.GetValue("Name") as string;
                    TeldevikLogger.writeLog(LogEnum.INFO, "A virtuális nyomtató össze van kötve a követező profillal. " + TeldevikEnviroment.ConversionProfileName + " : " + TeldevikEnviroment.ConversionProfileUUID);
                    Console.WriteLine("A virtuális nyomtató össze van kötve a követező profillal. " + TeldevikEnviroment.ConversionProfileName + " : " + TeldevikEnviroment.ConversionProfileUUID);
                    status = true;
                }
            }
            return status;
        }

        /// <summary>
        /// retrieves valuesfromm he mappings
        /// </summary>
        /// <returns>Returns the count value of the virtual printer printer mappings key</returns>
        public static string getNumberOfPrintermappings()
        {
            // Returns the counter exactly as stored. The `as string` cast yields null if the value
            // is absent or is not a string kind, for example a DWORD. If the mappings key itself
            // is missing, OpenSubKey returns null and GetValue throws NullReferenceException.
            return TeldevikEnviroment.baseKeyHKCU.OpenSubKey(TeldevikEnviroment.PdfCreatorPrinterMappingsRegKey).GetValue("numClasses") as string;
        }

        /// <summary>
        /// Same read as getNumberOfPrintermappings, but a missing ConversionProfiles key is caught
        /// here and ends the process with DETECT_NUMBER_OF_CONVERSIONPROFILES_FAILED. A present key
        /// with a missing or non-string counter still returns null.
        /// </summary>
        public static string getNumberOfConversionProfiles()
        {
            try
            {
                return TeldevikEnviroment.baseKeyHKCU.OpenSubKey(TeldevikEnviroment.PdfCreatorConversionProfilesRegKey).GetValue("numClasses") as string;
            }
            catch (NullReferenceException nRefExc)
            {
                TeldevikLogger.writeLog(LogEnum.HIBA, "nem lehetett kiolvasni és beállítani a numberOfConversionProfiles értékét");
                Console.WriteLine("Error: " + nRefExc.Message);
                // Environment.Exit does not return, so the caller never sees this failure as a
                // return value.
                Environment.Exit((int)ExitCodes.DETECT_NUMBER_OF_CONVERSIONPROFILES_FAILED);

            }

            return null;
        }

        public static void setNumberOfPrintermappings(String value)
        {
            // Opens the key writable (second argument true) and stores the counter as REG_SZ, the
            // same kind the getters read back with `as string`.
            TeldevikEnviroment.baseKeyHKCU.OpenSubKey(TeldevikEnviroment.PdfCreatorPrinterMappingsRegKey, true).SetValue("numClasses",value, RegistryValueKind.String);
        }

        public static void setNumberOfConversionProfiles(String value)
        {
            // Writes the profiles counter as REG_SZ in the same way. addConversionProfile calls
            // this before importing the new profile.
            TeldevikEnviroment.baseKeyHKCU.OpenSubKey(TeldevikEnviroment.PdfCreatorConversionProfilesRegKey, true).SetValue("numClasses", value, RegistryValueKind.String);
        }

        /// <summary>
        /// Creates additonal input in the Converision profile section of the registry
        /// </summary> 
        public static void addConversionProfile()
        {
            // The new profile takes the printer's name. An existing UUID, set by
            // createVirtualPrinterMapping when a mapping was found, is kept so the profile matches
            // that mapping's ProfileGuid; otherwise a new GUID is made.
            TeldevikEnviroment.ConversionProfileName = TeldevikEnviroment.PdfCreatorPrinterName;
            Console.WriteLine("Conversion Profile létrehozása");
            TeldevikLogger.writeLog(LogEnum.INFO, "Conversionprofile létrehozása létrehozása");
            if (TeldevikEnviroment.ConversionProfileUUID == null)
            {
                TeldevikEnviroment.ConversionProfileUUID = Guid.NewGuid().ToString();
            }
            // If this returns null or a non-numeric string, the Int32.Parse below throws outside
            // the try block. That exception then reaches the caller rather than the exit path in
            // the catch below.
            String conversionProfileNumberStr = getNumberOfConversionProfiles();
            TeldevikLogger.writeLog(LogEnum.INFO, "conversionProfileNumber értéke: " + conversionProfileNumberStr);
            // The existing count is the zero-based index of the new entry. For example, "3" means
            // subkeys 0 to 2 exist, the profile is written to subkey 3, and the counter becomes
            // "4".
            String conversionProfileNumberIncremented = (Int32.Parse(conversionProfileNumberStr) + 1).ToString();
            // Text in the regedit import format, starting with the version header. Every section
            // header is a subkey of the numbered profile, and every value is a string. The profile
            // names itself and its GUID from the shared fields, saves into
            // ConversionProfilePdfExportPath with unique file names under AutoSave, and has
            // OpenViewer as its single action, matching ActionOrder numClasses 1. The other
            // sections set their features to disabled defaults.
            String content = @"Windows Registry Editor Version 5.00

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\"+conversionProfileNumberStr+@"]
            ""AuthorTemplate""=""<PrintJobAuthor>""
            ""FileNameTemplate""=""<Title>""
            ""Guid""=""" + TeldevikEnviroment.ConversionProfileUUID + @"""
            ""KeywordTemplate""=""""
            ""Name""=""" + TeldevikEnviroment.ConversionProfileName + @"""
            ""OutputFormat""=""Pdf""
            ""SaveFileTemporary""=""False""
            ""ShowAllNotifications""=""True""
            ""ShowOnlyErrorNotifications""=""False""
            ""ShowProgress""=""True""
            ""ShowQuickActions""=""True""
            ""SkipPrintDialog""=""False""
            ""SkipSendFailures""=""False""
            ""SubjectTemplate""=""""
            ""TargetDirectory""=""" + TeldevikEnviroment.ConversionProfilePdfExportPath + @"""
            ""TitleTemplate""=""<PrintJobName>""
            ""WarnSendFailures""=""False""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\ActionOrder]
            ""numClasses""=""1""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\ActionOrder\0]
            ""ActionOrder""=""OpenViewer""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\AttachmentPage]
            ""Enabled""=""False""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\AttachmentPage\Files]
            ""numClasses""=""0""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\AutoSave]
            ""Enabled""=""True""
            ""ExistingFileBehaviour""=""EnsureUniqueFilenames""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\BackgroundPage]
            ""Enabled""=""False""
            ""File""=""""
            ""FitToPage""=""True""
            ""Opacity""=""100""
            ""Repetition""=""RepeatLastPage""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\CoverPage]
            ""Enabled""=""False""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\CoverPage\Files]
            ""numClasses""=""0""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\CustomScript]
            ""Enabled""=""False""
            ""ScriptFilename""=""""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\DropboxSettings]
            ""AccountId""=""""
            ""CreateShareLink""=""False""
            ""Enabled""=""False""
            ""EnsureUniqueFilenames""=""False""
            ""SharedFolder""=""PDFCreator""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\EmailClientSettings]
            ""AddSignature""=""True""
            ""Content""=""""
            ""Enabled""=""False""
            ""Format""=""Auto""
            ""Recipients""=""""
            ""RecipientsBcc""=""""
            ""RecipientsCc""=""""
            ""Subject""=""""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\EmailClientSettings\AdditionalAttachments]
            ""numClasses""=""0""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\EmailSmtpSettings]
            ""AccountId""=""""
            ""AddSignature""=""True""
            ""Content""=""""
            ""DisplayName""=""""
            ""Enabled""=""False""
            ""Format""=""Text""
            ""OnBehalfOf""=""""
            ""Recipients""=""""
            ""RecipientsBcc""=""""
            ""RecipientsCc""=""""
            ""ReplyTo""=""""
            ""Subject""=""""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\EmailSmtpSettings\AdditionalAttachments]
            ""numClasses""=""0""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\EmailWebSettings]
            ""AccountId""=""""
            ""AddSignature""=""True""
            ""Content""=""""
            ""Enabled""=""False""
            ""Format""=""Auto""
            ""Recipients""=""""
            ""RecipientsBcc""=""""
            ""RecipientsCc""=""""
            ""Subject""=""""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\EmailWebSettings\AdditionalAttachments]
            ""numClasses""=""0""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\ForwardToFurtherProfile]
            ""Enabled""=""False""
            ""ProfileGuid""=""""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\Ftp]
            ""AccountId""=""""
            ""Directory""=""""
            ""Enabled""=""False""
            ""EnsureUniqueFilenames""=""False""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\Ghostscript]
            ""AdditionalGsParameters""=""""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\HttpSettings]
            ""AccountId""=""""
            ""Enabled""=""False""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\JpegSettings]
            ""Color""=""Color24Bit""
            ""Dpi""=""150""
            ""Quality""=""75""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\OpenViewer]
            ""Enabled""=""True""
            ""OpenWithPdfArchitect""=""False""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\PageNumbers]
            ""AlternateCorner""=""False""
            ""BeginOn""=""1""
            ""BeginWith""=""1""
            ""Enabled""=""False""
            ""FontColor""=""#000000""
            ""FontFile""=""C:/Windows/Fonts/Arial.ttf""
            ""FontName""=""Arial""
            ""FontSize""=""10""
            ""Format""=""<PageNumber>/<NumberOfPages>""
            ""HorizontalOffset""=""72""
            ""Position""=""BottomRight""
            ""UnitOfMeasurement""=""Centimeter""
            ""UseRomanNumerals""=""False""
            ""VerticalOffset""=""72""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\PdfSettings]
            ""ColorModel""=""Rgb""
            ""DocumentView""=""NoOutLineNoThumbnailImages""
            ""EnablePdfAValidation""=""False""
            ""NoFonts""=""False""
            ""PageOrientation""=""Automatic""
            ""PageView""=""OnePage""
            ""ViewerStartsOnPage""=""1""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\PdfSettings\CompressColorAndGray]
            ""Compression""=""Automatic""
            ""Dpi""=""300""
            ""Enabled""=""True""
            ""JpegCompressionFactor""=""0.66""
            ""Resampling""=""False""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\PdfSettings\CompressMonochrome]
            ""Compression""=""CcittFaxEncoding""
            ""Dpi""=""1200""
            ""Enabled""=""True""
            ""Resampling""=""False""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\PdfSettings\Security]
            ""AllowPrinting""=""True""
            ""AllowScreenReader""=""True""
            ""AllowToCopyContent""=""False""
            ""AllowToEditAssembly""=""False""
            ""AllowToEditComments""=""False""
            ""AllowToEditTheDocument""=""False""
            ""AllowToFillForms""=""True""
            ""Enabled""=""False""
            ""EncryptionLevel""=""Aes128Bit""
            ""OwnerPassword""=""p2CVJxmCO6g=""
            ""RequireUserPassword""=""False""
            ""RestrictPrintingToLowQuality""=""False""
            ""UserPassword""=""p2CVJxmCO6g=""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\PdfSettings\Signature]
            ""AllowMultiSigning""=""False""
            ""BackgroundImageFile""=""""
            ""CertificateFile""=""""
            ""DisplaySignature""=""NoDisplay""
            ""Enabled""=""False""
            ""FitTextToSignatureSize""=""True""
            ""FontColor""=""#000000""
            ""FontFile""=""arial.ttf""
            ""FontName""=""Arial""
            ""FontSize""=""12""
            ""LeftX""=""100""
            ""LeftY""=""100""
            ""RightX""=""200""
            ""RightY""=""200""
            ""SignContact""=""""
            ""SignLocation""=""""
            ""SignReason""=""""
            ""SignatureCustomPage""=""1""
            ""SignaturePage""=""FirstPage""
            ""SignaturePassword""=""p2CVJxmCO6g=""
            ""TimeServerAccountId""=""""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\PngSettings]
            ""Color""=""Color24Bit""
            ""Dpi""=""150""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\Printing]
            ""Duplex""=""Disable""
            ""Enabled""=""False""
            ""FitToPage""=""False""
            ""PrinterName""=""PDFCreator""
            ""SelectPrinter""=""ShowDialog""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\Properties]
            ""Deletable""=""True""
            ""IsShared""=""False""
            ""Renamable""=""True""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\Scripting]
            ""Enabled""=""False""
            ""ParameterString""=""""
            ""ScriptFile""=""""
            ""Visible""=""True""
            ""WaitForScript""=""True""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\Stamping]
            ""Color""=""#CCCCCC""
            ""Enabled""=""False""
            ""FontAsOutline""=""True""
            ""FontFile""=""arial.ttf""
            ""FontName""=""Arial""
            ""FontOutlineWidth""=""2""
            ""FontSize""=""48""
            ""StampText""=""Confidential""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\TextSettings]
            ""Format""=""2""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\TiffSettings]
            ""Color""=""Color24Bit""
            ""Dpi""=""150""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\UserTokens]
            ""Enabled""=""False""
            ""Separator""=""SquareBrackets""

            [HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles\" + conversionProfileNumberStr + @"\Watermark]
            ""Enabled""=""False""
            ""File""=""""
            ""FitToPage""=""False""
            ""Opacity""=""50""
            ""Repetition""=""RepeatLastPage""
            ";

            try
            {
                // The counter is raised before the import runs. If the import then throws, the
                // catch below ends the process anyway.
                setNumberOfConversionProfiles(conversionProfileNumberIncremented);

                // A fresh GUID file name avoids clashing with other files. The relative name
                // places the file in the process's current working directory.
                String regkey = String.Format("{0}.reg", Guid.NewGuid());
                File.WriteAllText(regkey, content);
                    try
                    {
                        // "/s" imports without prompting. WaitForExit keeps the file in place
                        // until regedit has finished reading it. Only exceptions count as failure
                        // here, because regedit's exit code is not read.
                        Process.Start("regedit.exe", "/s " + regkey).WaitForExit();
                    }
                    finally
                    {
                        // The finally deletes the temporary file whether or not regedit could be
                        // started.
                        File.Delete(regkey);
                    }
                
                Console.WriteLine("Conversion Profile Sikeresen létrejött: " + TeldevikEnviroment.ConversionProfileName);
                TeldevikLogger.writeLog(LogEnum.INFO, "Conversionprofile siekeresn létrejött: " + TeldevikEnviroment.ConversionProfileName);

            }
            catch (Exception e)
            {
                // Any exception from the counter update, the file write or starting regedit is
                // logged with its details, and the process ends with
                // CONVERSIONPROFILE_CREATION_FAILED.
                Console.WriteLine("Conversion Profile létrehozása sikeretelen : " + TeldevikEnviroment.ConversionProfileName);
                TeldevikLogger.writeLog(LogEnum.HIBA, "Conversionprofile létrehozása sikeretelen: " + TeldevikEnviroment.ConversionProfileName);
                TeldevikLogger.writeLog(LogEnum.HIBA, $"A hiba részletei: {e}");
                Environment.Exit((int)ExitCodes.CONVERSIONPROFILE_CREATION_FAILED);
            }
        }

        /// <summary>
        /// The virtual printer printerMappings section of the registry is updated with additional input
        /// </summary>
        public static void addPrinterMapping()
        {

            // Adds one mapping that links TeldevikEnviroment.PdfCreatorPrinterName to
            // ConversionProfileUUID in the next free numbered subkey. Run it after the UUID is
            // set, either by createVirtualPrinterMapping or by addConversionProfile.
            Console.WriteLine("Printermappnig létrehozása");
            TeldevikLogger.writeLog(LogEnum.INFO, "Printermappnig létrehozása");
            try
            {

                // Same counter scheme as the profiles. For example, "2" puts the mapping in subkey
                // 2 and raises the counter to "3". A null or non-numeric counter makes Int32.Parse
                // throw, which lands in the catch below.
                String numberOfPrinterMappings = getNumberOfPrintermappings();
                String numberIncremented = (Int32.Parse(numberOfPrinterMappings) + 1).ToString();
                // This path is a literal under Registry.CurrentUser, while the counter is read
                // through baseKeyHKCU and PdfCreatorPrinterMappingsRegKey. Both must name the same
                // key for the count and the entry to agree.
                String subKey = $@"SOFTWARE\pdfforge\PDFCreator\Settings\ApplicationSettings\PrinterMappings\{numberOfPrinterMappings}";

                // CreateSubKey opens the subkey if it already exists and creates it otherwise, so
                // values left there from before are overwritten.
                RegistryKey regKey = Registry.CurrentUser.CreateSubKey(subKey);
                if (regKey != null)
                {
                    regKey.SetValue("PrinterName", TeldevikEnviroment.PdfCreatorPrinterName, RegistryValueKind.String);
                    // RegistryKey.SetValue throws ArgumentNullException for a null value. A null
                    // ConversionProfileUUID therefore ends in the catch below rather than writing
                    // an empty GUID.
                    regKey.SetValue("ProfileGuid", TeldevikEnviroment.ConversionProfileUUID, RegistryValueKind.String);
                    // The key is closed here only on the success path; if SetValue throws, it is
                    // left open until the process exits.
                    regKey.Close();
                }
                // Unlike addConversionProfile, the counter is raised only after the entry has been
                // written.
                setNumberOfPrintermappings(numberIncremented);


                Console.WriteLine("Printermappnig létrehozása sikeresen megtörtént");
                TeldevikLogger.writeLog(LogEnum.INFO, "Printermappnig létrehozása sikeresen megtörtént");
                Console.WriteLine("Printermappnig - nyomtató: " + TeldevikEnviroment.PdfCreatorPrinterName + " profil: " + TeldevikEnviroment.ConversionProfileName);
                TeldevikLogger.writeLog(LogEnum.INFO, "Printermappnig - nyomtató: " + TeldevikEnviroment.PdfCreatorPrinterName + " profil: " + TeldevikEnviroment.ConversionProfileName);


            }
            catch (Exception e)
            {
                // Any exception from reading, parsing or writing is logged at INFO level with its
                // details, and the process ends with PRINTERMAPPING_CREATION_FAILED.
                Console.WriteLine("Printermappnig létrehozása sikertelen");
                TeldevikLogger.writeLog(LogEnum.INFO, $"Printermappnig létrehozása sikertelen: {e}");
                Environment.Exit((int)ExitCodes.PRINTERMAPPING_CREATION_FAILED);

            }
        }

    }
}
