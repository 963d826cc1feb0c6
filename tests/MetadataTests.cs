/*
 * Checks the metadata reader and writer against the sample assembly that LoadSample and FindType
 * give. Names joins member names with spaces so that fields, properties and events can be compared
 * in reading order. The round-trip test saves the sample with SaveFile and loads the copy with a
 * second manager. It then compares the Describe text of both, so any change in identity,
 * resources, types or instructions shows up as a string mismatch. The Win32 resource test writes a
 * resource directory into a stream and reads it back through a single section placed at the same
 * virtual address the writer was given.
 */
using System;
using System.IO;
using System.Text;
using App.Metadata;
using Configuration2;
using Reflector.CodeModel;
using Xunit;
using static Security.Tests.TestSupport;

namespace Security.Tests
{
	public class MetadataTests
	{
		private static string Names(System.Collections.IEnumerable members)
		{
			// Each item is cast to IMemberReference. The trailing space is trimmed, and an empty
			// collection gives an empty string.
			StringBuilder text = new StringBuilder();
			foreach (IMemberReference member in members)
			{
				text.Append(member.Name).Append(' ');
			}
			return text.ToString().Trim();
		}

		[Fact]
		public void LoadFileReadsTypesMembersResourcesAndCode()
		{
			IAssembly sample = LoadSample();

			Assert.Equal(string.Empty, sample.Status);
			Assert.Equal(new Version(1, 2, 3, 4), sample.Version);
			ITypeDeclaration circle = FindType(sample, "Circle");
			Assert.Equal("Sample", circle.Namespace);
			Assert.Equal("IShape", circle.Interfaces[0].Name);
			Assert.Equal("Builder", circle.NestedTypes[0].Name);
			// The order is the order the reader returns, and it includes the backing field of the
			// Name property.
			Assert.Equal("Precision count radius Changed <Name>k__BackingField", Names(circle.Fields));
			Assert.Equal("Area Name Count", Names(circle.Properties));
			Assert.Equal("Changed", Names(circle.Events));
			// Fields[0] is Precision, whose initializer is read back as the literal 3.
			Assert.Equal(3, ((ILiteralExpression) circle.Fields[0].Initializer).Value);
			Assert.Equal("get_Area", circle.Properties[0].GetMethod.Name);
			Assert.Equal("add_Changed", circle.Events[0].AddMethod.Name);
			Assert.Equal("radius", MemberNameFormatter.GetMethod(circle, ".ctor").Parameters[0].Name);

			// The loop keeps the last resource with that name; if there is none, note stays null
			// and reading its Value throws.
			IEmbeddedResource note = null;
			foreach (IResource resource in sample.Resources)
			{
				if (resource.Name == "Sample.Note.txt")
				{
					note = (IEmbeddedResource) resource;
				}
			}
			Assert.StartsWith("A text resource of the sample assembly.", Encoding.UTF8.GetString(note.Value));

			IInstructionCollection instructions = ((IMethodBody) MemberNameFormatter.GetMethod(circle, "Touch").Body).Instructions;
			// The instruction at index 1 of Touch has the Changed field as its operand.
			Assert.Equal("Changed", ((IFieldReference) instructions[1].Value).Name);
			Assert.Equal(0x2A, instructions[instructions.Count - 1].Code);
		}

		[Fact]
		public void ReferenceResolvesThroughTheAssemblyCache()
		{
			IAssemblyManager manager = new AssemblyManager();
			IAssembly sample = manager.LoadFile(SamplePath);
			IAssemblyReference reference = sample.Modules[0].AssemblyReferences[0];
			Assert.Equal("mscorlib", reference.Name);

			// The lookup gets the reference and the sample's directory, and it must land on the
			// running runtime's core library.
			string location = new AssemblyLocator().QueryLocation(reference, Path.GetDirectoryName(SamplePath));

			Assert.Equal(typeof(object).Assembly.Location, location);
			// mscorlib is loaded into the same manager before the base type is resolved;
			// Assert.Same needs the resolved Object to belong to this loaded assembly.
			IAssembly mscorlib = manager.LoadFile(location);
			ITypeDeclaration objectType = FindType(sample, "Circle").BaseType.Resolve();
			Assert.Equal("Object", objectType.Name);
			Assert.Same(mscorlib, ((IModule) objectType.Owner).Assembly);
		}

