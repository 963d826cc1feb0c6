/*
 * Keeps named settings sections and reads and writes them as a text file. Each section is a
 * ConfigurationStore held in a SortedList by name, and the indexer creates a section the first
 * time its name is asked for, so Load and callers reach sections the same way. Load scans for
 * header lines and hands the reader to that section's store. Save writes a header, the store's
 * entries and a blank line for each section. The untitled section's file name and display name are
 * swapped in both directions.
 */
using System;
using System.IO;
using System.Collections;
using Reflector;

namespace Configuration2
{
	internal sealed partial class ConfigurationManager : IConfigurationManager
	{
		private SortedList configurations = new SortedList();

		public ConfigurationManager()
		{
		}

		public IConfiguration this[string name]
		{
			get
			{
				// Asking for an unknown name adds an empty section, which Save then writes out.
				if (!this.configurations.Contains(name))
				{
					this.configurations.Add(name, new ConfigurationStore());
				}
				return (IConfiguration)this.configurations[name];
			}
		}

		public void Load(string fileName)
		{
			// A missing file loads nothing and raises no error.
			if (File.Exists(fileName))
			{
				Stream stream = File.OpenRead(fileName);
				try
				{
					this.Load(stream);
				}
				finally
				{
					if (stream != null)
					{
						stream.Dispose();
					}
				}
			}
		}

		public void Load(Stream stream)
		{
			StreamReader reader = new StreamReader(stream);
			try
			{
				// Lines that are not headers are skipped. After a header, the section's store
				// reads its entries from this same reader, and scanning resumes wherever that read
				// stopped.
				while (reader.Peek() != -1)
				{
					string line = reader.ReadLine();
					line = line.Trim();
					if (line.Length > 0 && line.StartsWith(ResourceManager.manager.GetString("Reflector.ConfigurationManager.SectionBegin")) && line.EndsWith(ResourceManager.manager.GetString("Reflector.ConfigurationManager.SectionEnd")))
					{
						// One character is stripped from each end of the trimmed header line.
						string sectionName = line.Substring(1, line.Length - 2);
						if (sectionName == ResourceManager.manager.GetString("Reflector.ConfigurationManager.UntitledSectionName"))
						{
							sectionName = ResourceManager.manager.GetString("Reflector.ConfigurationManager.UntitledSectionDisplayName");
						}
						ConfigurationStore configuration = (ConfigurationStore)this[sectionName];
						configuration.Load(reader);
					}
				}
			}
			finally
			{
				if (reader != null)
				{
					// Disposing the reader also closes the stream it wraps, so the caller's stream
					// is closed after loading, unlike with Save.
					reader.Dispose();
				}
			}
		}

		/// <summary>
		/// Writes the sections to the file, creating its folder when it does not exist yet.
		/// </summary>
		public void Save(string fileName)
		{
			string directory = Path.GetDirectoryName(fileName);
			if ((directory != null) && (directory.Length > 0) && !Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}
			// File.Create replaces any existing file.
			Stream stream = File.Create(fileName);
			try
			{
				this.Save(stream);
			}
			finally
			{
				stream.Dispose();
			}
		}

		/// <summary>
		/// Writes each section as Load reads it: a header line between the begin and end markers,
		/// the section's entries, and a blank line that ends the section. The stream stays open.
		/// </summary>
		public void Save(Stream stream)
		{
			StreamWriter writer = new StreamWriter(stream);
			foreach (DictionaryEntry entry in this.configurations)
			{
				string sectionName = (string)entry.Key;
				if (sectionName == ResourceManager.manager.GetString("Reflector.ConfigurationManager.UntitledSectionDisplayName"))
				{
					sectionName = ResourceManager.manager.GetString("Reflector.ConfigurationManager.UntitledSectionName");
				}
				writer.WriteLine(ResourceManager.manager.GetString("Reflector.ConfigurationManager.SectionBegin") + sectionName + ResourceManager.manager.GetString("Reflector.ConfigurationManager.SectionEnd"));
				((ConfigurationStore)entry.Value).Save(writer);
				writer.WriteLine();
			}
			// The writer is never closed, so this flush is what pushes the buffered text into the
			// stream.
			writer.Flush();
		}

		public override string ToString()
		{
			string text = string.Empty;
			MemoryStream stream = new MemoryStream();
			try
			{
				this.Save(stream);
				// Save leaves the position at the end of the stream; rewinding lets the reader see
				// all of the text.
				stream.Position = 0L;
				StreamReader reader = new StreamReader(stream);
				try
				{
					text = reader.ReadToEnd();
				}
				finally
				{
					if (reader != null)
					{
						reader.Dispose();
					}
				}
			}
			finally
			{
				if (stream != null)
				{
					stream.Dispose();
				}
			}
			return text;
		}
	}
}
