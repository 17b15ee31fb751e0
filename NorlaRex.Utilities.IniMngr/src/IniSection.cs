/*
 * Holds one INI section's key/value pairs. Adding an existing key overwrites its value, and
 * unknown keys answer "NOVALUE".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorlaRex.Utilities.IniMngr
{
    public class IniSection
    {
        Dictionary<string, string> section;
        public IniSection()
        {
            section = new Dictionary<string, string>();
        }

        public void Add(string key, string value)
        {
            try
            {
                section.Add(key, value);
            }
            catch (ArgumentException)
            {
                // On supprime la clé pour la remettre à jour.
                section.Remove(key);
                // The retry can't collide again after the remove, so for a repeated key the last
                // value added wins.
                Add(key, value);
            }
        }

        public string GetValue(string key)
        {
            if (section.ContainsKey(key))
            {
                return section[key];
            }
            else
            {
                return "NOVALUE";
            }
        }

        public List<string> GetKeyList()
        {
            return section.Keys.ToList();
        }
    }
}
