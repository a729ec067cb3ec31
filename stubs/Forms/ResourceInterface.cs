// Stand-in for the host's resource interface and its language strings (PriviZo.Windows.Forms),
// which can't be had here. FileResource reads the strings from strings.txt beside the assembly:
// one "key<TAB>text" a line.
using System;
using System.Collections.Generic;
using System.IO;

namespace PriviZo.Windows.Forms
{
    public interface ResourceInterface
    {
        Language Language { get; }
    }

    public class Language
    {
        private Dictionary<string, string> strings = new Dictionary<string, string>();

        public Language(string file)
        {
            foreach (string line in File.ReadAllLines(file))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0)
                {
                    strings[line.Substring(0, tab)] = line.Substring(tab + 1);
                }
            }
        }

        /// <summary>
        /// The text of the key; a key the file lacks comes back as itself.
        /// </summary>
        public string GetString(string key)
        {
            string text;
            return strings.TryGetValue(key, out text) ? text : key;
        }
    }

    public class FileResource : ResourceInterface
    {
        private Language language;

        public FileResource()
            : this(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "strings.txt"))
        {
        }

        public FileResource(string file)
        {
            language = new Language(file);
        }

        public Language Language
        {
            get { return language; }
        }
    }
}
