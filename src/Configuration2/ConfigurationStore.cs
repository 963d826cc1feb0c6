/*
 * Keeps string settings as an ordered list of name/value entries and raises PropertyChanged with
 * the setting's name whenever an entry is added, changed or removed. Setting a value equal to its
 * default removes the entry, so only non-default values are held and saved. Load replaces the list
 * with entries read line by line from a reader, stopping at the first blank or tab-indented line.
 * Save writes each entry as name:"value", which Load parses back into the same pairs.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace Configuration2
{
    internal sealed partial class ConfigurationStore : Reflector.IConfiguration, Reflector.INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void Clear()
        {
            // Walks from the end because each ClearProperty call removes an entry, and going
            // backward keeps the lower indices valid; each removal raises its own PropertyChanged.
            for (int i = this.entries.Count - 1; i >= 0; i--)
            {
                PropertyEntry entry = (PropertyEntry)this.entries[i];
                this.ClearProperty(entry.Name);
            }
        }

        public bool HasProperty(string name)
        {
            for (int i = 0; i < this.entries.Count; i++)
            {
                PropertyEntry entry = (PropertyEntry)this.entries[i];
                // Names are compared with ordinal, case-sensitive string equality, here and in
                // every lookup of this class.
                if (name == entry.Name)
                {
                    return true;
                }
            }
            return false;
        }

        public void ClearProperty(string name)
        {
            // Backward so that RemoveAt does not shift entries still to be checked; every entry
            // with the name is removed and each removal raises an event.
            for (int i = this.entries.Count - 1; i >= 0; i--)
            {
                PropertyEntry entry = (PropertyEntry)this.entries[i];
                if (name == entry.Name)
                {
                    this.entries.RemoveAt(i);
                    this.OnPropertyChanged(new PropertyChangedEventArgs(name));
                }
            }
        }

        public void SetProperty(string name, string value)
        {
            this.SetProperty(name, value, null);
        }

        public void SetProperty(string name, string value, string defaultValue)
        {
            // A value equal to the default is stored as absence, so SetProperty(name, null)
            // through the two-argument overload removes the entry, and GetProperty with the same
            // default then returns that default again.
            if (value == defaultValue)
            {
                this.ClearProperty(name);
                return;
            }
            for (int i = 0; i < this.entries.Count; i++)
            {
                PropertyEntry entry = (PropertyEntry)this.entries[i];
                if (name == entry.Name)
                {
                    // Setting the value an entry already has raises no event.
                    if (value != entry.Value)
                    {
                        entry.Value = value;
                        this.OnPropertyChanged(new PropertyChangedEventArgs(name));
                    }
                    return;
                }
            }
            this.entries.Add(new PropertyEntry(name, value));
            this.OnPropertyChanged(new PropertyChangedEventArgs(name));
        }

        public string GetProperty(string name)
        {
            return this.GetProperty(name, null);
        }

        public string GetProperty(string name, string defaultValue)
        {
            for (int i = 0; i < this.entries.Count; i++)
            {
                PropertyEntry entry = (PropertyEntry)this.entries[i];
                if (name == entry.Name)
                {
                    // An entry holding null, stored when the default differed, returns null here
                    // rather than defaultValue.
                    return entry.Value;
                }
            }
            return defaultValue;
        }

        internal void Load(StreamReader reader)
        {
            this.Clear();
            int index = 0;
            // Each accepted line becomes one entry; index counts the lines accepted so far and
            // names an entry whose line carries no name.
            while (reader.Peek() != -1)
            {
                long position = reader.BaseStream.Position;
                string line = reader.ReadLine();
                // Indentation is tested before Trim, so a tab-indented line ends the block even
                // though trimming would leave text.
                bool indented = line.StartsWith("\t");
                line = line.Trim();
                if ((line.Length > 0) && !indented)
                {
                    string name = index.ToString(CultureInfo.InvariantCulture);
                    string value = line;
                    int colonIndex = line.IndexOf(":");
                    int quoteIndex = line.IndexOf("\"");
                    // The colon splits name from value only when it comes before the first quote;
                    // with no quote, quoteIndex is -1 and the line stays whole. Example:
                    // Color:"Red" gives name "Color" and value Red, while a:b as the first line
                    // gives name "0" and value a:b.
                    if ((colonIndex != -1) && (colonIndex < quoteIndex))
                    {
                        name = line.Substring(0, colonIndex);
                        value = line.Substring(colonIndex + 1);
                    }
                    if (value.StartsWith("\""))
                    {
                        value = value.Substring(1);
                    }
                    if (value.EndsWith("\""))
                    {
                        value = value.Substring(0, value.Length - 1);
                    }
                    // A repeated name overwrites the earlier value instead of adding a second
                    // entry.
                    this.SetProperty(name, value);
                }
                else
                {
                    // Sets the base stream back to the position recorded before this line was
                    // read, then stops reading.
                    reader.BaseStream.Position = position;
                    return;
                }
                index++;
            }
        }

        /// <summary>
        /// Writes one name:"value" line per entry, in the order Load reads them back.
        /// </summary>
        internal void Save(StreamWriter writer)
        {
            for (int i = 0; i < this.entries.Count; i++)
            {
                PropertyEntry entry = (PropertyEntry)this.entries[i];
                writer.WriteLine(entry.Name + ":\"" + entry.Value + "\"");
            }
        }

        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }

        private System.Collections.ArrayList entries = new System.Collections.ArrayList(0);

        /// <summary>
        /// Mutable pair stored in entries; SetProperty changes Value in place instead of replacing
        /// the entry.
        /// </summary>
        private sealed class PropertyEntry
        {
            public string Name;
            public string Value;

            public PropertyEntry(string name, string value)
            {
                this.Name = name;
                this.Value = value;
            }
        }
    }
}
