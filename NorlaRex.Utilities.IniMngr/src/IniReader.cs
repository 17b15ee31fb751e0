/*
 * Parses an INI file into named sections of key/value pairs and answers lookups from them. The
 * constructor strips quotes from the path and from each value, and can pass values through
 * MISConstants.ReplaceConstant; RefreshData rereads a file without either step. A missing file
 * gives an empty parse, not an error. Missing sections and keys answer "NOVALUE". A reader built
 * with the parameterless constructor has no dictionary, so its GetValue throws and its
 * GetSectionList returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using NorlaRex.Utilities.InterfaceDef;

namespace NorlaRex.Utilities.IniMngr
{
    public class IniReader
    {
        /// <summary>
        /// Maps section name to section; null only for readers from the parameterless constructor.
        /// </summary>
        Dictionary<string, IniSection> IniData;

        public IniReader() { }

        /// <summary>
        /// Strips at most one leading and one trailing double quote, each on its own: "x" becomes
        /// x, and a lone leading quote is dropped too. A null source throws.
        /// </summary>
        public string RemoveGuillemet(string source)
        {
            if (source.StartsWith("\""))
            {
                source = source.Substring(1);
            }
            if (source.EndsWith("\""))
            {
                source = source.Substring(0, source.Length - 1);
            }
            return source;
        }

        public IniReader(string fileName, bool ReplaceConstant = true)
        {
            string[] content;
            try
            {
                IniData = new Dictionary<string, IniSection>();

                fileName = RemoveGuillemet(fileName);
 
                content = null;
                // A missing or empty path leaves content null, so the loop is skipped and the
                // reader ends up with one empty section named "".
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    content = File.ReadAllLines(fileName);
                }
            }
            catch (Exception ex)
            {
                // Any failure before parsing is rethrown with the path appended to its message.
                throw new Exception(string.Format("{0} -----> {1}", ex.Message, fileName));
            }

            // Lines before the first header go into an unnamed section that is dropped at that
            // header, because first is still true. Such lines survive only in a file with no
            // header at all, as section "".
            string trueKey = "";
            IniSection trueIni = new IniSection();
            bool first = true;
            for (int i = 0; content != null && i < content.Length; i++)
            {
                if (!string.IsNullOrEmpty(content[i]))
                {
                    if (content[i].Substring(0, 1) == "[")
                    {
                        if (!first)
                        {
                            try
                            {
                                // A repeated section name replaces the earlier section whole; the
                                // keys of the two are not merged.
                                IniData.Add(trueKey, trueIni);
                            }
                            catch (ArgumentException)
                            {
                                // On supprime la clé pour la remettre à jour.
                                IniData.Remove(trueKey);
                                IniData.Add(trueKey, trueIni);
                            }
                        }
                        first = false;
                        // Takes everything between the first and last character, so "[MAPPINGS]"
                        // gives MAPPINGS; the closing ']' is not checked.
                        trueKey = content[i].Substring(1, content[i].Length - 2);
                        trueIni = new IniSection();
                    }
                    else
                    {
                        // Splits at the first '=', so "a=b=c" gives key a and value b=c, with
                        // surrounding spaces kept. A non-empty line with no '=' throws from
                        // Substring(0, -1).
                        string value = RemoveGuillemet(content[i].Substring(content[i].IndexOf("=") + 1));
                        // With ReplaceConstant on, "<[Name]>" tokens in each value are filled from
                        // the MIS_Constant table.
                        trueIni.Add(content[i].Substring(0, content[i].IndexOf("=")), ReplaceConstant ? MISConstants.Inst.ReplaceConstant(value) : value);
                    }
                }
            }

            // The last section has no following header to store it, so it is stored here even when
            // it has no keys.
            if (trueIni != null)
            {
                try
                {
                    IniData.Add(trueKey, trueIni);
                }
                catch (ArgumentException)
                {
                    IniData.Remove(trueKey);
                    IniData.Add(trueKey, trueIni);
                }
            }
        }

        /// <summary>
        /// Relecture du fichier
        /// </summary>
        public void RefreshData(string fileName)
        {
            // The dictionary is replaced before the read, so if ReadAllLines throws, the reader is
            // left empty.
            IniData = new Dictionary<string, IniSection>();

            // Unlike the constructor, the path isn't unquoted and a missing file throws; values
            // keep their quotes and get no constant substitution.
            string[] content = File.ReadAllLines(fileName);
            string trueKey = "";
            IniSection trueIni = new IniSection();
            bool first = true;
            for (int i = 0; i < content.Length; i++)
            {
                if (string.IsNullOrEmpty(content[i]))
                {
                    continue;
                }
                if (content[i].Substring(0, 1) == "[")
                {
                    if (!first)
                    {
                        try
                        {
                            IniData.Add(trueKey, trueIni);
                        }
                        catch (ArgumentException)
                        {
                            // On supprime la clé pour la remettre à jour.
                            IniData.Remove(trueKey);
                            IniData.Add(trueKey, trueIni);
                        }
                    }
                    first = false;

                    trueKey = content[i].Substring(1, content[i].Length - 2);
                    trueIni = new IniSection();
                }
                else
                {
                    trueIni.Add(content[i].Substring(0, content[i].IndexOf("=")), content[i].Substring(content[i].IndexOf("=") + 1));
                }
            }

            IniData.Remove(trueKey);
            IniData.Add(trueKey, trueIni);
        }

        public string GetValue(string section, string key)
        {
            if (IniData == null)
            {
                throw new IniDataException(string.Format("Dictionary Empty"), EIniDataErrID.eIDAE_DictionaryEmpty);
            }
            
            if (IniData.ContainsKey(section))
            {
                IniSection trueIni = IniData[section];
                return trueIni.GetValue(key);
            }
            else
            {
                // A missing key inside an existing section also answers "NOVALUE", so callers
                // can't tell the two cases apart.
                return "NOVALUE";
            }
        }

        public List<string> GetSectionList()
        {
            if (IniData == null)
            {
                return null;
            }
            // Returns a copy, so callers can change the list without affecting the reader.
            return IniData.Keys.ToList();
        }

        public List<string> GetKeyList(string section)
        {
            try
            {
                IniSection trueIni = IniData[section];
                return trueIni.GetKeyList();
            }
            catch (Exception ex)
            {
                // An unknown section, or a reader with no dictionary, ends up here and is rethrown
                // with the section name appended.
                throw new Exception(string.Format("{0} section : {1} ", ex.Message, section));
            }
        }
    }
}
