/*
 * Adds and removes an add-in descriptor for each value of VisualStudioVersion by writing or
 * deleting an XML file in a per-user folder that the registry names. A version counts as present
 * only when both a machine-wide and a current-user registry value exist. The add-in counts as
 * installed for that version only when the descriptor file exists and its assembly element equals
 * this program's assembly path. Validate writes descriptors for present versions that lack one and
 * then asks running hosts to connect the add-in. Commit deletes only descriptors this program
 * owns. GetSettings and GetInstallCount report the same per-version checks without changing
 * anything.
 */
namespace VisualStudioAddinSetup
{
    using Fusion;
    using Reflector.AddinInstallation;
    using System.Collections;
    using System.IO;
    using System.Reflection;
    using Microsoft.Win32;
    using System.Security;
    using System;
    using System.Windows.Forms;
    using System.Xml;
    using System.Text;
    using StringTable = Resources2.StringTable;

    /// <summary>
    /// Holds no fields, so every query rereads the file system and registry rather than caching
    /// results between calls.
    /// </summary>
    internal sealed class AddinInstaller : IVisualStudioSetup
    {
        public AddinInstaller()
        {
        }

        /// <summary>
        /// Returns true only when the assembly file beside the entry assembly exists and a second
        /// file, named by the string table, sits in the same directory.
        /// </summary>
        public bool IsRegistered()
        {
            if (!File.Exists(GetAssemblyPath()))
            {
                return false;
            }
            string directoryName = Path.GetDirectoryName(GetAssemblyPath());
            return File.Exists(Path.Combine(directoryName, StringTable.GetString(0x1ca6)));
        }

        /// <summary>
        /// Uses the entry assembly's directory, so the result depends on which program started the
        /// process. IsOwnAddinFile compares descriptors against this exact string, so any change
        /// here makes existing descriptors look foreign.
        /// </summary>
        private static string GetAssemblyPath()
        {
            string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            return Path.Combine(path, StringTable.GetString(0x1cb7));
        }

        /// <summary>
        /// Does nothing unless IsRegistered is true. Otherwise it prepends a delimited entry to a
        /// registry value under the user key, and skips the write when that delimited entry is
        /// already present.
        /// </summary>
        public void Install()
        {
            if (!this.IsRegistered())
            {
                return;
            }
            string resourceText = Fusion.EmbeddedResourceReader.ReadEmbeddedText();
            try
            {
                RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryPaths.GetUserKeyPath());
                object currentValue = key.GetValue(StringTable.GetString(0x1cdc));
                // The same delimiter wraps both ends, so the IndexOf check below looks for the
                // whole wrapped text.
                string entry = StringTable.GetString(0x1cfd) + resourceText + StringTable.GetString(0x1cfd);
                if ((currentValue == null) || (currentValue.ToString().IndexOf(entry) < 0))
                {
                    // When the value does not exist yet, a fixed string-table suffix takes the
                    // place of the old value.
                    string newValue = entry + ((currentValue == null) ? StringTable.GetString(0x873) : currentValue.ToString());
                    // The result is capped at 100 characters, so trailing text is cut as entries
                    // are prepended. For example, a 60-character entry before a 70-character old
                    // value gives 130 characters, and only the first 100 are stored.
                    key.SetValue(StringTable.GetString(0x1cdc), newValue.Substring(0, Math.Min(newValue.Length, 100)));
                }
            }
            catch (SecurityException)
            {
            }
            catch (IOException exception)
            {
                // IO and access errors are shown to the user, while a SecurityException above is
                // swallowed with no message.
                ShowRegistryError(exception);
            }
            catch (UnauthorizedAccessException exception)
            {
                ShowRegistryError(exception);
            }
        }

        /// <summary>
        /// Inserts the exception message into a string-table format template and shows the result
        /// in a message box.
        /// </summary>
        private static void ShowRegistryError(Exception exception)
        {
            MessageBox.Show(string.Format(StringTable.GetString(0x1d02), exception.Message));
        }

