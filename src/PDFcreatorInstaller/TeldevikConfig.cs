/*
 * Keeps the installer's settings in a case-insensitive dictionary backed by a key=value cfg file
 * next to the executable. The constructor either reads the file or writes the three defaults and
 * loads them. Callers change values with setSettingValue and persist them with updateCfgFile,
 * which rewrites the whole file. getSettings hands out the live dictionary, so later changes show
 * through it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace ralvolor
{
    class TeldevikConfig
    {
        private readonly string cfgPath;
        private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        readonly Dictionary<String, String> defaultSettings = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase)
            {
                { "vtk", "1111111111" },
                { "product", "sz7" },
                { "szpath", @"c:\emailszamla\" }
            };

        public TeldevikConfig()
        {
            var executingAssemblyLocation = Assembly.GetExecutingAssembly().Location;
            string workDir = Path.GetDirectoryName(executingAssemblyLocation);
            // The file is named after the executable, so C:\tools\ralvolor.exe uses
            // C:\tools\ralvolor.cfg.
            string cfgFileName = Path.GetFileNameWithoutExtension(executingAssemblyLocation) + ".cfg";
            this.cfgPath = Path.Combine(workDir, cfgFileName);
            TeldevikLogger.writeLog(LogEnum.INFO, "-------------------Config fájl vizsgálata-------------------");

            loadOrCreateCfg(this.cfgPath);
        }

        private void loadOrCreateCfg(string cfgPath)
        {
            if (File.Exists(cfgPath))
            {
                TeldevikLogger.writeLog(LogEnum.INFO, "A Config fájl létezik, beállítások betöltése a fájlból\r\n" + cfgPath);
                loadCfg(cfgPath);
            } else {
                TeldevikLogger.writeLog(LogEnum.INFO, "A Config fájl NEM létezik. Létrehozás és feltöltés alapértelmezett értékekkel.");
                createOrReplaceCfg(cfgPath, this.defaultSettings, ModeEnum.CREATE);
            }
        }

        /// <summary>
        /// Overwrites the file, since append is false. CREATE mode also loads each pair into memory
        /// through setSettingValue. UPDATE mode only writes, because the values are already there.
        /// </summary>
        private void createOrReplaceCfg(string cfgPath, Dictionary<string, string> settingsArray, ModeEnum mode)
        {
            using (StreamWriter sw = new StreamWriter(cfgPath, false))
            {
                foreach (KeyValuePair<string, string> item in settingsArray)
                {
                    sw.WriteLine(item.Key + "=" + item.Value);
                    if (mode.Equals(ModeEnum.CREATE))
                    {
                        setSettingValue(item.Key, item.Value);
                    }
                }
                sw.Close();
            }
        }
        private void loadCfg(string cfgPath)
        {
            string[] allLinesOfCfg = File.ReadAllLines(cfgPath);
            foreach (string item in allLinesOfCfg)
            {
                // Only truly empty lines are skipped. Keys are added with Add, so a key that
                // appears twice, even with different case, throws ArgumentException.
                if (item != "")
                {
                    string[] strlist = item.Split('=');
                    this.settings.Add(strlist[0], strlist[1]);
                    TeldevikLogger.writeLog(LogEnum.INFO, "Beállító kulcs neve: " + strlist[0] + " - Érték: " + strlist[1]);
                }
                else
                {
                    TeldevikLogger.writeLog(LogEnum.INFO, "Üres sort találtam a config fájlban. Sor kihagyása.");
                }
            }
        }

        /// <summary>
        /// The indexer assignment adds a missing key or replaces an existing one. The old value is
        /// read only to log the change.
        /// </summary>
        public void setSettingValue(string key, string value)
        {
            if (this.settings.ContainsKey(key))
            {
                TeldevikLogger.writeLog(LogEnum.INFO, "Beállító kulcs értékének módosítása: " + key + " - Régi Érték: " + settings[key] + " - Új Érték: " + value);
            }
            else
            {
                TeldevikLogger.writeLog(LogEnum.INFO, "Beállító kulcs létrehozása: " + key + " - Érték: " + value);
            }
            this.settings[key] = value;
        }
        public Dictionary<String, String> getSettings()
        {
            return this.settings;
        }
        public void updateCfgFile()
        {
            TeldevikLogger.writeLog(LogEnum.INFO, "Új értekek kiírása a configfájlba: " + this.cfgPath);
            createOrReplaceCfg(this.cfgPath, this.settings, ModeEnum.UPDATE);
        }
    }
}
