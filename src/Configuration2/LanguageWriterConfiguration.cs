/*
 * Holds language-writer settings as string properties, with local overrides layered over a backing
 * configuration. The indexer looks first at values set on this object, then at the configuration
 * given to the constructor, and otherwise returns an empty string; setting a name changes only the
 * local table.
 */
using System;
using System.Reflection;
using System.Collections;
using System.CodeDom;
using System.Reflection.Emit;
using System.Windows.Forms;
using Reflector;
using Reflector.CodeModel;

namespace Configuration2
{
	internal sealed class LanguageWriterConfiguration : ILanguageWriterConfiguration, ILanguageWriterDelegateConfiguration
	{

		private IVisibilityConfiguration m_visibility;
		public IVisibilityConfiguration Visibility
		{
				get
				{
						return m_visibility;
				}
				set
				{
						m_visibility = value;
				}
		}

		private IDictionary m_properties = new Hashtable();
		private IConfiguration m_configuration;

		public LanguageWriterConfiguration(IConfiguration configuration)
		{
				m_configuration = configuration;
		}

		public string this[string name]
		{
				get
				{
						// A name set locally to null still wins here and returns null, because
						// Contains checks the key, not the value.
						if (m_properties.Contains(name))
						{
								return (string) m_properties[name];
						}

						if ((m_configuration != null) && m_configuration.HasProperty(name))
						{
								return m_configuration.GetProperty(name);
						}

						return string.Empty;
				}
				set
				{
						m_properties[name] = value;
				}
		}

		public ILanguageWriterDelegate WriterDelegate
		{
				get
				{
						return null;
				}
		}
	}
}