        /// <summary>
        /// Returns true when at least one version received a new descriptor. ConnectAddins runs
        /// whether or not anything was written.
        /// </summary>
        public bool Validate()
        {
            bool installed = false;
            foreach (VisualStudioVersion version in Enum.GetValues(typeof(VisualStudioVersion)))
            {
                if (IsVisualStudioInstalled(version) && !IsInstalled(version))
                {
                    this.InstallFor(version);
                    installed = true;
                }
            }
            AddinConnector.ConnectAddins();
            return installed;
        }

        /// <summary>
        /// Removes descriptors only for versions whose host is present and whose file points at
        /// this assembly. Exceptions from UninstallFor are not caught here, but any exception from
        /// ClearStorage is swallowed.
        /// </summary>
        public void Commit()
        {
            foreach (VisualStudioVersion version in Enum.GetValues(typeof(VisualStudioVersion)))
            {
                if (IsVisualStudioInstalled(version) && IsInstalled(version))
                {
                    this.UninstallFor(version);
                }
            }
            try
            {
                StorageManager.ClearStorage();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds the descriptor as a root element with two children. A host element holds a name
        /// and the version number. An add-in element holds name, description, details, icon,
        /// assembly path, per-version class name and three flag values. Every element uses one
        /// namespace URI, which IsOwnAddinFile binds again to find the assembly element.
        /// </summary>
        public void InstallFor(VisualStudioVersion version)
        {
            string versionNumber = GetVersionNumber(version);
            XmlDocument document = new XmlDocument();
            document.AppendChild(document.CreateXmlDeclaration(StringTable.GetString(0x1d84), StringTable.GetString(0x1d89), StringTable.GetString(0x1d92)));
            string namespaceURI = StringTable.GetString(0x1d97);
            XmlElement root = document.CreateElement(StringTable.GetString(0x1de0), namespaceURI);
            document.AppendChild(root);
            XmlElement hostElement = document.CreateElement(StringTable.GetString(0x1df5), namespaceURI);
            root.AppendChild(hostElement);
            XmlElement hostNameElement = document.CreateElement(StringTable.GetString(0x542), namespaceURI);
            hostElement.AppendChild(hostNameElement);
            hostNameElement.InnerText = StringTable.GetString(0x1e0a);
            XmlElement hostVersionElement = document.CreateElement(StringTable.GetString(0x1e2b), namespaceURI);
            hostElement.AppendChild(hostVersionElement);
            hostVersionElement.InnerText = versionNumber;
            XmlElement addinElement = document.CreateElement(StringTable.GetString(0x1e38), namespaceURI);
            root.AppendChild(addinElement);
            XmlElement nameElement = document.CreateElement(StringTable.GetString(0x1e41), namespaceURI);
            addinElement.AppendChild(nameElement);
            nameElement.InnerText = StringTable.GetString(0x1091);
            XmlElement descriptionElement = document.CreateElement(StringTable.GetString(0x1e52), namespaceURI);
            addinElement.AppendChild(descriptionElement);
            descriptionElement.InnerText = StringTable.GetString(0x1e63);
            XmlElement detailsElement = document.CreateElement(StringTable.GetString(0x1ec4), namespaceURI);
            addinElement.AppendChild(detailsElement);
            detailsElement.InnerText = StringTable.GetString(0x1ed9);
            XmlElement iconElement = document.CreateElement(StringTable.GetString(0x205b), namespaceURI);
            addinElement.AppendChild(iconElement);
            // The icon text is read from a manifest resource of the executing assembly, not the
            // entry assembly.
            iconElement.InnerText = Fusion.EmbeddedResourceReader.ReadStream(Assembly.GetExecutingAssembly().GetManifestResourceStream(StringTable.GetString(0x2070)));
            XmlElement assemblyElement = document.CreateElement(StringTable.GetString(0x5ae), namespaceURI);
            addinElement.AppendChild(assemblyElement);
            string assemblyPath = GetAssemblyPath();
            assemblyElement.InnerText = assemblyPath;
            XmlElement classElement = document.CreateElement(StringTable.GetString(0x20a5), namespaceURI);
            addinElement.AppendChild(classElement);
            classElement.InnerText = GetAddinClassName(version);
            XmlElement loadElement = document.CreateElement(StringTable.GetString(0x20ba), namespaceURI);
            addinElement.AppendChild(loadElement);
            loadElement.InnerText = StringTable.GetString(0x4cc);
            XmlElement preloadElement = document.CreateElement(StringTable.GetString(0x20cb), namespaceURI);
            addinElement.AppendChild(preloadElement);
            preloadElement.InnerText = StringTable.GetString(0x740);
            XmlElement commandLineElement = document.CreateElement(StringTable.GetString(0x20e0), namespaceURI);
            addinElement.AppendChild(commandLineElement);
            commandLineElement.InnerText = StringTable.GetString(0x740);
            // GetAddinFilePath reads the same user key that IsVisualStudioInstalled requires, so
            // callers that check presence first get a non-null path.
            string filename = GetAddinFilePath(version);
            // The folder is created first because FileMode.Create creates the file but not missing
            // directories.
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            // FileMode.Create overwrites any existing descriptor at this path, including one that
            // points at another assembly.
            using (FileStream stream = new FileStream(filename, FileMode.Create))
            {
                XmlWriter writer = new XmlTextWriter(stream, Encoding.UTF8);
                document.WriteTo(writer);
                writer.Close();
            }
            // The key is opened writable because DeleteValue needs write access. A per-version
            // string-array value is deleted only when it holds exactly one element equal to a
            // fixed string; any other contents are left untouched.
            RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryPaths.GetUserKeyPath(), true);
            if (key != null)
            {
                string[] values = key.GetValue(StringTable.GetString(0x20f5) + versionNumber) as string[];
                if (((values != null) && (values.Length == 1)) && (values[0] == StringTable.GetString(0x2112)))
                {
                    key.DeleteValue(StringTable.GetString(0x20f5) + versionNumber);
                }
            }
            ManifestRecorder.Record(assemblyPath);
        }

        /// <summary>
        /// Any enum value outside the three cases throws. A new VisualStudioVersion member
        /// therefore needs a case here and in GetVersionNumber, or every loop over Enum.GetValues
        /// will throw.
        /// </summary>
        private static string GetAddinClassName(VisualStudioVersion version)
        {
            string str;
            switch (version)
            {
                case VisualStudioVersion.VS2005:
                    str = StringTable.GetString(0x2127);
                    break;

                case VisualStudioVersion.VS2008:
                    str = StringTable.GetString(0x2154);
                    break;

                case VisualStudioVersion.VS2010:
                    str = StringTable.GetString(0x2181);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(StringTable.GetString(0x21ae));
            }
            return str;
        }

        /// <summary>
        /// The returned string is written into the descriptor's host version and appended to
        /// registry paths in OpenVersionKey and InstallFor.
        /// </summary>
        private static string GetVersionNumber(VisualStudioVersion version)
        {
            string str;
            switch (version)
            {
                case VisualStudioVersion.VS2005:
                    str = StringTable.GetString(0x21bb);
                    break;

                case VisualStudioVersion.VS2008:
                    str = StringTable.GetString(0x21c0);
                    break;

                case VisualStudioVersion.VS2010:
                    str = StringTable.GetString(0x21c5);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(StringTable.GetString(0x21ae));
            }
            return str;
        }

        /// <summary>
        /// Reads a folder path from the version's current-user key and appends two fixed segments.
        /// Returns null when neither key path exists.
        /// </summary>
        private static string GetAddinFilePath(VisualStudioVersion version)
        {
            RegistryKey key = OpenVersionKey(version, Registry.CurrentUser);
            if (key == null)
            {
                return null;
            }
            string str = Path.Combine((string) key.GetValue(StringTable.GetString(0x21ce)), StringTable.GetString(0x21eb));
            return Path.Combine(str, StringTable.GetString(0x21f4));
        }

        /// <summary>
        /// File.Exists returns false for a null path, so a missing version key yields false here.
        /// </summary>
        private static bool IsInstalled(VisualStudioVersion version)
        {
            string str = GetAddinFilePath(version);
            if (File.Exists(str))
            {
                return IsOwnAddinFile(str);
            }
            return false;
        }

        /// <summary>
        /// Setting XmlResolver to null keeps Load from fetching external DTDs or entities. The
        /// XPath prefix is bound to the namespace URI used in InstallFor, and the match is an
        /// exact, case-sensitive string comparison with GetAssemblyPath.
        /// </summary>
        private static bool IsOwnAddinFile(string path)
        {
            XmlDocument document = new XmlDocument();
            document.XmlResolver = null;
            document.Load(path);
            XmlNamespaceManager manager = new XmlNamespaceManager(document.NameTable);
            manager.AddNamespace(StringTable.GetString(0x2215), StringTable.GetString(0x1d97));
            XmlNode node = document.SelectSingleNode(StringTable.GetString(0x221a), manager);
            return (node.InnerText == GetAssemblyPath());
        }

        /// <summary>
        /// Maps each present version to whether the add-in is installed for it. A SecurityException
        /// ends the loop and returns the entries gathered so far.
        /// </summary>
        public IDictionary GetSettings()
        {
            Hashtable hashtable = new Hashtable();
            try
            {
                foreach (VisualStudioVersion version in Enum.GetValues(typeof(VisualStudioVersion)))
                {
                    if (IsVisualStudioInstalled(version))
                    {
                        hashtable.Add(version, IsInstalled(version));
                    }
                }
            }
            catch (SecurityException)
            {
            }
            return hashtable;
        }

        /// <summary>
        /// Counts versions that are both present and installed. A SecurityException returns the
        /// count reached so far.
        /// </summary>
        public int GetInstallCount()
        {
            int num = 0;
            try
            {
                foreach (VisualStudioVersion version in Enum.GetValues(typeof(VisualStudioVersion)))
                {
                    if (IsVisualStudioInstalled(version) && IsInstalled(version))
                    {
                        num++;
                    }
                }
            }
            catch (SecurityException)
            {
            }
            return num;
        }

        /// <summary>
        /// Deletes the file only when IsInstalled confirms it points at this assembly, so
        /// descriptors written by other installs stay.
        /// </summary>
        public void UninstallFor(VisualStudioVersion version)
        {
            if (IsInstalled(version))
            {
                File.Delete(GetAddinFilePath(version));
            }
        }

        /// <summary>
        /// Both the machine value and the user value must exist. A host registered machine-wide but
        /// never run by this user counts as absent.
        /// </summary>
        private static bool IsVisualStudioInstalled(VisualStudioVersion version)
        {
            RegistryKey machineKey = OpenVersionKey(version, Registry.LocalMachine);
            bool machineInstalled = (machineKey != null) && (machineKey.GetValue(StringTable.GetString(0x2253)) != null);
            RegistryKey userKey = OpenVersionKey(version, Registry.CurrentUser);
            bool userInstalled = (userKey != null) && (userKey.GetValue(StringTable.GetString(0x21ce)) != null);
            if (machineInstalled)
            {
                return userInstalled;
            }
            return false;
        }

        /// <summary>
        /// Tries one registry prefix and then a second fallback prefix, each followed by the
        /// version number. Returns null when neither exists. Keys are opened read-only.
        /// </summary>
        private static RegistryKey OpenVersionKey(VisualStudioVersion version, RegistryKey baseKey)
        {
            string str = GetVersionNumber(version);
            RegistryKey key = baseKey.OpenSubKey(StringTable.GetString(0x2268) + str);
            if (key == null)
            {
                key = baseKey.OpenSubKey(StringTable.GetString(0x22a5) + str);
            }
            return key;
        }
    }
}
