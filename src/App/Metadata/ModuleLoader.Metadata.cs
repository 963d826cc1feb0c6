using System;
using System.Collections;
using System.IO;
using System.Text;
using Reflector.CodeModel;
using ElementType = Reflector.CodeModel.Assembly.ElementType;

namespace App.Metadata
{
	/// <summary>
	/// The reading half of ModuleLoader: PE headers, metadata streams and heaps, the metadata
	/// tables turned into the loader's types and members, signatures and custom attributes.
	/// </summary>
	internal sealed partial class ModuleLoader
	{
		#region // Fields
		private int[] m_fieldLists;
		private int[] m_methodLists;
		private int[] m_parameterLists;
		/// <summary>
		/// The owner of each Param row: the parameter, or the method for its return value.
		/// </summary>
		private object[] m_parameters;
		#endregion

		#region // Image
		/// <summary>
		/// Reads the DOS, file and optional headers, the section table and the CLI header. A file
		/// that is not a PE image throws InvalidOperationException; a PE image without a CLI
		/// header leaves m_cliHeaderRva at 0.
		/// </summary>
		private void ReadImageHeaders(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			if (stream.Length < 0x40 || reader.ReadUInt16() != 0x5A4D)
				throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Reflector.ResourceManager.manager.GetString("Reflector.CodeModel.LoaderException.FileTypeNotRecognized"), new object[] { m_location }));
			stream.Position = 0x3C;
			stream.Position = reader.ReadInt32();
			if (reader.ReadUInt32() != 0x00004550)
				throw new InvalidOperationException(string.Format(System.Globalization.CultureInfo.InvariantCulture, Reflector.ResourceManager.manager.GetString("Reflector.CodeModel.LoaderException.FileTypeNotRecognized"), new object[] { m_location }));

			// FILE HEADER
			reader.ReadUInt16();
			int sectionCount = reader.ReadUInt16();
			stream.Position += 12;
			int optionalHeaderSize = reader.ReadUInt16();
			int characteristics = reader.ReadUInt16();

			// OPTIONAL HEADER: the fields sit at the same offsets in PE32 and PE32+ up to the
			// subsystem; the data directories start 16 bytes later in PE32+.
			long optionalHeader = stream.Position;
			m_pe32Plus = reader.ReadUInt16() == 0x20B;
			stream.Position = optionalHeader + 36;
			m_fileAlignment = reader.ReadInt32();
			stream.Position = optionalHeader + 68;
			int subsystem = reader.ReadUInt16();
			long directories = optionalHeader + (m_pe32Plus ? 112 : 96);
			stream.Position = directories + 2 * 8;
			m_resourcesRva = reader.ReadUInt32();
			stream.Position = directories + 14 * 8;
			m_cliHeaderRva = reader.ReadUInt32();
			stream.Position = optionalHeader + optionalHeaderSize;
			m_sections = new ImageSectionCollection(reader, sectionCount);

			if ((characteristics & 0x2000) != 0)
				m_type = Reflector.CodeModel.AssemblyType.Library;
			else if (subsystem == 3)
				m_type = Reflector.CodeModel.AssemblyType.Console;
			else if (subsystem == 2)
				m_type = Reflector.CodeModel.AssemblyType.Application;

