using System;
using System.IO;
using App.Metadata;
using Configuration2;
using Reflector;
using Reflector.CodeModel;

namespace Security.Tests
{
	/// <summary>
	/// The sample assembly that the test project builds, loaded as the program loads a file, and
	/// the translator that the program gets for a language that translates.
	/// </summary>
	internal static class TestSupport
	{
		public static readonly string SamplePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.dll");

		public static IAssembly LoadSample()
		{
			return new AssemblyManager().LoadFile(SamplePath);
		}

		public static ITypeDeclaration FindType(IAssembly assembly, string name)
		{
			foreach (ITypeDeclaration type in assembly.Modules[0].Types)
			{
				if (type.Name == name)
				{
					return type;
				}
			}
			return null;
		}

		/// <summary>
		/// The version value sorts after every threshold, so every simplification is on.
		/// </summary>
		public static ITranslator NewTranslator()
		{
			return new TranslatorManager(null).CreateDisassembler("s1", "s99999");
		}
	}
}
