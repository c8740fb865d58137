/*
 * Checks ralvolor's start-up: the help switch, a first run that writes default settings, and a
 * later run that reads an existing ralvolor.cfg.
 */
using System.IO;
using Xunit;

namespace ralvolor.Tests
{
    public class StartTests
    {
        [Fact]
        public void HelpPrintsUsageAndExitsZero()
        {
            var ralvolor = new Ralvolor();

            int exitCode = ralvolor.Run("-?", out string output);

            Assert.Equal(0, exitCode);
            Assert.Contains("vtk=<value>", output);
            Assert.Contains("Press any key to exit...", output);
            // Help must not create the config file.
            Assert.False(File.Exists(ralvolor.CfgPath));
        }

        [Fact]
        public void FirstRunWritesDefaultsAndStopsAtBadProduct()
        {
            var ralvolor = new Ralvolor();
            // Mono has no system folder, so the server settings (szssrv.xml) are looked for in the working folder.
            File.WriteAllText(Path.Combine(ralvolor.Dir, "szssrv.xml"), "<serverparams><szssrv archivehome=\"arch\" dbhome=\"db\" /><databases><szerviz7 dbstartcheck=\"0\" /></databases></serverparams>");
            Directory.CreateDirectory(Path.Combine(ralvolor.Dir, "arch"));

            // product=xx is rejected with exit code 1, after the defaults are already on disk.
            int exitCode = ralvolor.Run("product=xx", out string output);

            Assert.Equal(1, exitCode);
            Assert.Contains("Operációs renszer: ", output);
            Assert.Contains("Hibás a megadott PRODUCT paraméter: xx. A telepítés nem folytatható.", output);
            // The default VTK 1111111111 goes into ralvolor.cfg and into the dbstartcheck
            // attribute of szssrv.xml in the folder named by archivehome.
            Assert.Equal(new[] { "vtk=1111111111", "product=xx", @"szpath=c:\emailszamla\" }, File.ReadAllLines(ralvolor.CfgPath));
            Assert.Contains("dbstartcheck=\"1111111111\"", File.ReadAllText(Path.Combine(ralvolor.Dir, "arch", "szssrv.xml")));
        }

        [Fact]
        public void LaterRunLoadsCfgSkippingBlankLines()
        {
            var ralvolor = new Ralvolor();
            // The blank second line must be noted in TeldevikPDFcreator.log while the later lines
            // are still read.
            File.WriteAllLines(ralvolor.CfgPath, new[] { "vtk=3333333333", "", "product=xx", "szpath=/tmp/" });

            int exitCode = ralvolor.Run("", out string output);

            Assert.Equal(1, exitCode);
            Assert.Contains("PRODUCT paraméter: xx.", output);
            Assert.Contains("Üres sort találtam a config fájlban.", File.ReadAllText(Path.Combine(ralvolor.Dir, "TeldevikPDFcreator.log")));
        }
    }
}