		[Fact]
		public void AssemblyCacheListsTheFrameworkAssemblies()
		{
			bool found = false;
			foreach (IAssemblyLocation location in new AssemblyLocator().Assemblies)
			{
				// Every location is checked, and |= keeps found true once any match is seen.
				found |= location.Location == typeof(object).Assembly.Location;
			}

			Assert.True(found);
		}

		[Fact]
		public void SavedCopyLoadsAgainWithTheSameTypesAndCode()
		{
			// A GUID gives a unique directory, and the finally block deletes it with its contents
			// even when an assertion fails.
			string directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(directory);
			try
			{
				IAssembly sample = LoadSample();
				string copyPath = Path.Combine(directory, "Sample.dll");

				new AssemblyManager().SaveFile(sample, copyPath);

				// A second manager loads the saved copy, and its Status must be empty like the
				// source's.
				IAssembly copy = new AssemblyManager().LoadFile(copyPath);
				Assert.Equal(string.Empty, copy.Status);
				Assert.Equal(Describe(sample), Describe(copy));
			}
			finally
			{
				Directory.Delete(directory, true);
			}
		}

		/// <summary>
		/// The identity, resources and types of an assembly, with each method's instructions.
		/// Generic types are given by their arity, since their names carry the arity separator
		/// of the string table.
		/// </summary>
		private static string Describe(IAssembly assembly)
		{
			StringBuilder text = new StringBuilder();
			// Only the first module is described.
			IModule module = assembly.Modules[0];
			text.AppendLine(assembly + " " + module.Version);
			foreach (IResource resource in assembly.Resources)
			{
				// Only the name and byte length of each resource are recorded, not its content;
				// each resource is cast to IEmbeddedResource.
				text.AppendLine(resource.Name + " " + ((IEmbeddedResource) resource).Value.Length);
			}
			foreach (IUnmanagedResource resource in module.UnmanagedResources)
			{
				text.AppendLine(resource.Type + "/" + resource.Name + "/" + resource.Language + " " + resource.Value.Length);
			}
			foreach (ITypeDeclaration type in module.Types)
			{
				DescribeType(type, text);
			}
			return text.ToString();
		}

		private static void DescribeType(ITypeDeclaration type, StringBuilder text)
		{
			// Each type gives one line: namespace, name, visibility, then fields | properties |
			// events.
			text.AppendLine(type.Namespace + "." + DescribeName(type) + " " + type.Visibility + " " + Names(type.Fields) + " | " + Names(type.Properties) + " | " + Names(type.Events));
			foreach (IMethodDeclaration method in type.Methods)
			{
				// A method is recorded by name and parameter count, and its instructions only when
				// Body is an IMethodBody.
				text.Append("  " + method.Name + "(" + method.Parameters.Count + ")");
				IMethodBody body = method.Body as IMethodBody;
				if (body != null)
				{
					foreach (IInstruction instruction in body.Instructions)
					{
						object value = instruction.Value;
						// A member operand prints its name, a type operand prints DescribeName,
						// and any other value is concatenated as is (null adds nothing).
						text.Append(" " + instruction.Offset + ":" + instruction.Code + ":" + ((value is IMemberReference) ? ((IMemberReference) value).Name : (value is ITypeReference) ? DescribeName((ITypeReference) value) : value));
					}
					text.Append(" locals " + body.LocalVariables.Count + " handlers " + body.ExceptionHandlers.Count);
				}
				text.AppendLine();
			}
			foreach (ITypeDeclaration nestedType in type.NestedTypes)
			{
				// Nested types follow their parent depth-first, so their position in the text is
				// fixed by nesting.
				DescribeType(nestedType, text);
			}
		}

		private static string DescribeName(ITypeReference type)
		{
			// A non-generic type gives its Name; a type with two generic arguments gives "<2>".
			return (type.GenericArguments.Count == 0) ? type.Name : "<" + type.GenericArguments.Count + ">";
		}

