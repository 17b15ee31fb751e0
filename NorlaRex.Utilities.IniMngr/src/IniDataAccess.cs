/*
 * Keeps one shared set of parsed INI files, each stored under a caller-chosen file key, and
 * answers value lookups and "<[key]>" token substitution from them. Lookups that find the set
 * empty, or without either config file, first bootstrap it: the GreenWebIni app setting names an
 * INI loaded as WEBCONFIG, whose MAINGREENWAY/configini value names a second INI loaded as
 * GREENCONFIG. GREENCONFIG supplies the MAPPINGS section used by ReplaceMapping and the
 * SMART_WINBOOKS connect string exposed as CNCSmartWB. MISConstants reads CNCSmartWB to load its
 * constant table.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

namespace NorlaRex.Utilities.IniMngr
{
    public class IniDataAccess
    {
        private static IniDataAccess instance = null;
        private static readonly object padlock = new object();
        /// <summary>
        /// Parsed files by file key; RefreshData is the only place that replaces or removes an
        /// entry.
        /// </summary>
        Dictionary<string, IniReader> IniDatas;

        public static IniDataAccess Instance
        {
            get
            {
                lock (padlock)
                {
                    if (instance == null)
                    {
                        instance = new IniDataAccess();
                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Stays null until the CNCSmartWB getter runs, and RefreshData reads that null to keep
        /// constant substitution off.
        /// </summary>
        private string cncSmartWB = null;
        public string CNCSmartWB
        {
            get
            {
                if (cncSmartWB == null)
                {
                    // "Erreur" is cached the same way when GREENCONFIG is not loaded, so the
                    // lookup is not retried unless the setter is used.
                    cncSmartWB = GetCNCSmartWB();
                }
                return cncSmartWB;
            }
            set
            {
                cncSmartWB = value;
            }
        }

        private string greenConfig = null;
        public string GreenConfig
        {
            get
            {
                if (greenConfig == null)
                {
                    // Error texts are cached too: with no GreenWebIni setting the field holds "No
                    // GreenWebIni in App.Config or Web.Config", and later reads don't try to load
                    // again.
                    greenConfig = GetGreenConfig();
                }
                return greenConfig;
            }
            set { greenConfig = value; }
        }

        private IniDataAccess()
        {
            IniDatas = new Dictionary<string, IniReader>();
        }

        /// <summary>
        /// Substitution stays off until the connect string is known, because
        /// MISConstants.ReplaceConstant loads its table through CNCSmartWB, which is read from
        /// GREENCONFIG.
        /// </summary>
        public void RefreshData(string fileKey, string fileName, bool replaceConstant = true)
        {
            if (cncSmartWB == null)
                replaceConstant = false;

            // Remove does nothing for a new key, so these lines both add and replace; the file is
            // reparsed from disk on every call.
            IniDatas.Remove(fileKey);
            IniReader IniR = new IniReader(fileName, replaceConstant);
            IniDatas.Add(fileKey, IniR);
        }

        public bool GetIniReader(string fileKey, out IniReader retobj)
        {
            if (IniDatas.ContainsKey(fileKey))
            {
                retobj = IniDatas[fileKey];
                return true;
            }
            else
            {
                // On a miss the caller gets an empty reader, not null; its GetSectionList returns
                // null and its GetValue throws.
                retobj = new IniReader();
                return false;
            }
        }

        public bool GetValue(string fileKey, string section, string key, out string valeur)
        {
            // Reading GreenConfig loads both config files on the first lookup and does nothing
            // once the field is set.
            if (IniDatas.ContainsKey("GREENCONFIG") == false && IniDatas.ContainsKey("WEBCONFIG") == false)
            {
                _ = GreenConfig;
            }

            if (IniDatas.ContainsKey(fileKey))
            {
                IniReader IniR = IniDatas[fileKey];
                // A missing section or key still returns true with the value "NOVALUE"; only an
                // unknown file key returns false.
                valeur = IniR.GetValue(section, key);
                // Values from sections whose names begin with CNC get MAPPINGS applied, which also
                // uppercases the whole value.
                if (section.StartsWith("CNC"))
                {
                    valeur = ReplaceMapping(valeur);
                }
                return true;
            }
            else
            {
                valeur = string.Format("The file key {0} is not in dictionary", fileKey);
                return false;
            }
        }

        public bool GetValuesToString(string fileKey, string section, out string valeur)
        {
            if (IniDatas.ContainsKey(fileKey))
            {
                IniReader IniR = IniDatas[fileKey];
                valeur = string.Empty;
                bool first = true;
                // Pairs are joined with '_' and a trailing '_' is added: keys A=1 and B=2 give
                // "A=1_B=2_". A section with no keys gives "_", and an unknown section throws from
                // GetKeyList.
                foreach (string s in IniR.GetKeyList(section))
                {
                    if (first)
                    {
                        valeur += string.Format("{0}={1}", s, IniR.GetValue(section, s));
                        first = false;
                    }
                    else
                    {
                        valeur += string.Format("_{0}={1}", s, IniR.GetValue(section, s));
                    }
                }
                valeur += "_";
                return true;
            }
            else
            {
                valeur = string.Format("The file key {0} is not in dictionary", fileKey);
                return false;
            }
        }

        private string GetCNCSmartWB()
        {
            //GreenConfig.ini should be already been load, if not load it.
            if (greenConfig == null)
            {
                GetGreenConfig();
            }

            string valeur;
            // SMART_WINBOOKS doesn't start with CNC, so GetValue returns the raw value and the
            // mapping is applied here instead.
            if (Instance.GetValue("GREENCONFIG", "SMART_WINBOOKS", "ConnectString", out valeur))
            {
                valeur = ReplaceMapping(valeur);
                return valeur;
            }
            else
                return "Erreur";
        }

        private string GetGreenConfig()
        {
            string web_config = ConfigurationManager.AppSettings["GreenWebIni"];
            if (!string.IsNullOrEmpty(web_config))
            {
                // Both files load with substitution off, since constants need CNCSmartWB, which is
                // read from GREENCONFIG.
                Instance.RefreshData("WEBCONFIG", web_config, false);
                string valeur;
                if (Instance.GetValue("WEBCONFIG", "MAINGREENWAY", "configini", out valeur))
                {
                    // The configini value is used as a path. If that key is missing, the path is
                    // "NOVALUE", and since IniReader skips files that don't exist, GREENCONFIG
                    // becomes a reader holding one empty section named "".
                    Instance.RefreshData("GREENCONFIG", valeur, false);
                    return valeur;
                }
                else
                    return "Erreur";
            }
            else
                return "No GreenWebIni in App.Config or Web.Config";
        }

        public string ReplaceString(string Original, string FileKey)
        {
            // An empty set triggers the bootstrap; if that still loads nothing, Original comes
            // back unchanged.
            if (IniDatas.Count == 0)
            {
                _ = GreenConfig;
            }

            if (IniDatas.Count != 0)
            {
                if (IniDatas.ContainsKey(FileKey))
                {
                    foreach (string section in IniDatas[FileKey].GetSectionList())
                    {
                        foreach (string key in IniDatas[FileKey].GetKeyList(section))
                        {
                            // Each "<[key]>" token takes the value from the first section
                            // enumerated that holds the key, because later sections no longer find
                            // the token. For example, "Srv=<[Host]>" with Host=db1 gives
                            // "Srv=db1". Matching is case-sensitive.
                            Original = Original.Replace(string.Format("<[{0}]>", key), IniDatas[FileKey].GetValue(section, key));
                        }
                    }
                }
            }
            return Original;
        }

        public string ReplaceString(string Original)
        {
            if (IniDatas.Count == 0)
            {
                _ = GreenConfig;
            }

            if (IniDatas.Count != 0)
            {
                // The same substitution runs over every loaded file in enumeration order, so a key
                // found in several files takes its value from the first file reached.
                foreach (KeyValuePair<string, IniReader> kvp in IniDatas)
                {
                    foreach (string section in IniDatas[kvp.Key].GetSectionList())
                    {
                        foreach (string key in IniDatas[kvp.Key].GetKeyList(section))
                        {
                            Original = Original.Replace(string.Format("<[{0}]>", key), IniDatas[kvp.Key].GetValue(section, key));
                        }
                    }
                }
            }
            return Original;
        }

        public string ReplaceMapping(string original)
        {
            if (greenConfig == null)
            {
                GetGreenConfig();
            }

            string tmp;
            IniReader IniR;
            // If GREENCONFIG is not loaded or has no MAPPINGS, the text is only uppercased.
            Instance.GetIniReader("GREENCONFIG", out IniR);
            // Keys and values are uppercased as well, so case doesn't matter when matching:
            // original "abc" with mapping ab=xy gives "XYC".
            tmp = original.ToUpper();
            // The ?? covers the empty reader that GetIniReader returns when GREENCONFIG is absent,
            // since its section list is null.
            foreach(string key in (IniR.GetSectionList() ?? new List<string>()).Contains("MAPPINGS") ? IniR.GetKeyList("MAPPINGS") : new List<string>())
            {
                tmp = tmp.Replace(key.ToUpper(), IniR.GetValue("MAPPINGS", key).ToUpper());
            }

            return tmp;
        }
    }
}
