// Stand-in for the STA.Settings INIFile class: reads an INI file's sections and keys, changes them in memory and writes them back on Flush.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace STA.Settings
{
    public class INIFile
    {
        readonly string m_FileName;
        readonly Dictionary<string, Dictionary<string, string>> m_Sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        bool m_Dirty;

        public INIFile(string FileName)
        {
            m_FileName = FileName;
            if (!File.Exists(FileName)) return;
            Dictionary<string, string> section = null;
            foreach (string raw in File.ReadAllLines(FileName))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line[0] == ';' || line[0] == '#') continue;
                if (line[0] == '[' && line.EndsWith("]"))
                {
                    string name = line.Substring(1, line.Length - 2).Trim();
                    if (!m_Sections.TryGetValue(name, out section)) m_Sections[name] = section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    continue;
                }
                int eq = line.IndexOf('=');
                if (section == null || eq <= 0) continue;
                section[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public string GetValue(string SectionName, string Key, string DefaultValue) =>
            m_Sections.TryGetValue(SectionName, out var section) && section.TryGetValue(Key, out var value) ? value : DefaultValue;

        public void SetValue(string SectionName, string Key, string Value)
        {
            if (!m_Sections.TryGetValue(SectionName, out var section)) m_Sections[SectionName] = section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            section[Key] = Value ?? "";
            m_Dirty = true;
        }

        // Writes the changes to the file.
        public void Flush()
        {
            if (!m_Dirty) return;
            var sb = new StringBuilder();
            foreach (var section in m_Sections)
            {
                sb.Append('[').Append(section.Key).Append(']').AppendLine();
                foreach (var key in section.Value) sb.Append(key.Key).Append('=').Append(key.Value).AppendLine();
                sb.AppendLine();
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(m_FileName));
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            File.WriteAllText(m_FileName, sb.ToString());
            m_Dirty = false;
        }
    }
}