			// CLI HEADER
			if (m_cliHeaderRva != 0)
			{
				stream.Position = m_sections.ToFileOffset(m_cliHeaderRva);
				CorHeader header = new CorHeader(reader);
				m_entryPointToken = header.GetEntryPointToken();
				m_required32Bit = header.Required32Bit;
				m_headerOffset = m_sections.ToFileOffset(header.GetMetadata().GetNameOrIdRva());
				if (header.Resources.GetNameOrIdRva() != 0)
				{
					m_resourcesOffset = m_sections.ToFileOffset(header.Resources.GetNameOrIdRva());
					m_resourcesSize = header.Resources.GetDataOffset();
				}
			}
		}
		/// <summary>
		/// Reads the metadata root at m_headerOffset: its header gives the target runtime, and
		/// its stream headers the tables stream and the four heaps.
		/// </summary>
		private void ReadMetadataStreams(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			stream.Position = m_headerOffset;
			m_targetRuntimeVersion = new MetadataHeader(reader).TargetRuntimeVersion;
			MetadataRoot root = new MetadataRoot(reader, m_headerOffset);
			m_tables = root.Tables;
			m_stringHeap = root.Strings;
			m_userStringHeap = root.UserStrings;
			m_guidHeap = root.Guids;
			m_blobHeap = root.Blobs;
		}
		/// <summary>
		/// A zero-terminated UTF-8 string of the string heap.
		/// </summary>
		internal string GetHeapString(int offset)
		{
			int end = offset;
			while (end < m_stringHeap.Length && m_stringHeap[end] != 0)
				end++;
			return Encoding.UTF8.GetString(m_stringHeap, offset, end - offset);
		}
		/// <summary>
		/// A reader over one blob of the blob heap, positioned after its length; its Length is the
		/// blob's length. Up to three readers handed back through ReleaseBlobReader are reused.
		/// </summary>
		internal ByteReader AcquireBlobReader(int offset)
		{
			ByteReader reader = null;
			lock (m_syncRoot)
			{
				if (m_reader1 != null) { reader = m_reader1; m_reader1 = null; }
				else if (m_reader2 != null) { reader = m_reader2; m_reader2 = null; }
				else if (m_reader3 != null) { reader = m_reader3; m_reader3 = null; }
			}
			if (reader == null)
				return new ByteReader(m_blobHeap, offset);
			reader.Position = offset;
			reader.Length = reader.ReadCompressedInt();
			return reader;
		}
		internal void ReleaseBlobReader(ByteReader reader)
		{
			lock (m_syncRoot)
			{
				if (m_reader1 == null) m_reader1 = reader;
				else if (m_reader2 == null) m_reader2 = reader;
				else if (m_reader3 == null) m_reader3 = reader;
			}
		}
		/// <summary>
		/// User strings and XML permission sets are UTF-16; a user string's final flag byte is
		/// left out.
		/// </summary>
		private string DecodeString(byte[] blob)
		{
			return Encoding.Unicode.GetString(blob, 0, blob.Length & ~1);
		}
		#endregion

		#region // Accessors
		/// <summary>
		/// The identity from the assembly row, or null for a module without one.
		/// </summary>
		internal Reflector.CodeModel.IAssemblyReference GetAssemblyReference()
		{
			return m_assemblyReference;
		}
		private Reflector.CodeModel.IAssemblyReference GetOwnerAssembly()
		{
			if (m_assemblyReference != null)
				return m_assemblyReference;
			return m_assembly;
		}
		internal Reflector.CodeModel.IResource[] GetResources()
		{
			if (m_resources == null)
				return new Reflector.CodeModel.IResource[0];
			return m_resources;
		}
		internal Reflector.CodeModel.IMethodReturnType GetVoidReturnType()
		{
			if (m_returnType == null)
			{
				Reflector.CodeModel.Memory.MethodReturnType returnType = new Reflector.CodeModel.Memory.MethodReturnType();
				returnType.Type = this.GetPrimitiveType(ElementType.Void);
				m_returnType = returnType;
			}
			return m_returnType;
		}
		/// <summary>
		/// Abstract methods and platform-invoke methods have no IL body.
		/// </summary>
		private bool HasNoMethodBody(ushort flags, int nameIndex)
		{
			return (flags & 0x0400) != 0 || (flags & 0x2000) != 0;
		}
		private sealed partial class ModuleFileEntry
		{
			public void SetContainsMetadata(bool value)
			{
				this.m_containsMetadata = value;
			}
		}
		#endregion

		#region // Builders
		/// <summary>
		/// An instance constructor of the given type, as the pseudo-attributes use it.
		/// </summary>
		private Reflector.CodeModel.IMethodReference CreateMethodReference(Reflector.CodeModel.ITypeReference declaringType, Reflector.CodeModel.IType returnType, Reflector.CodeModel.IType[] parameterTypes)
		{
			Reflector.CodeModel.Memory.MethodReference method = new Reflector.CodeModel.Memory.MethodReference();
			method.DeclaringType = declaringType;
			method.Name = Resources2.StringTable.GetString(9699);
			method.HasThis = true;
			method.ReturnType = new Reflector.CodeModel.Memory.MethodReturnType();
			method.ReturnType.Type = returnType;
			for (int i = 0; i < parameterTypes.Length; i++)
			{
				Reflector.CodeModel.IParameterDeclaration parameter = new Reflector.CodeModel.Memory.ParameterDeclaration();
				parameter.ParameterType = parameterTypes[i];
				method.Parameters.Add(parameter);
			}
			return method;
		}
		/// <summary>
		/// The constructor of a security attribute, which takes the security action.
		/// </summary>
		private Reflector.CodeModel.IMethodReference CreateConstructorReference(Reflector.CodeModel.ITypeReference attributeType)
		{
			return this.CreateMethodReference(attributeType, this.GetPrimitiveType(ElementType.Void), new Reflector.CodeModel.IType[] { this.GetWellKnownType(WellKnownType.TypeType) });
		}
		internal Reflector.CodeModel.IFieldReference CreateFieldReference(Reflector.CodeModel.IType declaringType, string name, Reflector.CodeModel.IType fieldType)
		{
			Reflector.CodeModel.IFieldReference field = new Reflector.CodeModel.Memory.FieldReference();
			field.DeclaringType = declaringType;
			field.Name = name;
			field.FieldType = fieldType;
			return field;
		}
		internal Reflector.CodeModel.IPropertyReference CreatePropertyReference(Reflector.CodeModel.IType declaringType, string name, Reflector.CodeModel.IType propertyType)
		{
			Reflector.CodeModel.IPropertyReference property = new Reflector.CodeModel.Memory.PropertyReference();
			property.DeclaringType = declaringType;
			property.Name = name;
			property.PropertyType = propertyType;
			return property;
		}
		/// <summary>
		/// A named argument of an attribute: the field or property and its value.
		/// </summary>
		internal Reflector.CodeModel.IExpression CreateNamedArgument(Reflector.CodeModel.IMemberReference member, Reflector.CodeModel.IExpression value)
		{
			Reflector.CodeModel.IMemberInitializerExpression expression = new Reflector.CodeModel.Memory.MemberInitializerExpression();
			expression.Member = member;
			expression.Value = value;
			return expression;
		}
		/// <summary>
		/// A member of an enumeration, written as Type.Member.
		/// </summary>
		private Reflector.CodeModel.IExpression CreateEnumValue(Reflector.CodeModel.ITypeReference type, string member)
		{
			Reflector.CodeModel.Memory.FieldReferenceExpression expression = new Reflector.CodeModel.Memory.FieldReferenceExpression();
			Reflector.CodeModel.Memory.TypeReferenceExpression target = new Reflector.CodeModel.Memory.TypeReferenceExpression();
			target.Type = type;
			expression.Target = target;
			expression.Field = this.CreateFieldReference(type, member, type);
			return expression;
		}
		internal Reflector.CodeModel.IExpression CreateLiteral(object value)
		{
			Reflector.CodeModel.ILiteralExpression literal = new Reflector.CodeModel.Memory.LiteralExpression();
			literal.Value = value;
			return literal;
		}
		#endregion

		#region // Signatures
		/// <summary>
		/// A TypeDefOrRef coded token: the low two bits select TypeDef, TypeRef or TypeSpec.
		/// </summary>
		private Reflector.CodeModel.ITypeReference ReadTypeDefOrRef(ByteReader reader, Reflector.CodeModel.IGenericArgumentProvider provider, Reflector.CodeModel.IGenericArgumentProvider providerMethod)
		{
			int value = reader.ReadCompressedInt();
			int token = (value >> 2) | (value & 3) switch { 0 => 0x02000000, 1 => 0x01000000, _ => 0x1B000000 };
			return (Reflector.CodeModel.ITypeReference) this.ResolveGenericType(token, provider, providerMethod);
		}
		/// <summary>
		/// A general array: element type, rank, the given sizes and lower bounds. A bound that
		/// is not given stays -1.
		/// </summary>
		private Reflector.CodeModel.IType ReadArrayType(ByteReader reader, Reflector.CodeModel.IGenericArgumentProvider provider, Reflector.CodeModel.IGenericArgumentProvider providerMethod)
		{
			Reflector.CodeModel.IArrayType array = new Reflector.CodeModel.Memory.ArrayType();
			array.ElementType = this.ReadType(reader, provider, providerMethod);
			int rank = reader.ReadCompressedInt();
			int[] sizes = new int[reader.ReadCompressedInt()];
			for (int i = 0; i < sizes.Length; i++)
				sizes[i] = reader.ReadCompressedInt();
			int[] lowerBounds = new int[reader.ReadCompressedInt()];
			for (int i = 0; i < lowerBounds.Length; i++)
			{
				// Lower bounds are signed: the sign sits in the lowest bit of the 7, 14 or 29-bit
				// value.
				int value = reader.ReadCompressedInt();
				lowerBounds[i] = (value & 1) == 0 ? value >> 1 : (value >> 1) - (value < 0x80 ? 0x40 : value < 0x4000 ? 0x2000 : 0x10000000);
			}
			for (int i = 0; i < rank; i++)
			{
				Reflector.CodeModel.IArrayDimension dimension = new Reflector.CodeModel.Memory.ArrayDimension();
				dimension.LowerBound = i < lowerBounds.Length ? lowerBounds[i] : -1;
				dimension.UpperBound = i < sizes.Length ? (i < lowerBounds.Length ? lowerBounds[i] : 0) + sizes[i] - 1 : -1;
				array.Dimensions.Add(dimension);
			}
			return array;
		}
		/// <summary>
		/// A generic type with its arguments; the class or value-type marker is taken from the
		/// signature.
		/// </summary>
		private Reflector.CodeModel.IType ReadGenericInstance(ByteReader reader, Reflector.CodeModel.IGenericArgumentProvider provider, Reflector.CodeModel.IGenericArgumentProvider providerMethod)
		{
			bool valueType = (ElementType) reader.ReadCompressedInt() == ElementType.ValueType;
			Reflector.CodeModel.ITypeReference genericType = this.ReadTypeDefOrRef(reader, provider, providerMethod);
			genericType.ValueType = valueType;
			Reflector.CodeModel.ITypeReference instance = new Reflector.CodeModel.Memory.TypeInstanceReference();
			instance.GenericType = genericType;
			instance.GenericArguments.AddRange(this.ReadGenericArguments(reader, provider, providerMethod));
			return instance;
		}
		private Reflector.CodeModel.IType[] ReadGenericArguments(ByteReader reader, Reflector.CodeModel.IGenericArgumentProvider provider, Reflector.CodeModel.IGenericArgumentProvider providerMethod)
		{
			Reflector.CodeModel.IType[] arguments = new Reflector.CodeModel.IType[reader.ReadCompressedInt()];
			for (int i = 0; i < arguments.Length; i++)
				arguments[i] = this.ReadType(reader, provider, providerMethod);
			return arguments;
		}
		/// <summary>
		/// A stand-alone method signature, as a function pointer type. The parameters after a
		/// vararg sentinel are read like the others.
		/// </summary>
		private Reflector.CodeModel.IType ReadMethodSignature(ByteReader reader, Reflector.CodeModel.IGenericArgumentProvider provider, Reflector.CodeModel.IGenericArgumentProvider providerMethod)
		{
			Reflector.CodeModel.IFunctionPointer pointer = new Reflector.CodeModel.Memory.FunctionPointer();
			int header = reader.ReadCompressedInt();
			pointer.CallingConvention = (Reflector.CodeModel.MethodCallingConvention) (header & 15);
			pointer.HasThis = (header & 0x20) != 0;
			pointer.ExplicitThis = (header & 0x40) != 0;
			if ((header & 0x10) != 0)
				reader.ReadCompressedInt();
			int count = reader.ReadCompressedInt();
			pointer.ReturnType = new Reflector.CodeModel.Memory.MethodReturnType();
			pointer.ReturnType.Type = this.ReadType(reader, provider, providerMethod);
			while (count > 0)
			{
				Reflector.CodeModel.IType type = this.ReadType(reader, provider, providerMethod);
				if (type != null)
				{
					Reflector.CodeModel.IParameterDeclaration parameter = new Reflector.CodeModel.Memory.ParameterDeclaration();
					parameter.ParameterType = type;
					pointer.Parameters.Add(parameter);
					count--;
				}
			}
			return pointer;
		}
		/// <summary>
		/// A type named by a serialized string, as custom attributes and marshalers give it:
		/// "Namespace.Name+Nested[[Argument, Assembly]], Assembly, Version=...". Without an
		/// assembly the type is one of this module's or of the core assembly. A null string gives
		/// null.
		/// </summary>
		internal Reflector.CodeModel.IType ReadSerializedType(ByteReader reader)
		{
			string name = reader.ReadString(reader.ReadCompressedInt());
			return (name == null) ? null : this.ParseTypeName(name);
		}
		private Reflector.CodeModel.ITypeReference ParseTypeName(string text)
		{
			// SPLIT TYPE AND ASSEMBLY: the first comma outside brackets ends the type name.
			int depth = 0, end = 0;
			for (; end < text.Length; end++)
			{
				if (text[end] == '[') depth++;
				else if (text[end] == ']') depth--;
				else if (text[end] == ',' && depth == 0) break;
			}
			string typeName = text.Substring(0, end).Trim();
			ArrayList arguments = new ArrayList();
			int open = typeName.IndexOf('[');
			if (open != -1)
			{
				// GENERIC ARGUMENTS: each is an assembly-qualified name in its own brackets.
				string list = typeName.Substring(open + 1, typeName.LastIndexOf(']') - open - 1);
				typeName = typeName.Substring(0, open);
				depth = 0;
				int start = 0;
				for (int i = 0; i < list.Length; i++)
				{
					if (list[i] == '[' && depth++ == 0) start = i + 1;
					else if (list[i] == ']' && --depth == 0) arguments.Add(this.ParseTypeName(list.Substring(start, i - start)));
				}
			}
			string[] names = typeName.Split('+');
			int dot = names[0].LastIndexOf('.');
			string typeNamespace = (dot == -1) ? string.Empty : names[0].Substring(0, dot);
			object owner;
			if (end < text.Length)
				owner = this.ParseAssemblyName(text.Substring(end + 1));
			else
			{
				owner = this.GetStandardAssembly(AssemblyKind.CoreAssembly);
				for (int i = 0; i < m_typeDefinitions.Length; i++)
				{
					if (m_typeDefinitions[i].Owner is Reflector.CodeModel.IModule && m_typeDefinitions[i].Namespace == typeNamespace && m_typeDefinitions[i].Name == names[0].Substring(dot + 1))
						owner = this;
				}
			}
			Reflector.CodeModel.ITypeReference type = new MetadataTypeReference(owner, typeNamespace, names[0].Substring(dot + 1));
			for (int i = 1; i < names.Length; i++)
				type = new MetadataTypeReference(type, string.Empty, names[i]);
			if (arguments.Count == 0)
				return type;
			Reflector.CodeModel.ITypeReference instance = new Reflector.CodeModel.Memory.TypeInstanceReference();
			instance.GenericType = type;
			instance.GenericArguments.AddRange(arguments);
			return instance;
		}
		#endregion

		#region // Tables
		/// <summary>
		/// Type references, stand-alone signatures and the member reference cache. The type
		/// references are all created before any is initialized, because a nested reference
		/// names its enclosing one by row.
		/// </summary>
		private void LoadMetadataStep1()
		{
			MetadataTableReader table = m_tables[1];
			m_typeReferences = new MetadataTypeReference[table.Count];
			for (int i = 0; i < m_typeReferences.Length; i++)
				m_typeReferences[i] = new MetadataTypeReference();
			for (int i = 0; i < m_typeReferences.Length; i++)
			{
				object scope = this.ResolveScope(table.ReadCodedToken(68));
				string name = this.GetHeapString(table.ReadStringIndex());
				m_typeReferences[i].Initialize(scope, this.GetHeapString(table.ReadStringIndex()), name, 0x01000000 | (i + 1));
			}

			table = m_tables[17];
			m_standAloneSignatures = new int[table.Count];
			for (int i = 0; i < m_standAloneSignatures.Length; i++)
				m_standAloneSignatures[i] = table.ReadBlobPointer();
			m_tables.Remove(17);

			m_memberReferences = new Reflector.CodeModel.IMemberReference[m_tables[10].Count];
		}
		/// <summary>
		/// Type definitions, with the first field and method row of each.
		/// </summary>
		private void LoadMetadataStep2()
		{
			MetadataTableReader table = m_tables[2];
			TypeDefinition[] types = new TypeDefinition[table.Count];
			m_fieldLists = new int[types.Length];
			m_methodLists = new int[types.Length];
			for (int i = 0; i < types.Length; i++)
			{
				uint flags = table.ReadUInt32();
				string name = this.GetHeapString(table.ReadStringIndex());
				string typeNamespace = this.GetHeapString(table.ReadStringIndex());
				types[i] = new TypeDefinition(this, 0x02000000 | (i + 1), flags, name, typeNamespace, table.ReadCodedToken(64));
				m_fieldLists[i] = (table.ReadTableToken(4) & 16777215) - 1;
				m_methodLists[i] = (table.ReadTableToken(6) & 16777215) - 1;
			}
			m_typeDefinitions = types;
		}
		/// <summary>
		/// Nested types: a nested type's owner becomes its enclosing type.
		/// </summary>
		private void LoadMetadataStep3()
		{
			MetadataTableReader table = m_tables[41];
			for (int i = 0; i < table.Count; i++)
			{
				TypeDefinition nested = m_typeDefinitions[(table.ReadTableToken(2) & 16777215) - 1];
				TypeDefinition enclosing = m_typeDefinitions[(table.ReadTableToken(2) & 16777215) - 1];
				nested.SetDeclaringType(enclosing);
				enclosing.AddNestedType(nested);
			}
			m_tables.Remove(41);
		}
		/// <summary>
		/// Fields: each type owns the rows from its first field to the next type's first field,
		/// through the field pointer table where there is one.
		/// </summary>
		private void LoadMetadataStep4()
		{
			MetadataTableReader table = m_tables[4];
			m_fieldDefinitions = new RuntimeField[table.Count];
			for (int i = 0; i < m_typeDefinitions.Length; i++)
			{
				int end = (i + 1 < m_typeDefinitions.Length) ? m_fieldLists[i + 1] : (m_fieldPointers.Length != 0 ? m_fieldPointers.Length : m_fieldDefinitions.Length);
				Reflector.CodeModel.IFieldDeclaration[] fields = new Reflector.CodeModel.IFieldDeclaration[Math.Max(end - m_fieldLists[i], 0)];
				for (int j = 0; j < fields.Length; j++)
				{
					int row = this.GetRow(m_fieldPointers, m_fieldLists[i] + j);
					table.Position = row;
					ushort flags = table.ReadUInt16();
					int name = table.ReadStringIndex();
					m_fieldDefinitions[row] = new RuntimeField(m_typeDefinitions[i], flags, name, table.ReadBlobPointer());
					fields[j] = m_fieldDefinitions[row];
				}
				m_typeDefinitions[i].SetFields(fields);
			}
		}
		/// <summary>
		/// Methods, like fields, with their bodies read at load and the first parameter row of
		/// each.
		/// </summary>
		private void LoadMetadataStep5()
		{
			MetadataTableReader table = m_tables[6];
			m_methodDefinitions = new MethodDefinition[table.Count];
			m_parameterLists = new int[table.Count];
			for (int i = 0; i < m_typeDefinitions.Length; i++)
			{
				int end = (i + 1 < m_typeDefinitions.Length) ? m_methodLists[i + 1] : (m_methodPointers.Length != 0 ? m_methodPointers.Length : m_methodDefinitions.Length);
				Reflector.CodeModel.IMethodDeclaration[] methods = new Reflector.CodeModel.IMethodDeclaration[Math.Max(end - m_methodLists[i], 0)];
				for (int j = 0; j < methods.Length; j++)
				{
					int row = this.GetRow(m_methodPointers, m_methodLists[i] + j);
					table.Position = row;
					table.ReadUInt32();
					table.ReadUInt16();
					ushort flags = table.ReadUInt16();
					string name = this.GetHeapString(table.ReadStringIndex());
					m_methodDefinitions[row] = new MethodDefinition(m_typeDefinitions[i], 0x06000000 | (row + 1), flags, name, table.ReadBlobPointer(), m_methodBodies[row]);
					m_parameterLists[row] = (table.ReadTableToken(8) & 16777215) - 1;
					methods[j] = m_methodDefinitions[row];
				}
				m_typeDefinitions[i].SetMethods(methods);
			}
		}
		/// <summary>
		/// Parameters: names and flags. Sequence 0 is the return value.
		/// </summary>
		private void LoadMetadataStep6()
		{
			MetadataTableReader table = m_tables[8];
			m_parameters = new object[table.Count];
			for (int i = 0; i < m_parameterLists.Length; i++)
			{
				// Method rows are in table order here, so the next row's list ends this one's.
				int end = (i + 1 < m_parameterLists.Length) ? m_parameterLists[i + 1] : (m_parameterPointers.Length != 0 ? m_parameterPointers.Length : m_parameters.Length);
				for (int j = m_parameterLists[i]; j < end; j++)
				{
					int row = this.GetRow(m_parameterPointers, j);
					table.Position = row;
					ushort flags = table.ReadUInt16();
					int sequence = table.ReadUInt16();
					int name = table.ReadStringIndex();
					MethodDefinition method = m_methodDefinitions[i];
					if (sequence == 0)
					{
						method.SetParameterAttributes(0, flags);
						m_parameters[row] = method;
					}
					else if (sequence <= method.GetParameterCount())
					{
						method.SetParameterIndex(sequence, name);
						method.SetParameterAttributes(sequence, flags);
						m_parameters[row] = method.GetParameter(sequence - 1);
					}
				}
			}
		}
		/// <summary>
		/// Properties of each type listed in the property map.
		/// </summary>
		private void LoadMetadataStep7()
		{
			MetadataTableReader map = m_tables[21];
			MetadataTableReader table = m_tables[23];
			m_properties = new MetadataPropertyReference[table.Count];
			int[] types = new int[map.Count];
			int[] lists = new int[map.Count];
			for (int i = 0; i < types.Length; i++)
			{
				types[i] = (map.ReadTableToken(2) & 16777215) - 1;
				lists[i] = (map.ReadTableToken(23) & 16777215) - 1;
			}
			for (int i = 0; i < types.Length; i++)
			{
				int end = (i + 1 < types.Length) ? lists[i + 1] : (m_propertyPointers.Length != 0 ? m_propertyPointers.Length : m_properties.Length);
				Reflector.CodeModel.IPropertyDeclaration[] properties = new Reflector.CodeModel.IPropertyDeclaration[Math.Max(end - lists[i], 0)];
				for (int j = 0; j < properties.Length; j++)
				{
					int row = this.GetRow(m_propertyPointers, lists[i] + j);
					table.Position = row;
					ushort flags = table.ReadUInt16();
					int name = table.ReadStringIndex();
					m_properties[row] = new MetadataPropertyReference(m_typeDefinitions[types[i]], flags, name, table.ReadBlobPointer());
					properties[j] = m_properties[row];
				}
				m_typeDefinitions[types[i]].SetProperties(properties);
			}
			m_tables.Remove(21);
		}
		/// <summary>
		/// Events of each type listed in the event map.
		/// </summary>
		private void LoadMetadataStep8()
		{
			MetadataTableReader map = m_tables[18];
			MetadataTableReader table = m_tables[20];
			m_events = new MemoryEvent[table.Count];
			int[] types = new int[map.Count];
			int[] lists = new int[map.Count];
			for (int i = 0; i < types.Length; i++)
			{
				types[i] = (map.ReadTableToken(2) & 16777215) - 1;
				lists[i] = (map.ReadTableToken(20) & 16777215) - 1;
			}
			for (int i = 0; i < types.Length; i++)
			{
				int end = (i + 1 < types.Length) ? lists[i + 1] : (m_eventPointers.Length != 0 ? m_eventPointers.Length : m_events.Length);
				Reflector.CodeModel.IEventDeclaration[] events = new Reflector.CodeModel.IEventDeclaration[Math.Max(end - lists[i], 0)];
				for (int j = 0; j < events.Length; j++)
				{
					int row = this.GetRow(m_eventPointers, lists[i] + j);
					table.Position = row;
					ushort flags = table.ReadUInt16();
					int name = table.ReadStringIndex();
					m_events[row] = new MemoryEvent(m_typeDefinitions[types[i]], flags, name, table.ReadCodedToken(64));
					events[j] = m_events[row];
				}
				m_typeDefinitions[types[i]].SetEvents(events);
			}
			m_tables.Remove(18);
		}
		/// <summary>
		/// Accessors of properties and events.
		/// </summary>
		private void LoadMetadataStep9()
		{
			MetadataTableReader table = m_tables[24];
			for (int i = 0; i < table.Count; i++)
			{
				int semantics = table.ReadUInt16();
				MethodDefinition method = m_methodDefinitions[(table.ReadTableToken(6) & 16777215) - 1];
				int association = table.ReadCodedToken(67);
				int index = (association & 16777215) - 1;
				if ((association >> 24) == 23)
				{
					if ((semantics & 0x01) != 0) m_properties[index].SetMethod = method;
					if ((semantics & 0x02) != 0) m_properties[index].GetMethod = method;
				}
				else if ((association >> 24) == 20)
				{
					if ((semantics & 0x08) != 0) m_events[index].AddMethod = method;
					if ((semantics & 0x10) != 0) m_events[index].RemoveMethod = method;
					if ((semantics & 0x20) != 0) m_events[index].InvokeMethod = method;
				}
			}
			m_tables.Remove(24);
		}
		/// <summary>
		/// Implemented interfaces and explicit overrides.
		/// </summary>
		private void LoadMetadataStep10()
		{
			MetadataTableReader table = m_tables[9];
			for (int i = 0; i < table.Count; i++)
			{
				TypeDefinition type = m_typeDefinitions[(table.ReadTableToken(2) & 16777215) - 1];
				type.AddInterface((Reflector.CodeModel.ITypeReference) this.ResolveGenericType(table.ReadCodedToken(64), type, null));
			}
			m_tables.Remove(9);

			table = m_tables[25];
			for (int i = 0; i < table.Count; i++)
			{
				TypeDefinition type = m_typeDefinitions[(table.ReadTableToken(2) & 16777215) - 1];
				MethodDefinition body = this.ResolveMethod(table.ReadCodedToken(72), type, null) as MethodDefinition;
				int declaration = table.ReadCodedToken(72);
				if (body != null)
					body.AddOverride(this.ResolveMethod(declaration, type, body));
			}
			m_tables.Remove(25);
		}
		/// <summary>
		/// Generic parameters of types and methods, then their constraints.
		/// </summary>
		private void LoadMetadataStep11()
		{
			MetadataTableReader table = m_tables[42];
			m_genericParameters = new GenericParameterType[table.Count];
			Hashtable typeParameters = new Hashtable();
			for (int i = 0; i < m_genericParameters.Length; i++)
			{
				// Older table versions add a column, so each row is positioned explicitly.
				table.Position = i;
				int position = table.ReadUInt16();
				ushort flags = table.ReadUInt16();
				int owner = table.ReadCodedToken(82);
				string name = this.GetHeapString(table.ReadStringIndex());
				if ((owner >> 24) == 2)
				{
					TypeDefinition type = m_typeDefinitions[(owner & 16777215) - 1];
					m_genericParameters[i] = new GenericParameterType(type, position, flags, name);
					ArrayList parameters = (ArrayList) typeParameters[type];
					if (parameters == null)
						typeParameters[type] = parameters = new ArrayList();
					parameters.Add(m_genericParameters[i]);
				}
				else
				{
					MethodDefinition method = m_methodDefinitions[(owner & 16777215) - 1];
					m_genericParameters[i] = new GenericParameterType(method, position, flags, name);
					method.SetGenericArgument(position, m_genericParameters[i]);
				}
			}
			foreach (DictionaryEntry entry in typeParameters)
				((TypeDefinition) entry.Key).SetGenericParameters((Reflector.CodeModel.IGenericParameter[]) ((ArrayList) entry.Value).ToArray(typeof(Reflector.CodeModel.IGenericParameter)));

			table = m_tables[44];
			for (int i = 0; i < table.Count; i++)
			{
				GenericParameterType parameter = m_genericParameters[(table.ReadTableToken(42) & 16777215) - 1];
				MethodDefinition method = parameter.Owner as MethodDefinition;
				Reflector.CodeModel.IGenericArgumentProvider provider = (method != null) ? (Reflector.CodeModel.IGenericArgumentProvider) method.DeclaringType : parameter.Owner;
				parameter.AddConstraint(this.ResolveGenericType(table.ReadCodedToken(64), provider, method));
			}
			m_tables.Remove(44);
		}
		/// <summary>
		/// Constant values: a field's or property's initializer, a parameter's default value.
		/// </summary>
		private void LoadMetadataStep12()
		{
			MetadataTableReader table = m_tables[11];
			for (int i = 0; i < table.Count; i++)
			{
				ElementType type = (ElementType) (table.ReadUInt16() & 0xFF);
				int parent = table.ReadCodedToken(65);
				Reflector.CodeModel.IExpression value = this.CreateLiteral(this.ReadConstant(type, this.ReadBlob(table.ReadBlobPointer())));
				int index = (parent & 16777215) - 1;
				switch (parent >> 24)
				{
					case 4:
						m_fieldDefinitions[index].Initializer = value;
						break;
					case 23:
						m_properties[index].Initializer = value;
						break;
					case 8:
						if (m_parameters[index] is Reflector.CodeModel.IParameterDeclaration)
							this.AddCustomAttribute((Reflector.CodeModel.IParameterDeclaration) m_parameters[index], new CustomAttribute(m_defaultParameterValueConstructor, new Reflector.CodeModel.IExpression[] { value }));
						break;
				}
			}
			m_tables.Remove(11);
		}
		private object ReadConstant(ElementType type, byte[] value)
		{
			switch (type)
			{
				case ElementType.Boolean: return value[0] != 0;
				case ElementType.Char: return BitConverter.ToChar(value, 0);
				case ElementType.SByte: return (sbyte) value[0];
				case ElementType.Byte: return value[0];
				case ElementType.Int16: return BitConverter.ToInt16(value, 0);
				case ElementType.UInt16: return BitConverter.ToUInt16(value, 0);
				case ElementType.Int32: return BitConverter.ToInt32(value, 0);
				case ElementType.UInt32: return BitConverter.ToUInt32(value, 0);
				case ElementType.Int64: return BitConverter.ToInt64(value, 0);
				case ElementType.UInt64: return BitConverter.ToUInt64(value, 0);
				case ElementType.Single: return BitConverter.ToSingle(value, 0);
				case ElementType.Double: return BitConverter.ToDouble(value, 0);
				case ElementType.String: return this.DecodeString(value);
			}
			// A null reference.
			return null;
		}
		/// <summary>
		/// The table row of the index'th entry of a member list, through its pointer table when
		/// the module has one.
		/// </summary>
		private int GetRow(int[] pointers, int index)
		{
			return (pointers.Length != 0) ? (pointers[index] & 16777215) - 1 : index;
		}
		#endregion

		#region // Attributes
		/// <summary>
		/// Reads the custom attribute and security tables once and hands each attribute to its
		/// owner, together with the pseudo-attributes that metadata keeps as flags and rows of
		/// their own.
		/// </summary>
		internal void LoadCustomAttributes()
		{
			lock (m_syncRoot)
			{
				if (m_initialized)
					return;
				this.LoadMetadata();
				m_initialized = true;
			}

			// TYPES
			MetadataTableReader types = m_tables[2];
			uint[] typeFlags = new uint[types.Count];
			for (int i = 0; i < typeFlags.Length; i++)
			{
				types.Position = i;
				typeFlags[i] = types.ReadUInt32();
				if ((typeFlags[i] & 0x2000) != 0)
					m_typeDefinitions[i].AddAttribute(new CustomAttribute(m_serializableAttributeConstructor, new Reflector.CodeModel.IExpression[0]));
				if ((typeFlags[i] & 0x1000) != 0)
					m_typeDefinitions[i].AddAttribute(new CustomAttribute(m_comImportAttributeConstructor, new Reflector.CodeModel.IExpression[0]));
			}
			MetadataTableReader table = m_tables[15];
			bool[] hasLayout = new bool[typeFlags.Length];
			for (int i = 0; i < table.Count; i++)
			{
				ushort packingSize = table.ReadUInt16();
				uint classSize = table.ReadUInt32();
				int index = (table.ReadTableToken(2) & 16777215) - 1;
				hasLayout[index] = true;
				m_typeDefinitions[index].AddAttribute(this.CreateLayoutAttribute(typeFlags[index], classSize, packingSize));
			}
			for (int i = 0; i < typeFlags.Length; i++)
			{
				// Sequential and explicit layouts and character sets are shown as well.
				if (!hasLayout[i] && (typeFlags[i] & 0x30018) != 0)
					m_typeDefinitions[i].AddAttribute(this.CreateLayoutAttribute(typeFlags[i], 0, 0));
			}

			// FIELDS
			table = m_tables[4];
			for (int i = 0; i < m_fieldDefinitions.Length; i++)
			{
				table.Position = i;
				if ((table.ReadUInt16() & 0x80) != 0)
					m_fieldDefinitions[i].AddFieldAttribute(new CustomAttribute(m_nonSerializedAttributeConstructor, new Reflector.CodeModel.IExpression[0]));
			}
			table = m_tables[16];
			for (int i = 0; i < table.Count; i++)
			{
				int offset = (int) table.ReadUInt32();
				m_fieldDefinitions[(table.ReadTableToken(4) & 16777215) - 1].AddFieldAttribute(new CustomAttribute(m_fieldOffsetConstructor, new Reflector.CodeModel.IExpression[] { this.CreateLiteral(offset) }));
			}
			table = m_tables[13];
			for (int i = 0; i < table.Count; i++)
			{
				int parent = table.ReadCodedToken(69);
				this.AddCustomAttribute(parent, this.CreateMarshalAsAttribute(table.ReadBlobPointer()));
			}

			// METHODS
			table = m_tables[28];
			bool[] hasImport = new bool[m_methodDefinitions.Length];
			ushort[] implFlags = new ushort[m_methodDefinitions.Length];
			MetadataTableReader methods = m_tables[6];
			for (int i = 0; i < implFlags.Length; i++)
			{
				methods.Position = i;
				methods.ReadUInt32();
				implFlags[i] = methods.ReadUInt16();
			}
			for (int i = 0; i < table.Count; i++)
			{
				ushort flags = table.ReadUInt16();
				int member = table.ReadCodedToken(73);
				int name = table.ReadStringIndex();
				int scope = table.ReadTableToken(26);
				if ((member >> 24) == 6)
				{
					int index = (member & 16777215) - 1;
					hasImport[index] = true;
					m_methodDefinitions[index].AddCustomAttribute(this.CreateDllImportAttribute(m_methodDefinitions[index], flags, name, scope, (implFlags[index] & 0x80) != 0));
				}
			}
			for (int i = 0; i < implFlags.Length; i++)
			{
				if ((implFlags[i] & 0x80) != 0 && !hasImport[i])
					m_methodDefinitions[i].AddCustomAttribute(new CustomAttribute(m_preserveSigAttributeConstructor, new Reflector.CodeModel.IExpression[0]));
				// The options besides the code type and PreserveSig, such as InternalCall or
				// Synchronized.
				if ((implFlags[i] & ~0x83) != 0)
					m_methodDefinitions[i].AddCustomAttribute(new CustomAttribute(m_methodImplConstructor, new Reflector.CodeModel.IExpression[] { this.CreateLiteral(implFlags[i] & ~0x83) }));
			}

			// SECURITY
			table = m_tables[14];
			for (int i = 0; i < table.Count; i++)
			{
				ushort action = table.ReadUInt16();
				int parent = table.ReadCodedToken(70);
				CustomAttribute[] attributes = this.CreateSecurityAttributes(action, table.ReadBlobPointer());
				for (int j = 0; j < attributes.Length; j++)
					this.AddCustomAttribute(parent, attributes[j]);
			}

			// TYPE FORWARDERS
			table = m_tables[39];
			for (int i = 0; i < table.Count && m_assembly != null; i++)
			{
				uint flags = table.ReadUInt32();
				table.ReadUInt32();
				string name = this.GetHeapString(table.ReadStringIndex());
				string typeNamespace = this.GetHeapString(table.ReadStringIndex());
				int implementation = table.ReadCodedToken(80);
				if ((flags & 0x00200000) != 0 && (implementation >> 24) == 35)
				{
					Reflector.CodeModel.Memory.TypeOfExpression type = new Reflector.CodeModel.Memory.TypeOfExpression();
					type.Type = new MetadataTypeReference(this.AssemblyReferences[(implementation & 16777215) - 1], typeNamespace, name);
					m_assembly.AddAttribute(new CustomAttribute(m_typeArgumentAttributeConstructor, new Reflector.CodeModel.IExpression[] { type }));
				}
			}

			// CUSTOM ATTRIBUTES
			table = m_tables[12];
			for (int i = 0; i < table.Count; i++)
			{
				int parent = table.ReadCodedToken(81);
				Reflector.CodeModel.IMethodReference constructor = (Reflector.CodeModel.IMethodReference) this.ResolveToken(table.ReadCodedToken(66), null, null);
				this.AddCustomAttribute(parent, new CustomAttribute(this, constructor, table.ReadBlobPointer()));
			}
		}
		/// <summary>
		/// Hands an attribute to the item that a metadata token names.
		/// </summary>
		private void AddCustomAttribute(int parent, Reflector.CodeModel.ICustomAttribute attribute)
		{
			int index = (parent & 16777215) - 1;
			switch (parent >> 24)
			{
				case 0x00: this.AddCustomAttribute(attribute); break;
				case 0x02: m_typeDefinitions[index].AddAttribute(attribute); break;
				case 0x04: m_fieldDefinitions[index].AddFieldAttribute(attribute); break;
				case 0x06: m_methodDefinitions[index].AddCustomAttribute(attribute); break;
				case 0x14: m_events[index].AddAttribute(attribute); break;
				case 0x17: m_properties[index].AddAttribute(attribute); break;
				case 0x2A: m_genericParameters[index].AddGenericAttribute(attribute); break;
				case 0x20:
					if (m_assembly != null)
						m_assembly.AddAttribute(attribute);
					break;
				case 0x08:
					if (m_parameters[index] is MethodDefinition)
						((MethodReturnType2) ((MethodDefinition) m_parameters[index]).ReturnType).AddAttribute(attribute);
					else if (m_parameters[index] != null)
						this.AddCustomAttribute((Reflector.CodeModel.IParameterDeclaration) m_parameters[index], attribute);
					break;
			}
		}
		internal Reflector.CodeModel.ICustomAttribute[] GetParameterCustomAttributes(Reflector.CodeModel.IParameterDeclaration parameter)
		{
			this.LoadCustomAttributes();
			return (Reflector.CodeModel.ICustomAttribute[]) m_parameterAttributes[parameter];
		}
		/// <summary>
		/// The In, Out and Optional pseudo-attributes of a parameter's flags (1, 2 and 4); null
		/// when none is set.
		/// </summary>
		internal Reflector.CodeModel.ICustomAttribute[] GetParameterCustomAttributes(Reflector.CodeModel.IParameterDeclaration parameter, int flags)
		{
			if ((flags & 7) == 0)
				return null;
			ArrayList attributes = new ArrayList();
			if ((flags & 1) != 0)
				attributes.Add(new CustomAttribute(m_inAttributeConstructor, new Reflector.CodeModel.IExpression[0]));
			if ((flags & 2) != 0)
				attributes.Add(new CustomAttribute(m_outAttributeConstructor, new Reflector.CodeModel.IExpression[0]));
			if ((flags & 4) != 0)
				attributes.Add(new CustomAttribute(m_optionalAttributeConstructor, new Reflector.CodeModel.IExpression[0]));
			return (Reflector.CodeModel.ICustomAttribute[]) attributes.ToArray(typeof(Reflector.CodeModel.ICustomAttribute));
		}
		#endregion
	}
}
