/*
 * Appends timestamped, level-tagged lines to TeldevikPDFcreator.log. By default the file goes in
 * the current directory as it was when the class was first used; a directory can also be passed
 * per call or set through LogfileDir.
 */
using System;
using System.IO;

namespace ralvolor
{
    static class TeldevikLogger
    {
        private static readonly string filename = "TeldevikPDFcreator.log";
        private static string logfileDir = Environment.CurrentDirectory;

        public static void writeLog(LogEnum level, string message)
        {
            writeLog(level, message, logfileDir);
        }
        public static void writeLog(LogEnum level, string message, string logFileDirectoryPath)
        {
            string errorType;
            switch (level)
            {
                case LogEnum.HIBA:
                    errorType = "HIBA";
                    break;

                case LogEnum.INFO:
                    errorType = "INFO";
                    break;

                case LogEnum.FIGYELMEZTETES:
                    errorType = "FIGYELMEZTETES";
                    break;

                case LogEnum.DEBUG:
                    errorType = "DEBUG";
                    break;
                default:
                    errorType = "UNDEFINED";
                    break;
            }

            // Each entry is the timestamp, the level name and the message, separated by a tab and
            // two spaces; the explicit \r\n plus WriteLine leaves a blank line after every entry.
            string timeStamp = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss: ");
            string finalFilePath = Path.Combine(logFileDirectoryPath, filename);

            string line = timeStamp + "\t  " + errorType + "\t  " + message + "\r\n";

            string lineFirst = null;
            //if file does not exist - will be created
            using (FileStream fs = File.Exists(finalFilePath) ? File.Open(finalFilePath, FileMode.Append) : File.Open(finalFilePath, FileMode.CreateNew))
            {
                // An empty file, whether just created or not, first gets a header line naming the
                // log path.
                if (fs.Length == 0)
                {
                    lineFirst = timeStamp + "\t  INFO\t  A Logfile létrejött: " + finalFilePath + "\r\n";

                }
                using (StreamWriter sw = new StreamWriter(fs))
                {
                    if (lineFirst != null)
                    {
                        sw.WriteLine(lineFirst);
                    }
                    sw.WriteLine(line);
                }
            }
        }
        public static string LogfileDir { get => logfileDir; set => logfileDir = value; }
    }
}