		[Fact]
		public void Win32ResourcesReadBackWithTheirNamesAndLanguages()
		{
			IUnmanagedResourceCollection resources = new Reflector.CodeModel.Memory.UnmanagedResourceCollection();
			// The key is type, name and language. Two entries share type 16 and name 1 and differ
			// only in language (1031 and 0), and the third uses string keys.
			foreach (object[] key in new object[][] { new object[] { 16, 1, 1031 }, new object[] { "PNG", "LOGO", 1033 }, new object[] { 16, 1, 0 } })
			{
				IUnmanagedResource resource = new Reflector.CodeModel.Memory.UnmanagedResource();
				resource.Type = key[0];
				resource.Name = key[1];
				resource.Language = (int) key[2];
				resource.Value = new byte[] { 1, 2, 3 };
				resources.Add(resource);
			}
			MemoryStream stream = new MemoryStream();
			// The writer is given base address 0x4000, the same virtual address set on the section
			// below. The section's virtual size is the full stream length.
			new Win32ResourceWriter(resources).Write(new BinaryWriter(stream), 0x4000);
			SectionHeader section = new SectionHeader(".rsrc", 0);
			section.SetVirtualAddress(0x4000);
			section.SetVirtualSize((int) stream.Length);
			ImageSectionCollection sections = new ImageSectionCollection();
			sections.Add(section);

			// The reading constructor takes the raw bytes and the section list, and resources are
			// read back through the section.
			IUnmanagedResourceCollection read = new Win32ResourceWriter(new ByteReader(stream.ToArray()), sections).UnmanagedResources;

			StringBuilder text = new StringBuilder();
			foreach (IUnmanagedResource resource in read)
			{
				text.Append(resource.Type + "/" + resource.Name + "/" + resource.Language + "/" + resource.Value.Length + " ");
			}
			// The read order differs from the order they were added: the string-keyed entry comes
			// first, then type 16 with language 0 before 1031.
			Assert.Equal("PNG/LOGO/1033/3 16/1/0/3 16/1/1031/3", text.ToString().Trim());
		}

		[Fact]
		public void SignaturesDecodeGenericInstancesGenericParametersArraysAndValueTypes()
		{
			IAssembly sample = LoadSample();
			ITypeDeclaration box = FindType(sample, "Box");
			IMethodDeclaration map = MemberNameFormatter.GetMethod(box, "Map");

			ITypeReference function = (ITypeReference) map.Parameters[0].ParameterType;
			Assert.Equal("Func", function.GenericType.Name);
			// Func's first argument is Box's generic parameter and its second is Map's own.
			Assert.Same(box, ((IGenericArgument) function.GenericArguments[0]).Owner);
			Assert.Same(map, ((IGenericArgument) function.GenericArguments[1]).Owner);
			Assert.Equal("TResult", ((IGenericParameter) map.GenericArguments[0]).Name);
			// Map returns its own generic parameter at position 0.
			Assert.Equal(0, ((IGenericArgument) map.ReturnType.Type).Position);

			ITypeDeclaration calculator = FindType(sample, "Calculator");
			Assert.IsAssignableFrom<IReferenceTypeConstraint>(((IGenericParameter) MemberNameFormatter.GetMethod(calculator, "First").GenericArguments[0]).Constraints[0]);
			IArrayType values = (IArrayType) MemberNameFormatter.GetMethod(calculator, "Sum").Parameters[0].ParameterType;
			// Sum's parameter is an array with no entries in Dimensions, and its element type
			// equals Max's return type.
			Assert.Equal(0, values.Dimensions.Count);
			Assert.Equal(MemberNameFormatter.GetMethod(calculator, "Max").ReturnType.Type, values.ElementType);

			Assert.True(FindType(sample, "Point").ValueType);
			Assert.True(FindType(sample, "Color").ValueType);
			Assert.False(FindType(sample, "Circle").ValueType);
		}

		[Fact]
		public void CustomAttributeArgumentsDecodeByTheirTypes()
		{
			IAssembly sample = LoadSample();
			ICustomAttribute note = null;
			// Other attributes on the type are skipped, and the last one whose constructor belongs
			// to NoteAttribute is kept.
			foreach (ICustomAttribute attribute in FindType(sample, "NoteAttribute").Attributes)
			{
				if (((ITypeReference) attribute.Constructor.DeclaringType).Name == "NoteAttribute")
				{
					note = attribute;
				}
			}

			// Indexes 0 to 3 are positional (a string, a typeof, an array and 6). Index 4 is the
			// named Tag argument, read as a member initializer.
			IExpressionCollection arguments = note.Arguments;
			Assert.Equal("self", ((ILiteralExpression) arguments[0]).Value);
			Assert.Equal("Point", ((ITypeReference) ((ITypeOfExpression) arguments[1]).Type).Name);
			IExpressionCollection values = ((IArrayCreateExpression) arguments[2]).Initializer.Expressions;
			Assert.Equal(2, ((ILiteralExpression) values[1]).Value);
			Assert.Equal(6, ((ILiteralExpression) arguments[3]).Value);
			IMemberInitializerExpression tag = (IMemberInitializerExpression) arguments[4];
			Assert.Equal("Tag", tag.Member.Name);
			Assert.Equal(3, ((ILiteralExpression) tag.Value).Value);
		}

