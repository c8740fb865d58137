/*
 * Runs ralvolor.exe end to end against the sample client registration and checks the registry each
 * run leaves behind, so no test sees another's installs, printers or profiles. The pdfcreator.exe
 * beside ralvolor.exe writes conversion profile 0 and printer mapping 0 with numClasses 1 at its
 * first start. That is why a successful run is expected to add entry 1 and raise both counts to 2.
 * Failures are checked by exit code and by the Hungarian messages in standard output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace ralvolor.Tests
{
    public class InstallTests
    {
        private const string ConversionProfiles = @"HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ConversionProfiles";
        private const string PrinterMappings = @"HKEY_CURRENT_USER\SOFTWARE\pdfforge\PDFCreator\Settings\ApplicationSettings\PrinterMappings";

        /// <summary>
        /// Imports teldevik-kliensek.reg through the regedit.exe beside ralvolor.exe and requires
        /// exit code 0, so a bad command line fails here rather than later as a missing client.
        /// </summary>
        private static Ralvolor WithSampleClients()
        {
            var ralvolor = new Ralvolor();
            Assert.Equal(0, ralvolor.Mono("regedit.exe /s teldevik-kliensek.reg", out _));
            return ralvolor;
        }

        [Fact]
        public void FirstInstallationSetsUpPrinterAndSecondRunRecognisesIt()
        {
            var ralvolor = WithSampleClients();

            // The VTK selects client kliens1 from the sample registration, and the printer name is
            // expected to be that client joined to the VTK.
            int exitCode = ralvolor.Run("vtk=1234567890 product=sz7 szpath=/tmp/emailszamla/", out string output);

            Assert.Equal(0, exitCode);
            Assert.Contains("A PDFCreator virtuális nyomtató neve: kliens1-1234567890.", output);
            Assert.Contains("A telepítés véget ért.", output);
            Assert.Equal("PDFCreator", ralvolor.RegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\PDFCreator", "DisplayName"));
            Assert.Equal("kliens1-1234567890", ralvolor.RegistryValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Print\Printers\kliens1-1234567890", "Name"));
            // Profile 0 and mapping 0 come from the program's first start, so the new entries sit
            // at index 1 and numClasses reads "2" as a string.
            Assert.Equal("2", ralvolor.RegistryValue(ConversionProfiles, "numClasses"));
            Assert.Equal("kliens1-1234567890", ralvolor.RegistryValue(ConversionProfiles + @"\1", "Name"));
            Assert.Equal("/tmp/emailszamla/", ralvolor.RegistryValue(ConversionProfiles + @"\1", "TargetDirectory"));
            string profileGuid = ralvolor.RegistryValue(ConversionProfiles + @"\1", "Guid");
            Assert.True(Guid.TryParse(profileGuid, out _));
            Assert.Equal("2", ralvolor.RegistryValue(PrinterMappings, "numClasses"));
            Assert.Equal("kliens1-1234567890", ralvolor.RegistryValue(PrinterMappings + @"\1", "PrinterName"));
            Assert.Equal(profileGuid, ralvolor.RegistryValue(PrinterMappings + @"\1", "ProfileGuid"));

            // A second run with no arguments must find everything in place and add nothing, so
            // both counts stay at 2.
            exitCode = ralvolor.Run("", out output);

            Assert.Equal(0, exitCode);
            Assert.Contains("A PDFcreator program: Telepítve van a számítógépen", output);
            Assert.Contains("A virtuális nyomtató már telepítve van", output);
            Assert.Contains("A virtuális nyomtató össze van kötve a követező profillal. kliens1-1234567890 : " + profileGuid, output);
            Assert.Contains("A profil már létezik.", output);
            Assert.Equal("2", ralvolor.RegistryValue(ConversionProfiles, "numClasses"));
            Assert.Equal("2", ralvolor.RegistryValue(PrinterMappings, "numClasses"));
        }

        [Fact]
        public void ProductMuFindsTheInstanceUnderModuprou()
        {
            var ralvolor = WithSampleClients();

            int exitCode = ralvolor.Run("vtk=3456789012 product=MU", out string output);

            Assert.Equal(0, exitCode);
            Assert.Contains("A PDFCreator virtuális nyomtató neve: kliens3-3456789012.", output);
            Assert.Equal("kliens3-3456789012", ralvolor.RegistryValue(PrinterMappings + @"\1", "PrinterName"));
        }

        [Fact]
        public void UnknownVtkEndsWithExitCode3()
        {
            var ralvolor = WithSampleClients();
            // PDFCreator is installed up front so the run reaches the VTK lookup; the null count
            // means nothing, not even the program's first start, wrote printer mappings.
            Assert.Equal(0, ralvolor.Mono("pdfcreator.exe /verysilent", out _));

            int exitCode = ralvolor.Run("vtk=9999999999 product=sz7", out string output);

            Assert.Equal(3, exitCode);
            Assert.Contains("NEM Sikerült megtalálni a programpéldányt a megadott VTK:  9999999999 alapján.", output);
            Assert.Null(ralvolor.RegistryValue(PrinterMappings, "numClasses"));
        }

        [Fact]
        public void FailedInstallerEndsWithExitCode2()
        {
            var ralvolor = WithSampleClients();
            string installerPath = Path.Combine(ralvolor.Dir, "pdfcreator.exe");
            // The installer becomes a shell script that exits with 4; that code must appear in the
            // output, and since nothing wrote ApplicationPath the run ends with exit code 2.
            File.WriteAllText(installerPath, "#!/bin/sh\nexit 4\n");
            // The script needs the exec bit to be started.
            Process.Start("chmod", "+x " + installerPath).WaitForExit();

            int exitCode = ralvolor.Run("vtk=1234567890 product=sz7", out string output);

            Assert.Equal(2, exitCode);
            Assert.Contains("A PDFcreator telepítő hibát észlelet és a következő hibakóddal lépett ki: 4", output);
            Assert.Contains("A PDFcreator telepítési útvonala nem található a registryben. A telepítés nem folytatható.", output);
        }

        [Fact]
        public async Task InstallerMissingBesideTheExeIsDownloaded()
        {
            var ralvolor = new Ralvolor();
            // The installer is removed and its bytes kept, to be served by a one-shot HTTP
            // responder and compared with the file that lands back in the same place.
            string installerPath = Path.Combine(ralvolor.Dir, "pdfcreator.exe");
            byte[] installer = File.ReadAllBytes(installerPath);
            File.Delete(installerPath);
            // Port 0 lets the system choose a free port, read back from LocalEndpoint for
            // http_proxy.
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            Task<string> requestLine = Task.Run(() =>
            {
                using (TcpClient client = proxy.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    var reader = new StreamReader(stream);
                    string firstLine = reader.ReadLine();
                    // The request headers are skipped up to the blank line that ends them before
                    // the answer is sent.
                    while (reader.ReadLine() != "")
                    {
                    }
                    // Content-Length tells the client where the body ends.
                    byte[] header = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Length: " + installer.Length + "\r\n\r\n");
                    stream.Write(header, 0, header.Length);
                    stream.Write(installer, 0, installer.Length);
                    return firstLine;
                }
            });
            ralvolor.HttpProxy = "http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port;

            // Under Mono the run stops after the download: the downloaded file has no exec bit to be started with.
            ralvolor.Run("product=sz7", out string output);
            proxy.Stop();

            Assert.Contains("Fájl letöltése innen: http://downloads.example/userfiles/file/wmf/pdfszamla/PDFCreator5Setup.exe", output);
            // Through a proxy the request line carries the absolute URL, so it shows the address
            // the download uses.
            Assert.Equal("GET http://downloads.example/userfiles/file/wmf/pdfszamla/PDFCreator5Setup.exe HTTP/1.1", await requestLine);
            Assert.Equal(installer, File.ReadAllBytes(installerPath));
        }
    }
}
