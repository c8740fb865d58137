/*
 * Console and registry-path helpers, plus the bitness names used in Uninstall lookups and the
 * process exit codes.
 */
using System;
using System.Threading;

namespace ralvolor
{
    static class TeldevikTools
    {
        public static void countDown(string text, int seconds)
        {
            Console.Write(text);
            // Counts from seconds down to 0 inclusive, so 10 waits about 11 seconds.
            for (int i = seconds; i >= 0; i--)
            {
                Console.CursorLeft = text.Length + 1;
                Console.Write("{0} ", i);
                Thread.Sleep(1000);
            }
            // When complete, move to a new line before exiting
            Console.WriteLine("\r\n");
        }
        public static string GetLastPartOfRegistryKey(string registryPath)
        {
            if (string.IsNullOrEmpty(registryPath))
            {
                throw new ArgumentException("Registry path cannot be null or empty.", nameof(registryPath));
            }

            // Returns the part after the last backslash: ...\Module\ABC gives ABC.
            string[] pathParts = registryPath.Split('\\');
            return pathParts[pathParts.Length - 1];
        }
    }
    enum ProgramVersion
    {
        x86,
        x64
    }
    enum ExitCodes
    {
        /// <summary>
        /// Values run on from 1, so INVALID_CLIENTCONN_VALUE is 4.
        /// </summary>
        INVALID_PRODUCT_PARAMETER = 1,
        PDFCREATOR_INSTALLATION_FAILED,
        SZ7CLINET_NOT_INSTALLED,
        INVALID_CLIENTCONN_VALUE,
        PRINTERMAPPING_CREATION_FAILED,
        CONVERSIONPROFILE_CREATION_FAILED,
        DETECT_NUMBER_OF_CONVERSIONPROFILES_FAILED
    }
}