		[Fact]
		public void InstructionsRunToTheEndOfTheBodyWithAbsoluteTargetsAndClauses()
		{
			ITypeDeclaration calculator = FindType(LoadSample(), "Calculator");

			// ldarg.0, ldarg.1, ble.s, ldarg.0, ret, ldarg.1, ret: the second branch follows a ret.
			IInstructionCollection max = ((IMethodBody) MemberNameFormatter.GetMethod(calculator, "Max").Body).Instructions;
			Assert.Equal(7, max.Count);
			// A branch operand holds the absolute offset of its target, here the offset of
			// instruction 5.
			Assert.Equal(max[5].Offset, max[2].Value);

			IInstructionCollection describe = ((IMethodBody) MemberNameFormatter.GetMethod(calculator, "Describe").Body).Instructions;
			int[] targets = null;
			IInstruction two = null;
			foreach (IInstruction instruction in describe)
			{
				// The instruction with code 0x45 carries an int array of target offsets; the loop
				// keeps the last one seen.
				targets = (instruction.Code == 0x45) ? (int[]) instruction.Value : targets;
				two = "two".Equals(instruction.Value) ? instruction : two;
			}
			Assert.Equal(3, targets.Length);
			// The third target must be the offset of the instruction whose operand is "two".
			Assert.Equal(two.Offset, targets[2]);

			IExceptionHandlerCollection handlers = ((IMethodBody) MemberNameFormatter.GetMethod(calculator, "Parse").Body).ExceptionHandlers;
			Assert.Equal(2, handlers.Count);
			Assert.Equal(ExceptionHandlerType.Catch, handlers[0].Type);
			Assert.Equal("FormatException", ((ITypeReference) handlers[0].CatchType).Name);
			Assert.Equal(ExceptionHandlerType.Finally, handlers[1].Type);
			// The catch and the finally start at the same try offset. The finally's try length
			// must equal the catch handler's offset plus its length.
			Assert.Equal(handlers[0].TryOffset, handlers[1].TryOffset);
			Assert.Equal(handlers[0].HandlerOffset + handlers[0].HandlerLength, handlers[1].TryLength);
		}

		[Fact]
		public void LocalNamesComeFromThePortablePdbWhenSymbolsAreOn()
		{
			IAssemblyManager manager = new AssemblyManager();
			// Symbols is set before LoadFile so that local names are read while the file loads.
			manager.Symbols = true;
			IMethodBody sum = (IMethodBody) MemberNameFormatter.GetMethod(FindType(manager.LoadFile(SamplePath), "Calculator"), "Sum").Body;

			Assert.Equal("total", sum.LocalVariables[0].Name);
			Assert.Equal("i", sum.LocalVariables[1].Name);
			// Loaded without symbols, the two locals still get distinct names, and neither of them
			// is "total".
			IMethodBody unnamed = (IMethodBody) MemberNameFormatter.GetMethod(FindType(LoadSample(), "Calculator"), "Sum").Body;
			Assert.NotEqual(unnamed.LocalVariables[0].Name, unnamed.LocalVariables[1].Name);
			Assert.NotEqual("total", unnamed.LocalVariables[0].Name);
		}

		[Fact]
		public void DocumentationComesFromTheXmlFileBesideTheAssembly()
		{
			IAssembly sample = LoadSample();

			// Documentation is the raw XML of the member's entry, including its summary tag; Point
			// has no entry and gives null.
			Assert.Equal("<summary>A circle.</summary>", FindType(sample, "Circle").Documentation.Trim());
			Assert.Contains("The area of the shape.", FindType(sample, "IShape").Properties[0].Documentation);
			Assert.Null(FindType(sample, "Point").Documentation);
		}
	}
}
