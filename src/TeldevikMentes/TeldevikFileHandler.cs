/*
 * Static helpers for the archive run: they create a uniquely named date folder for a save, report
 * a folder's total size in readable units, prune the oldest save folders down to a limit, download
 * a file, replace the running program with a newer release, and rewrite a mapped-drive path into
 * its network form. The methods share no state; each logs progress through TeldevikLogger, and
 * callers decide their order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;

namespace ralvolor
{
    static class TeldevikFileHandler
    {
        /// <summary>
        /// Names the folder by today's date as yyyyMMdd and, if that name is taken, appends _1, _2
        /// and so on until a free name is found: with D and D_1 present, D_2 is created. A creation
        /// failure is only logged and the path is still returned, so the caller may get a folder
        /// that does not exist.
        /// </summary>
        public static string createDirectoryForArchive(string path)
        {
            int num = 0;
            string date = DateTime.Now.ToString("yyyyMMdd");
            string fullPath = date;
            while (Directory.Exists(System.IO.Path.Combine(path, fullPath)))
            {
                num++;
                fullPath = date + "_" + num;
            }
            try
            {
                TeldevikLogger.writeLog(LogEnum.DEBUG, "Mappa lérehozása." + fullPath);
                Directory.CreateDirectory(System.IO.Path.Combine(path, fullPath));
            }
            catch (Exception e)
            {
                TeldevikLogger.writeLog(LogEnum.HIBA, "Nem sikerült létrehozni a dátumos mappát." + e.Message);
            }
            return System.IO.Path.Combine(path, fullPath);
        }

        /// <summary>
        /// Sums the length of every file under path, recursively, then divides by 1024 until the
        /// value is below 1024 or the unit reaches TB. For 1,572,864 bytes this gives 1536 KB, then
        /// 1.5 MB, returned as 1.50 MB with the current culture's decimal separator. A missing path
        /// throws.
        /// </summary>
        public static string calculateDirSize(string path)
        {
            DirectoryInfo info = new DirectoryInfo(path);
            var total = (double)info.EnumerateFiles("*", SearchOption.AllDirectories).Sum(fi => fi.Length);

            string[] strings = { "B", "KB", "MB", "GB", "TB" };
            int index = 0;

            while (total >= 1024 && index < strings.Length - 1)
            {
                index++;
                total /= 1024;
            }

            return $"{total:0.00} {strings[index]}";
        }
        /// <summary>
        /// A megadott archiválási mappa alatti mappákat létrehozási idő szerint rendezi,
        /// és a legrégebbieket törli, hogy legfeljebb maxDirCount mappa maradjon.
        /// </summary>
        /// <param name="path">Maga az archiválási mappa útvonala</param>
        /// <param name="maxDirCount">A maximális dátumos mappák száma amit pedig meg akarunk hagyni, a többit törölni fogja csak időrend szerint.</param>
        public static void deleteOldSaveDirs(string path, int maxDirCount)
        {

            DirectoryInfo saveDirsQuery = new DirectoryInfo(path);

            // Every subfolder counts toward the limit, not only those created by
            // createDirectoryForArchive.
            DirectoryInfo[] saveDirs = saveDirsQuery.GetDirectories();
            var saveDirCount = saveDirs.Length;
            TeldevikLogger.writeLog(LogEnum.INFO, "--------------------- Mentések karbantartása ---------------------");
            if (saveDirCount > maxDirCount)
            {

                TeldevikLogger.writeLog(LogEnum.INFO, "A mentési útvonalon " + path + " több mentés található. \r\n Megengedett mentések száma: " + maxDirCount + "  Jelenlegi mentések száma: " + saveDirCount);

                bool loop = true;
                //Rendezés létrehozási idő szerint, a legrégebbi kerül előre
                for (int i = saveDirs.Length - 1; i >= 0 & loop == true; i--)
                {
                    loop = false;
                    for (int j = 0; j < i; j++)
                    {
                        if (saveDirs[j].CreationTimeUtc > saveDirs[j + 1].CreationTimeUtc)
                        {
                            (saveDirs[j + 1], saveDirs[j]) = (saveDirs[j], saveDirs[j + 1]);
                            loop = true;
                        }
                    }
                }

                //Torles a fenti loop alapjan
                for (int k = 0; k < saveDirCount - maxDirCount; k++)
                {
                    string dir = saveDirs[k].FullName;

                    TeldevikLogger.writeLog(LogEnum.INFO, "A következő mappa törlése: " + dir);
                    Directory.Delete(dir, true);

                }
            }
            else
            {
                TeldevikLogger.writeLog(LogEnum.INFO, "A mentési útvonalon " + path + " kevesebb mentés található. \r\n Megengedett mentések száma: " + maxDirCount + "  Jelenlegi mentések száma: " + saveDirCount + "  NINCS SZÜKSÉG TÖRLÉSRE");

            }
            TeldevikLogger.writeLog(LogEnum.INFO, "--------------------- Mentések karbantartásának vége ---------------------");
        }

        /// <summary>
        /// Any download failure is printed and followed by a 10-second countdown, and the method
        /// still returns normally, so callers can tell success from failure only by checking the
        /// destination file.
        /// </summary>
        public static void dlFile(string uri, string destination)
        {
            {
                using (var client = new WebClient())
                {
                    try
                    {
                        client.DownloadFile(uri, destination);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.Message);
                        TeldevikTools.countDown("A mentési folyamat hamarosan folytatódik", 10);
                    }
                }
            }

        }
        /// <summary>
        /// Önfrissítő funkcionalitás
        /// Ha a felhőben újabb programverzió érhető el, letölti és lecseréli az aktuális programfájlt.
        /// </summary>
        /// <param name="buffer"></param>
        public static void UpdateSelf(byte[] buffer)
        {
            var assembly_exe_location = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // The running executable's file version is compared with the version text downloaded
            // next; malformed text or a failed download throws out of the method.
            var currAppVersion = new Version(System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly_exe_location).FileVersion);
            var client = new WebClient();
            var latestApp_Version = new Version(client.DownloadString("https://downloads.example/userfiles/file/wmf/szsmentes/TeldevikMentes.ver"));
            TeldevikLogger.writeLog(LogEnum.INFO, "---------------TeldevikMentes Updater indul-------------------");

            TeldevikLogger.writeLog(LogEnum.INFO, "Verziók vizsgálata");
            TeldevikLogger.writeLog(LogEnum.INFO, "Aktuális programverzió: " + currAppVersion);
            TeldevikLogger.writeLog(LogEnum.INFO, "A felhőben lévő programverzió: " + latestApp_Version);
            // Only a strictly newer remote version starts the update; an equal or older one falls
            // through to the log-only branch.
            if (latestApp_Version > currAppVersion)
            {
                TeldevikLogger.writeLog(LogEnum.INFO, "Frissítés szükséges'");
                //Mono Check
                if (Environment.OSVersion.Platform == PlatformID.Unix || Environment.OSVersion.Platform == PlatformID.MacOSX)
                {
                    // On Unix-like platforms buffer, which no other branch uses, is written
                    // straight over the executable; the new copy is started and this process exits
                    // after half a second.
                    File.WriteAllBytes(assembly_exe_location, buffer);

                    Process.Start(assembly_exe_location);
                    System.Threading.Thread.Sleep(500);
                    Environment.Exit(0);
                }
                else //if we run on windows
                {

                    TeldevikLogger.writeLog(LogEnum.INFO, "Legújabb verzió letöltése");
                    // On Windows a running executable cannot be overwritten, so the new one is
                    // downloaded beside it with a .new extension and the batch file below swaps
                    // them.
                    client.DownloadFile(@"https://downloads.example/userfiles/file/wmf/szsmentes/TeldevikMentes.exe", Path.ChangeExtension(assembly_exe_location, ".new"));
                    string exe_file_name = System.IO.Path.GetFileName(assembly_exe_location);
                    string update_batchfile_path_withoutext = System.IO.Path.Combine(Path.GetDirectoryName(assembly_exe_location), Path.GetFileNameWithoutExtension(assembly_exe_location));
                    System.Console.WriteLine("A program frissítése szükséges. A program automatikusan bezárul a frissítés alatt...");

                    TeldevikTools.countDown("A folyamat hamarosan folytatódik...", 10);

                    // The script waits one second, kills any process with this executable's name,
                    // moves the .new file over the executable, deletes itself and starts the
                    // updated program; update_batchfile_path_withoutext plus .new is the same path
                    // ChangeExtension produced above.
                    using (var outputFile = new StreamWriter(new FileStream(update_batchfile_path_withoutext + "Update.bat", FileMode.Create)))
                    {
                        outputFile.WriteLine("@ECHO OFF");
                        outputFile.WriteLine("TIMEOUT /t 1 /nobreak > NUL");
                        outputFile.WriteLine("TASKKILL /IM \"{0}\" > NUL", exe_file_name);
                        outputFile.WriteLine("MOVE \"{0}\" \"{1}\"", update_batchfile_path_withoutext + ".new", assembly_exe_location);
                        outputFile.WriteLine("DEL \"%~f0\" & START \"\" /B \"{0}\"", assembly_exe_location);


                    }

                    ProcessStartInfo startInfo = new ProcessStartInfo(update_batchfile_path_withoutext + "Update.bat")
                    {
                        CreateNoWindow = false,
                        UseShellExecute = false,
                        WorkingDirectory = Path.GetDirectoryName(assembly_exe_location)
                    };

                    Process.Start(startInfo);


                    TeldevikLogger.writeLog(LogEnum.INFO, "TeldevikMentes.exe Programfájl cseréje");


                    TeldevikLogger.writeLog(LogEnum.INFO, "---------------TeldevikMentes Updater befejeződött-------------------");
                    // The process exits right after starting the script; the script's one-second
                    // wait and TASKKILL free the executable before MOVE runs.
                    Environment.Exit(0);
                }
            }
            else
            {
                TeldevikLogger.writeLog(LogEnum.INFO, "Frissítés nem szükséges.");
                TeldevikLogger.writeLog(LogEnum.INFO, "---------------TeldevikMentes Updater befejeződött-------------------");
            }

        }
        /// <summary>
        /// Treats the first character of archDbPath as a drive letter and reads
        /// HKCU\Network\&lt;letter&gt;\RemotePath, where Windows keeps persistent mapped drives. If
        /// a value is found, the first path segment is replaced by it and each later segment is
        /// appended with a trailing backslash, so X:\arch\db with RemotePath R becomes R\arch\db\.
        /// Otherwise archDbPath is returned unchanged. An empty archDbPath throws before the
        /// lookup.
        /// </summary>
        public static string detectAndParseUNCPath(string archDbPath)
        {
            string UNCPath = "";
            string driveLetter = Char.ToString(archDbPath[0]);
            string remotePath = null;
            TeldevikLogger.writeLog(LogEnum.INFO, "UNC elérési út ellenőrzése");
            try
            {
                //Registry check
                remotePath = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Network").
                OpenSubKey(driveLetter).GetValue("RemotePath").ToString();
            }
            catch (NullReferenceException n)
            {
                //If subkey does not exist Registry.GetValue throws NullRefEx
                TeldevikLogger.writeLog(LogEnum.INFO, "Subkey nem létezik vagy nem mappelt meghajtó - " + n.Message);
            }
            catch (Exception e)
            {
                TeldevikLogger.writeLog(LogEnum.INFO, "Ismerelen hiba történt a HKEY_CURRENT_USER\\Network ellenőrzése közben\r\n" + e.Message);
            }

            if (!string.IsNullOrEmpty(remotePath))
            {
                TeldevikLogger.writeLog(LogEnum.INFO, "UNC eleresi ut parszolasa a mappelt meghajtohoz (" + driveLetter + ")");
                TeldevikLogger.writeLog(LogEnum.INFO, driveLetter + ": ---> " + remotePath);
                int count = 0;
                // Only the first segment is replaced, so a path ending in a backslash yields an
                // empty last segment and a result ending in two backslashes.
                foreach (string s in archDbPath.Split('\\'))
                {
                    if (count == 0)
                    {
                        UNCPath = remotePath + @"\";
                        count++;
                    }
                    else
                    {
                        UNCPath = UNCPath + s + @"\";
                    }
                }
            }
            else
            {
                TeldevikLogger.writeLog(LogEnum.INFO, "Az archiválás útvonala nem UNC, tovább...");
                UNCPath = archDbPath;
            }
            return UNCPath;
        }
    }
}
