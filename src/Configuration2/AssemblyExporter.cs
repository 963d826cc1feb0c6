/*
 * Writes a whole assembly out as source text on a background thread: one file for the
 * assembly-level information, one for each module type that IsExtensionClass does not exclude, and
 * one for each resource with bytes to copy. Start stores the log writer and runs Export through
 * BeginInvoke; IsRunning reads the resulting IAsyncResult, and Cancel raises cancelCount, which
 * Export checks before each type and resource. Every output path passes through GetSafePath, which
 * turns unusable names into GUIDs kept for the rest of the run, and then CreateOutputStream, which
 * reports the file and creates its folder.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using CodeTransforms;
using Reflector;
using Reflector.CodeModel;

namespace Configuration2
{
	internal sealed partial class AssemblyExporter
	{
		private ILogWriter logWriter;
		private IAssemblyManager assemblyManager;
		private IAssembly assembly;
		private ITranslatorManager translatorManager;
		private ILanguage language;
		private string outputName;
		private string outputDirectory;
		private IAsyncResult asyncResult;
		/// <summary>
		/// Above zero while Cancel waits; read by Export on the background thread.
		/// </summary>
		private int cancelCount;
		/// <summary>
		/// Map names that fail IsValidName to the GUID given them, so a namespace met again reuses
		/// the same folder.
		/// </summary>
		private IDictionary directoryNames = new Hashtable();
		private IDictionary fileNames = new Hashtable();

		#region AssemblyExporter()

		public AssemblyExporter(IAssembly iAssembly, IAssemblyManager iAssemblyManager, ILanguage iLanguage, ITranslatorManager iTranslatorManager, string name)
		{
			this.cancelCount = 0;
			// Folder used when the assembly has no location and SetName is not called.
			this.outputDirectory = Resources2.StringTable.adu(24285);

			this.assembly = iAssembly;
			this.assemblyManager = iAssemblyManager;
			this.language = iLanguage;
			this.translatorManager = iTranslatorManager;
			this.outputName = name;

			if (this.assembly.Location != null && this.assembly.Location.Length > 0)
			{
				string localTempDirectory = Environment.ExpandEnvironmentVariables(Resources2.StringTable.adu(24326));
				string specialTempDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

				// When the personal folder lies under the expanded form of the table string, that
				// prefix is put back in unexpanded form; CreateOutputStream expands environment
				// variables again, so the written path comes out the same.
				if (specialTempDirectory.StartsWith(localTempDirectory))
				{
					specialTempDirectory = Resources2.StringTable.adu(24326) + specialTempDirectory.Substring(localTempDirectory.Length);
				}

				string reflectorTempDirectory = Path.Combine(specialTempDirectory, Resources2.StringTable.adu(24347));
				// Default folder: the personal folder, a fixed subfolder from the string table,
				// then the assembly name.
				this.SetName(Path.Combine(reflectorTempDirectory, this.assembly.Name));
			}
		}

		#endregion

		/// <summary>
		/// The folder the files are written to.
		/// </summary>
		public string GetName()
		{
			return this.outputDirectory;
		}

		public void SetName(string directory)
		{
			this.outputDirectory = directory;
		}

		private ILogWriter ccw()
		{
			return this.logWriter;
		}

		public bool IsRunning()
		{
			// False before Start and once Export has returned, whether it finished or was
			// cancelled.
			return (this.asyncResult != null) && !this.asyncResult.IsCompleted;
		}

		private StreamWriter cdb(string directory, string fileName)
		{
			return new StreamWriter(this.CreateOutputStream(directory, fileName));
		}

		/// <summary>
		/// Starts the export in the background; the log writer hears of each file, each error
		/// and the progress in percent.
		/// </summary>
		public void Start(ILogWriter writer)
		{
			this.logWriter = writer;
			// BeginInvoke runs Export on a thread-pool thread; no callback is given, so completion
			// is seen only through asyncResult.
			this.asyncResult = new ThreadStart(this.Export).BeginInvoke(null, null);
		}

		/// <summary>
		/// Writes the assembly's attributes, one file per top-level type in a folder per
		/// namespace, and the resources, until done or cancelled. Compiler-made types are left
		/// out.
		/// </summary>
		private void Export()
		{
			WriterConfiguration configuration = new WriterConfiguration(this.outputName);
			// The extension is chosen once and used for the assembly file and every type file, but
			// not for resources.
			string extension = this.GetLanguageExtension();
			ArrayList types = new ArrayList();
			foreach (IModule module in this.assembly.Modules)
			{
				foreach (ITypeDeclaration type in module.Types)
				{
					if (!AssemblyExporter.IsExtensionClass(type))
					{
						types.Add(type);
					}
				}
			}
			// One step for each type and resource plus one for the assembly file, which counts as
			// done from the start. With 3 types and 1 resource, count is 5 and the reports after
			// each file are 40, 60, 80 and 100; integer division rounds down, so with a count of 3
			// the first report is 66.
			int count = types.Count + this.assembly.Resources.Count + 1;
			int done = 1;
			this.WriteAssembly(this.assembly, this.GetSafePath(string.Empty, "AssemblyInfo", extension), configuration);
			foreach (ITypeDeclaration type in types)
			{
				// Cancellation is checked only between files, so the file in progress is finished;
				// the remaining files are skipped and no final progress is sent.
				if (this.cancelCount > 0)
				{
					return;
				}
				this.WriteTypeDeclaration(type, this.GetSafePath(type.Namespace, type.Name, extension), configuration);
				this.logWriter.SetLimit((++done * 100) / count);
			}
			foreach (IResource resource in this.assembly.Resources)
			{
				if (this.cancelCount > 0)
				{
					return;
				}
				this.WriteResource(resource, this.GetSafePath(string.Empty, resource.Name, null));
				this.logWriter.SetLimit((++done * 100) / count);
			}
		}

		#region Cancel()

		public void Cancel()
		{
			if (this.IsRunning())
			{
				// Interlocked makes the raised count visible to the export thread, which reads it
				// between files.
				Interlocked.Increment(ref this.cancelCount);

				while (this.IsRunning())
				{
					// The calling thread keeps processing window messages while it waits for the
					// run to stop.
					Application.DoEvents();
				}

				// Lowered once the run has stopped, so a later Start is not cancelled before its
				// first type.
				Interlocked.Decrement(ref this.cancelCount);
			}
		}

		#endregion

		#region WriteAssembly

		private void WriteAssembly(IAssembly iAssembly, string fileName, ILanguageWriterConfiguration iLanguageWriterConfiguration)
		{
			ILanguage iLanguage = this.language;

			using (StreamWriter streamWriter = this.cdb(this.outputDirectory, fileName))
			{
				TextFormatter formatter = new TextFormatter();

				try
				{
					FeatureFlags featureFlags = new FeatureFlags();
					featureFlags.cuz(true);
					featureFlags.cur(true);
					featureFlags.cut(false);
					featureFlags.cuv(false);
					featureFlags.cux(false);

					// The translator is applied to assembly and module references in every case,
					// while the assembly and its modules are translated only when the language
					// sets Translate; references are read from the untranslated module.
					ITranslator iTranslator = this.translatorManager.CreateDisassembler(null, null);
					ILanguageWriter iLanguageWriter = iLanguage.GetWriter(formatter, iLanguageWriterConfiguration);

					if (iLanguage.Translate)
					{
						iAssembly = iTranslator.TranslateAssembly(iAssembly, false);
					}

					iLanguageWriter.WriteAssembly(iAssembly);

					foreach (IModule module in iAssembly.Modules)
					{
						IModule iModule = module;

						if (iLanguage.Translate)
						{
							iModule = iTranslator.TranslateModule(module, false);
						}

						iLanguageWriter.WriteModule(iModule);

						foreach (IAssemblyReference iAssemblyReference in module.AssemblyReferences)
						{
							IAssemblyReference iAssemblyReference2 = iTranslator.TranslateAssemblyReference(iAssemblyReference);
							iLanguageWriter.WriteAssemblyReference(iAssemblyReference2);
						}

						foreach (IModuleReference iModuleReference in module.ModuleReferences)
						{
							IModuleReference iModuleReference2 = iTranslator.TranslateModuleReference(iModuleReference);
							iLanguageWriter.WriteModuleReference(iModuleReference2);
						}
					}

					foreach (IResource iResource in iAssembly.Resources)
					{
						iLanguageWriter.WriteResource(iResource);
					}
				}
				catch (Exception x)
				{
					// A failure writes the exception text into the file and to the log, and the
					// text gathered so far is still appended below it.
					streamWriter.WriteLine(x.ToString());
					this.ReportError(x.ToString());
				}

				string text = formatter.ToString().Replace(Resources2.StringTable.adu(2291), Resources2.StringTable.adu(24402)).Replace(Resources2.StringTable.adu(24402), Resources2.StringTable.adu(2291));
				streamWriter.WriteLine(text);
			}
		}

		#endregion

		#region WriteTypeDeclaration

		private void WriteTypeDeclaration(ITypeDeclaration iTypeDeclaration, string fileName, ILanguageWriterConfiguration iLanguageWriterConfiguration)
		{
			ILanguage iLanguage = this.language;

			using (StreamWriter streamWriter = this.cdb(this.outputDirectory, fileName))
			{
				// The type is handed to the writer inside a namespace object that holds only that
				// type and carries its namespace name.
				INamespace iNamespace = new Reflector.CodeModel.Memory.Namespace();
				iNamespace.Name = iTypeDeclaration.Namespace;

				try
				{
					if (iLanguage.Translate)
					{
						// The translated copy keeps the documentation, which the writer
						// configuration asks for, at the optimization chosen for the export.
						ITranslator iTranslator = this.translatorManager.CreateDisassembler(Resources2.StringTable.adu(23943), this.outputName);
						iTypeDeclaration = iTranslator.TranslateTypeDeclaration(iTypeDeclaration, true, true);
					}

					iNamespace.Types.Add(iTypeDeclaration);
				}
				catch (Exception x)
				{
					streamWriter.WriteLine(x.ToString());
					this.ReportError(x.ToString());
				}

				TextFormatter formatter = new TextFormatter();
				ILanguageWriter iLanguageWriter = iLanguage.GetWriter(formatter, iLanguageWriterConfiguration);

				// A separate try, so writing still happens after a failed translation and each
				// failure is reported on its own.
				try
				{
					iLanguageWriter.WriteNamespace(iNamespace);
				}
				catch (Exception x)
				{
					streamWriter.WriteLine(x.ToString());
					this.ReportError(x.ToString());
				}

				string text = formatter.ToString().Replace(Resources2.StringTable.adu(2291), Resources2.StringTable.adu(24402)).Replace(Resources2.StringTable.adu(24402), Resources2.StringTable.adu(2291));
				streamWriter.WriteLine(text);
			}
		}

		#endregion

		#region WriteResource

		private void WriteResource(IResource iResource, string fileName)
		{
			byte[] byteData = null;

			IEmbeddedResource embeddedResource = iResource as IEmbeddedResource;

			// Embedded resources give their bytes directly; file resources are read from disk
			// below.
			if (embeddedResource != null)
			{
				byteData = embeddedResource.Value;
			}

			IFileResource fileResource = iResource as IFileResource;

			if (fileResource != null)
			{
				// The resource location is taken relative to the directory of its module's file,
				// with environment variables expanded.
				string moduleDirectory = Path.GetDirectoryName(fileResource.Module.Location);
				string fullFileName = Path.Combine(moduleDirectory, fileResource.Location);
				fullFileName = Environment.ExpandEnvironmentVariables(fullFileName);

				// Read only when the file exists and its full path lies inside the module
				// directory, so a location climbing out through a .. segment is skipped.
				if (File.Exists(fullFileName) && AssemblyExporter.IsInsideDirectory(Environment.ExpandEnvironmentVariables(moduleDirectory), fullFileName))
				{
					using (Stream stream = new FileStream(fullFileName, FileMode.Open, FileAccess.Read))
					{
						// Offset zero copies the whole file; otherwise a 32-bit little-endian
						// length is read from the start of the stream and that many following
						// bytes are taken.
						if (fileResource.Offset == 0)
						{
							byteData = new byte[stream.Length];
							stream.Read(byteData, 0, byteData.Length);
						}
						else
						{
							BinaryReader binaryReader = new BinaryReader(stream);
							int num = binaryReader.ReadInt32();
							byteData = new byte[num];
							stream.Read(byteData, 0, num);
						}
					}
				}
			}

			// Nothing is created or reported when no bytes were found, as for a missing file or
			// another kind of resource.
			if (byteData != null)
			{
				using (Stream @out = this.CreateOutputStream(this.outputDirectory, fileName))
				{
					@out.Write(byteData, 0, byteData.Length);
				}
			}
		}

		/// <summary>
		/// An empty or null directory means the current directory. The trailing separator keeps a
		/// sibling with the same prefix from matching: root C:\a\ does not match C:\ab\x. Case is
		/// ignored.
		/// </summary>
		private static bool IsInsideDirectory(string directory, string path)
		{
			string root = Path.GetFullPath((directory == null || directory.Length == 0) ? "." : directory);
			string full = Path.GetFullPath(path);

			if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				root += Path.DirectorySeparatorChar;
			}

			return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}

		#endregion

		#region CreateOutputStream

		private Stream CreateOutputStream(string directory, string fileName)
		{
			// Reported before the file is created, with the path relative to the output folder.
			this.ReportFile(fileName);
			// Expanding here resolves the unexpanded prefix the constructor may have kept in the
			// output folder.
			string text = Environment.ExpandEnvironmentVariables(Path.Combine(directory, fileName));
			string directoryName = Path.GetDirectoryName(text);

			if (!Directory.Exists(directoryName))
			{
				Directory.CreateDirectory(directoryName);
			}

			// File.Create replaces an existing file; the caller owns and disposes the stream,
			// which cdb wraps in a StreamWriter.
			return File.Create(text);
		}

		#endregion

		#region GetSafePath

		private string GetSafePath(string directory, string fileName, string extension)
		{
			// One reserved file name is swapped for another before anything else.
			fileName = ((fileName == Resources2.StringTable.adu(25173)) ? Resources2.StringTable.adu(25186) : fileName);

			// Strings from the table are replaced by one common string in both directory and file
			// names; the file name gets two further replacements.
			directory = directory.Replace(Resources2.StringTable.adu(23209), Resources2.StringTable.adu(20829));
			directory = directory.Replace(Resources2.StringTable.adu(23214), Resources2.StringTable.adu(20829));
			fileName = fileName.Replace(Resources2.StringTable.adu(23209), Resources2.StringTable.adu(20829));
			fileName = fileName.Replace(Resources2.StringTable.adu(23214), Resources2.StringTable.adu(20829));
			fileName = fileName.Replace(Resources2.StringTable.adu(25195), Resources2.StringTable.adu(20829));
			fileName = fileName.Replace(Resources2.StringTable.adu(23185), Resources2.StringTable.adu(20829));

			// A name mapped earlier is swapped for its GUID, which passes IsValidName, so it is
			// not mapped again. A name still invalid after the replacements gets a new GUID, and
			// every later call with that name returns the same one.
			if (this.directoryNames.Contains(directory))
			{
				directory = (string)this.directoryNames[directory];
			}
			if (this.fileNames.Contains(fileName))
			{
				fileName = (string)this.fileNames[fileName];
			}

			if (!AssemblyExporter.IsValidName(directory))
			{
				this.directoryNames.Add(directory, Guid.NewGuid().ToString());
				directory = (string)this.directoryNames[directory];
			}

			if (!AssemblyExporter.IsValidName(fileName))
			{
				this.fileNames.Add(fileName, Guid.NewGuid().ToString());
				fileName = (string)this.fileNames[fileName];
			}

			// The extension is added after mapping, so GUID names keep it; resources pass null and
			// keep their own name.
			if (extension != null && extension.Length > 0)
			{
				fileName += extension;
			}

			return Path.Combine(directory, fileName);
		}

		/// <summary>
		/// Rejects quotes, angle brackets, the pipe, control characters, wildcards, rooted paths
		/// and any .. segment between either kind of slash. An empty name passes, which places a
		/// file at the top of the output folder.
		/// </summary>
		private static bool IsValidName(string name)
		{
			for (int i = 0; i < name.Length; i++)
			{
				char c = name[i];

				switch (c)
				{
					case '\"':
					case '<':
					case '>':
					case '|':
						return false;
					default:
					{
						if (c < ' ')
						{
							return false;
						}

						if (c == '*' || c == '?')
						{
							return false;
						}
						break;
					}
				}
			}

			if (Path.IsPathRooted(name))
			{
				return false;
			}

			foreach (string part in name.Split('\\', '/'))
			{
				if (part == "..")
				{
					return false;
				}
			}

			return true;
		}

		#endregion

		#region GetLanguageExtension

		/// <summary>
		/// Picks the extension by comparing the language name with two table strings; any other
		/// language gets a third.
		/// </summary>
		private string GetLanguageExtension()
		{
			string name = this.language.Name;

			if (name == Resources2.StringTable.adu(24434))
			{
				return Resources2.StringTable.adu(25200);
			}

			if (name == Resources2.StringTable.adu(24439))
			{
				return Resources2.StringTable.adu(25213);
			}

			return Resources2.StringTable.adu(25226);
		}

		#endregion

		#region ReportError

		/// <summary>
		/// Error text and file names reach the log only after Start has set a writer.
		/// </summary>
		private void ReportError(string text)
		{
			if (this.ccw() != null)
			{
				this.ccw().RemoveName(text);
			}
		}

		#endregion

		#region ReportFile

		private void ReportFile(string text)
		{
			if (this.ccw() != null)
			{
				this.ccw().AddName(text);
			}
		}

		#endregion

		#region IsExtensionClass

		private static bool IsExtensionClass(ITypeDeclaration iTypeDeclaration)
		{
			// Excluded when the type is in the empty namespace with a name starting with a table
			// prefix, or when it has the first attribute but not the second.
			if (iTypeDeclaration.Namespace.Length == 0 && iTypeDeclaration.Name.StartsWith(Resources2.StringTable.adu(25235)))
			{
				return true;
			}

			ICustomAttribute customAttribute = AssemblyExporter.FindCustomAttribute(iTypeDeclaration, Resources2.StringTable.adu(25276), Resources2.StringTable.adu(25321));

			if (customAttribute != null)
			{
				ICustomAttribute customAttribute2 = AssemblyExporter.FindCustomAttribute(iTypeDeclaration, Resources2.StringTable.adu(25358), Resources2.StringTable.adu(25391));
				if (customAttribute2 == null)
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region FindCustomAttribute

		/// <summary>
		/// Returns the first attribute whose constructor is declared on the named type, or null
		/// when none matches.
		/// </summary>
		private static ICustomAttribute FindCustomAttribute(ICustomAttributeProvider iCustomAttributeProvider, string typeNamespace, string typeName)
		{
			foreach (ICustomAttribute customAttribute in iCustomAttributeProvider.Attributes)
			{
				IType declaringType = customAttribute.Constructor.DeclaringType;

				if (AssemblyExporter.IsType(declaringType, typeNamespace, typeName))
				{
					return customAttribute;
				}
			}

			return null;
		}

		#endregion

		#region IsType

		/// <summary>
		/// A match needs the exact name and namespace and no generic arguments; required and
		/// optional modifiers are unwrapped recursively, and any other kind of type fails.
		/// </summary>
		private static bool IsType(IType iType, string typeNamespace, string typeName)
		{
			ITypeReference typeReference = iType as ITypeReference;

			if (typeReference != null)
			{
				return typeReference.Name == typeName && typeReference.Namespace == typeNamespace && typeReference.GenericArguments.Count == 0;
			}

			IRequiredModifier requiredModifier = iType as IRequiredModifier;

			if (requiredModifier != null)
			{
				return AssemblyExporter.IsType(requiredModifier.ElementType, typeNamespace, typeName);
			}

			IOptionalModifier optionalModifier = iType as IOptionalModifier;

			if (optionalModifier != null)
			{
				return AssemblyExporter.IsType(optionalModifier.ElementType, typeNamespace, typeName);
			}
			return false;
		}

		#endregion

		/// <summary>
		/// Writer options for the export: every access level visible and no writer delegate.
		/// </summary>
		private sealed class WriterConfiguration : ILanguageWriterConfiguration, ILanguageWriterDelegateConfiguration
		{
			private string name;
			private IVisibilityConfiguration visibility = new VisibilityConfiguration();

			#region WriterConfiguration(string)

			public WriterConfiguration(string name)
			{
				this.name = name;
			}

			#endregion

			#region Visibility

			public IVisibilityConfiguration Visibility
			{
				get
				{
					return this.visibility;
				}
			}

			#endregion

			#region Item[string]

			public string this[string name]
			{
				get
				{
					// The six option names listed here get one value and any other name gets
					// another, both from the string table.
					if (name == Resources2.StringTable.adu(11435) ||
						name == Resources2.StringTable.adu(11464) ||
						name == Resources2.StringTable.adu(11493) ||
						name == Resources2.StringTable.adu(11518) ||
						name == Resources2.StringTable.adu(11551) ||
						name == Resources2.StringTable.adu(11401))
					{
						return Resources2.StringTable.adu(12733);
					}
					return Resources2.StringTable.adu(11426);
				}
			}

			#endregion

			#region WriterDelegate

			public ILanguageWriterDelegate WriterDelegate
			{
				get
				{
					return null;
				}
			}

			#endregion
		}

		/// <summary>
		/// Every flag is true, so no member is hidden by its access level.
		/// </summary>
		private sealed class VisibilityConfiguration : IVisibilityConfiguration
		{
			#region VisibilityConfiguration()

			public VisibilityConfiguration()
			{
			}

			#endregion

			#region Public

			public bool Public
			{
				get
				{
					return true;
				}
			}

			#endregion

			#region Private

			public bool Private
			{
				get
				{
					return true;
				}
			}

			#endregion

			#region Family

			public bool Family
			{
				get
				{
					return true;
				}
			}

			#endregion

			#region Assembly

			public bool Assembly
			{
				get
				{
					return true;
				}
			}

			#endregion

			#region FamilyAndAssembly

			public bool FamilyAndAssembly
			{
				get
				{
					return true;
				}
			}

			#endregion

			#region FamilyOrAssembly

			public bool FamilyOrAssembly
			{
				get
				{
					return true;
				}
			}

			#endregion
		}

		/// <summary>
		/// Caches each resolver answer by reference, a null answer too, since Contains tests the
		/// key; a later call with an equal reference skips the resolver.
		/// </summary>
		private sealed class ResolverCache : IAssemblyResolver
		{
			private IDictionary cache;
			private IAssemblyResolver resolver;

			#region ResolverCache(IAssemblyResolver)

			public ResolverCache(IAssemblyResolver iAssemblyResolver)
			{
				this.cache = new Hashtable();
				this.resolver = iAssemblyResolver;
			}

			#endregion

			#region Resolve(IAssemblyReference, string)

			public IAssembly Resolve(IAssemblyReference iAssemblyReference, string localPath)
			{
				if (this.cache.Contains(iAssemblyReference))
				{
					return (IAssembly)this.cache[iAssemblyReference];
				}
				IAssembly iAssembly = this.resolver.Resolve(iAssemblyReference, localPath);
				this.cache.Add(iAssemblyReference, iAssembly);
				return iAssembly;
			}

			#endregion
		}

		/// <summary>
		/// Plain-text IFormatter: colors, tooltips and reference targets are dropped, WriteProperty
		/// writes nothing, and indentation is written only when needed.
		/// </summary>
		private sealed class TextFormatter : IFormatter
		{
			private StringWriter writer = new StringWriter(CultureInfo.InvariantCulture);
			private bool newLine = false;
			private int indent = 0;

			#region TextFormatter()

			public TextFormatter()
			{
			}

			#endregion

			#region ToString

			public override string ToString()
			{
				return this.writer.ToString();
			}

			#endregion

			#region Write(string)

			public void Write(string text)
			{
				this.ApplyIndent();
				this.writer.Write(text);
			}

			#endregion

			#region WriteDeclaration(string)

			public void WriteDeclaration(string text)
			{
				this.WriteText(text);
			}

			#endregion

			#region WriteDeclaration(string, object)

			public void WriteDeclaration(string text, object target)
			{
				this.WriteText(text);
			}

			#endregion

			#region WriteComment(string)

			public void WriteComment(string text)
			{
				this.WriteColor(text, 8421504);
			}

			#endregion

			#region WriteLiteral(string)

			public void WriteLiteral(string text)
			{
				this.WriteColor(text, 8388608);
			}

			#endregion

			#region WriteKeyword(string)

			public void WriteKeyword(string text)
			{
				this.WriteColor(text, 128);
			}

			#endregion

			#region WriteIndent()

			public void WriteIndent()
			{
				this.indent++;
			}

			#endregion

			#region WriteLine()

			public void WriteLine()
			{
				this.writer.WriteLine();
				this.newLine = true;
			}

			#endregion

			#region WriteOutdent()

			public void WriteOutdent()
			{
				this.indent--;
			}

			#endregion

			#region WriteReference(string, string, object)

			public void WriteReference(string text, string toolTip, object reference)
			{
				this.ApplyIndent();
				this.writer.Write(text);
			}

			#endregion

			#region WriteProperty(string, string)

			public void WriteProperty(string name, string value)
			{
			}

			#endregion

			#region WriteText

			private void WriteText(string text)
			{
				this.ApplyIndent();
				this.writer.Write(text);
			}

			#endregion

			#region WriteColor

			private void WriteColor(string text, int color)
			{
				this.ApplyIndent();
				this.writer.Write(text);
			}

			#endregion

			#region ApplyIndent

			private void ApplyIndent()
			{
				// Indentation is written only before the first text after a WriteLine, one table
				// string per level: with indent 2, WriteLine then Write("x") puts the string twice
				// before x. WriteIndent and WriteOutdent change only the count, so they affect the
				// next line, not the current one.
				if (this.newLine)
				{
					for (int i = 0; i < this.indent; i++)
					{
						this.writer.Write(Resources2.StringTable.adu(25424));
					}

					this.newLine = false;
				}
			}

			#endregion
		}
	}
}
