/*
 * Loads an INI file into memory, keeps its sections and keys in file order, and writes them back.
 * OpenFile first clears any earlier content, then passes each header to GetSection and each key
 * line to SetData. GetData reads values, SetData adds or overwrites one, and SaveData rewrites the
 * whole file at the path that was last loaded. Every public method takes the same lock, and
 * GetSection, which takes none, is called only under it, so the name list, the dictionary and the
 * loaded flag change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace TelbeLia.Files
{
    /// <summary>
    /// An INI file: "[section]" lines and "key=value" lines, the value being the text after the
    /// first '='. Keys before the first section belong to the section string.Empty. One parser is
    /// used from several threads.
    /// </summary>
    public class CfgFileParser
    {
        /// <summary>
        /// Name is the text before the first '=' and Data is the rest, so "Host=a=b" gives "Host"
        /// and "a=b".
        /// </summary>
        public class CfgEntry
        {
            public string Name;
            public string Data;
        }

        private class Section
        {
            /// <summary>
            /// Entries keeps file order for SaveData, and ByName holds the same objects, so an
            /// update made through either list is seen by both.
            /// </summary>
            public readonly List<CfgEntry> Entries = new List<CfgEntry>();
            public readonly Dictionary<string, CfgEntry> ByName = new Dictionary<string, CfgEntry>();
        }

        private readonly object m_lock = new object();
        /// <summary>
        /// The order SaveData writes sections in; GetSection puts the unnamed section first.
        /// </summary>
        private readonly List<string> m_sectionNames = new List<string>();
        private readonly Dictionary<string, Section> m_sections = new Dictionary<string, Section>();
        /// <summary>
        /// This is set only after a successful load, and SaveData writes to it.
        /// </summary>
        private string m_path = string.Empty;

        public bool IsFileLoaded { get; private set; }

        // Open: false when the file is missing; OpenOrCreate makes a missing file; Create starts it empty.
        public bool OpenFile(string path, FileMode mode)
        {
            lock (m_lock)
            {
                // Clearing first keeps keys of an earlier file out, and a failed load leaves the
                // parser empty and not loaded.
                CloseFile();
                try
                {
                    bool exists = File.Exists(path);
                    if (!exists && mode == FileMode.Open)
                        return false;
                    // With Create, or when the file is missing, an empty file is written, so the
                    // loop below reads nothing.
                    if (!exists || mode == FileMode.Create)
                        File.WriteAllText(path, string.Empty);
                    string section = string.Empty;
                    foreach (string rawLine in File.ReadAllLines(path))
                    {
                        // A value keeps its spaces; texts may end with one.
                        string line = rawLine.TrimStart();
                        // Trailing spaces are cut only for the header test, so "[FTP]  " still
                        // counts as a header.
                        string header = line.TrimEnd();
                        if (header.StartsWith("[") && header.EndsWith("]"))
                        {
                            // "[GENERAL]" gives "GENERAL"; "[]" gives string.Empty, the same
                            // section as keys before any header.
                            section = header.Substring(1, header.Length - 2);
                            // The section is made even when it has no keys, so GetData(section)
                            // returns an empty list instead of null and SaveData still writes its
                            // header.
                            GetSection(section, true);
                            continue;
                        }
                        int separator = line.IndexOf('=');
                        // A line with no '=' or with nothing before it is skipped and is not
                        // written back by SaveData; a repeated key keeps its first place but takes
                        // the later value.
                        if (separator > 0)
                            SetData(section, line.Substring(0, separator), line.Substring(separator + 1));
                    }
                }
                catch (Exception)
                {
                    // After a read or write error the parser is emptied again and IsFileLoaded
                    // stays false.
                    CloseFile();
                    return false;
                }
                m_path = path;
                IsFileLoaded = true;
                return true;
            }
        }

        // The value of the key, or string.Empty when it is missing.
        public string GetData(string section, string key)
        {
            lock (m_lock)
            {
                // A lookup never creates a section. Keys match with the dictionary's default
                // comparer, which is case-sensitive.
                Section found = GetSection(section, false);
                CfgEntry entry;
                if (found != null && found.ByName.TryGetValue(key, out entry))
                    return entry.Data;
                return string.Empty;
            }
        }

        // The section's entries in file order, or null when the section is missing.
        public List<CfgEntry> GetData(string section)
        {
            lock (m_lock)
            {
                Section found = GetSection(section, false);
                if (found == null)
                    return null;
                // Callers get copies, so changing them can't alter the parser's data outside the
                // lock.
                List<CfgEntry> result = new List<CfgEntry>();
                foreach (CfgEntry entry in found.Entries)
                    result.Add(new CfgEntry { Name = entry.Name, Data = entry.Data });
                return result;
            }
        }

        public void SetData(string section, string key, string value)
        {
            lock (m_lock)
            {
                Section found = GetSection(section, true);
                CfgEntry entry;
                // An existing key keeps its position and only its value changes; a new key goes to
                // the end of its section.
                if (found.ByName.TryGetValue(key, out entry))
                {
                    entry.Data = value;
                    return;
                }
                entry = new CfgEntry { Name = key, Data = value };
                found.Entries.Add(entry);
                found.ByName[key] = entry;
            }
        }

        public void SaveData()
        {
            lock (m_lock)
            {
                // Nothing is written after a failed OpenFile or after CloseFile.
                if (!IsFileLoaded)
                    return;
                StringBuilder text = new StringBuilder();
                foreach (string name in m_sectionNames)
                {
                    // The unnamed section gets no header line, so its keys load back into
                    // string.Empty.
                    if (name != string.Empty)
                        text.Append('[').Append(name).Append(']').AppendLine();
                    foreach (CfgEntry entry in m_sections[name].Entries)
                        text.Append(entry.Name).Append('=').Append(entry.Data).AppendLine();
                }
                File.WriteAllText(m_path, text.ToString());
            }
        }

        public void CloseFile()
        {
            lock (m_lock)
            {
                // Only the in-memory content is dropped; the file on disk is left as it is.
                IsFileLoaded = false;
                m_sectionNames.Clear();
                m_sections.Clear();
            }
        }

        private Section GetSection(string name, bool create)
        {
            Section found;
            // With create false a missing name gives null, and with true the caller always gets a
            // section.
            if (!m_sections.TryGetValue(name, out found) && create)
            {
                found = new Section();
                m_sections[name] = found;
                // Keys without a section are written first, before any header.
                if (name == string.Empty)
                    m_sectionNames.Insert(0, name);
                else
                    m_sectionNames.Add(name);
            }
            return found;
        }
    }
}
