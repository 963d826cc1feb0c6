using System;
using System.Globalization;
using Reflector.CodeModel;
using System.IO;
using System.Collections;
using Reflector;
using Dialogs;

namespace Reflector
{
	/// <summary>
	/// Holds one identifier as a kind plus text slots. Only the constructors and SetTypeValue,
	/// which is called from a constructor, assign the fields, so an instance does not change after
	/// it is built.
	/// </summary>
	public sealed class CodeIdentifier
	{
		/// <summary>
		/// Values after Unresolved run from coarse to fine. Resolve moves to a lower value each
		/// time a lookup fails, so inserting or reordering members changes that fallback sequence.
		/// </summary>
		private enum IdentifierKind
		{
			Unresolved,
			Assembly,
			Module,
			Resource,
			Type,
			Field,
			Method,
			Property,
			Event
		}

		private IdentifierKind identifierType;
		/// <summary>
		/// The raw text passed to the string constructor, kept without decoding. It is empty for
		/// identifiers built from objects and is used only when the kind is Unresolved.
		/// </summary>
		private string reference;
		/// <summary>
		/// Assembly text in the Name:Version:Token:Culture form from
		/// GetIdentifier(IAssemblyReference). When it is empty, type lookups search every loaded
		/// assembly.
		/// </summary>
		private string assembly;
		/// <summary>
		/// Holds the module name, the resource name or the type name, depending on the kind.
		/// </summary>
		private string module;
		/// <summary>
		/// Member signature text such as "Concat(String,String):String". It stays empty for
		/// assembly, module, resource and type kinds.
		/// </summary>
		private string member;

		/// <summary>
		/// The type checks run in sequence without else, so a later match overwrites the kind set
		/// by an earlier one. An object that matches none of them stays Unresolved with every slot
		/// empty.
		/// </summary>
		public CodeIdentifier(object value)
		{
			identifierType = IdentifierKind.Unresolved;
			reference = string.Empty;
			assembly = string.Empty;
			module = string.Empty;
			member = string.Empty;

			if (value is IAssemblyReference)
			{
				assembly = GetIdentifier((IAssemblyReference) value);
				identifierType = IdentifierKind.Assembly;
			}

			if (value is IModule)
			{
				IModule moduleValue = (IModule) value;
				assembly = GetIdentifier(moduleValue.Assembly);
				module = moduleValue.Name;
				identifierType = IdentifierKind.Module;
			}

			if (value is IResource)
			{
				IResource resourceValue = (IResource) value;
				// A resource stores its own name in the module slot, so only the kind tells a
				// resource identifier apart from a module identifier.
				assembly = GetIdentifier(resourceValue.Module.Assembly);
				module = resourceValue.Name;
				identifierType = IdentifierKind.Resource;
			}

			if (value is ITypeReference)
			{
				ITypeReference typeValue = (ITypeReference) value;
				SetTypeValue(typeValue);
				identifierType = IdentifierKind.Type;
			}

			if (value is IMemberReference)
			{
				IMemberReference memberValue = (IMemberReference) value;
				// A member first records its declaring type, so its assembly and type slots hold
				// the same text a Type identifier for that class would hold.
				SetTypeValue(memberValue.DeclaringType);

				if (value is IFieldReference)
				{
					member = GetIdentifier((IFieldReference) value);
					identifierType = IdentifierKind.Field;
				}

				if (value is IMethodReference)
				{
					member = GetIdentifier((IMethodReference) value);
					identifierType = IdentifierKind.Method;
				}

				if (value is IPropertyReference)
				{
					member = GetIdentifier((IPropertyReference) value);
					identifierType = IdentifierKind.Property;
				}

				if (value is IEventReference)
				{
					member = GetIdentifier((IEventReference) value);
					identifierType = IdentifierKind.Event;
				}
			}
		}

		public CodeIdentifier(string value)
		{
			identifierType = IdentifierKind.Unresolved;
			reference = value;
			assembly = string.Empty;
			module = string.Empty;
			member = string.Empty;
			// Decoding happens after reference is stored, so an Unresolved identifier keeps the
			// original encoded text.
			value = UrlDecode(value);

			string prefix = "reflector://";
			if (value.StartsWith(prefix))
			{
				value = value.Substring(prefix.Length);
				while (value.EndsWith("/"))
				{
					value = value.Substring(0, value.Length - 1);
				}

				// Example: "Lib/Ns+Widget/property//Size:Int32" splits into "Lib", "Ns+Widget" and
				// "property//Size:Int32", because a double slash does not split.
				string[] parts = SplitParts(value);
				if (parts.Length > 0)
				{
					assembly = parts[0];
					identifierType = IdentifierKind.Assembly;
					if (parts.Length > 1)
					{
						if (parts[1].StartsWith("resource//"))
						{
							// The offsets skip the prefix text: 10 is the length of "resource//"
							// and 8 the length of "module//".
							module = parts[1].Substring(10);
							identifierType = IdentifierKind.Resource;
						}
						else if (parts[1].StartsWith("module//"))
						{
							module = parts[1].Substring(8);
							identifierType = IdentifierKind.Module;
						}
						else
						{
							module = parts[1];
							identifierType = IdentifierKind.Type;

							if (parts.Length > 2)
							{
								if (parts[2].StartsWith("property//"))
								{
									// The offsets skip the prefix text: 10 is the length of
									// "property//" and 7 the length of "event//".
									member = parts[2].Substring(10);
									identifierType = IdentifierKind.Property;
								}
								else if (parts[2].StartsWith("event//"))
								{
									member = parts[2].Substring(7);
									identifierType = IdentifierKind.Event;
								}
								else if (parts[2].IndexOf("(") != -1 && parts[2].IndexOf(")") != -1)
								{
									// A third part containing both parentheses counts as a method
									// signature, and anything else without a prefix counts as a
									// field. This matches Identifier, which writes fields and
									// methods in the same layout.
									member = parts[2];
									identifierType = IdentifierKind.Method;
								}
								else
								{
									member = parts[2];
									identifierType = IdentifierKind.Field;
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Tries the lookup for the stored kind and, while the result is null, moves to the next
		/// lower kind value and tries again. Example: a Property that is not found is retried as
		/// Method, Field, Type, Resource, Module, Assembly and finally as the raw reference. Once
		/// the kind drops below Unresolved, the default case returns null.
		/// </summary>
		public object Resolve(IAssemblyManager assemblyManager, IAssemblyCache assemblyCache)
		{
			object value = null;
			// The loop variable shadows the field, so the stored kind is left unchanged between
			// calls.
			for (IdentifierKind identifierType = this.identifierType; value == null; identifierType--)
			{
				switch (identifierType)
				{
					case IdentifierKind.Unresolved:
						value = ResolveReference(reference, assemblyManager);
						break;
					case IdentifierKind.Assembly:
						value = GetAssembly(assemblyManager, assemblyCache);
						break;
					case IdentifierKind.Module:
						value = GetModule(assemblyManager, assemblyCache);
						break;
					case IdentifierKind.Resource:
						value = GetResource(assemblyManager, assemblyCache);
						break;
					case IdentifierKind.Type:
						value = GetTypeDeclaration(assemblyManager, assemblyCache);
						break;
					case IdentifierKind.Field:
						value = GetFieldDeclaration(assemblyManager, assemblyCache);
						break;
					case IdentifierKind.Method:
						value = GetMethodDeclaration(assemblyManager, assemblyCache);
						break;
					case IdentifierKind.Property:
						value = GetPropertyDeclaration(assemblyManager, assemblyCache);
						break;
					case IdentifierKind.Event:
						value = GetEventDeclaration(assemblyManager, assemblyCache);
						break;
					default:
						return null;
				}
			}

			return value;
		}

		/// <summary>
		/// Lays out the slots with the prefixes that the string constructor reads back into a kind.
		/// Field and Method share one layout because the parser tells them apart by parentheses in
		/// the member part. Unresolved re-encodes the original reference.
		/// </summary>
		public string Identifier
		{
			get
			{
				switch (identifierType)
				{
					case IdentifierKind.Unresolved:
						return UrlEncode(reference);
					case IdentifierKind.Assembly:
						return UrlEncode("reflector://" + assembly);
					case IdentifierKind.Module:
						return UrlEncode("reflector://" + assembly + "/module//" + module);
					case IdentifierKind.Resource:
						return UrlEncode("reflector://" + assembly + "/resource//" + module);
					case IdentifierKind.Type:
						return UrlEncode("reflector://" + assembly + "/" + module);
					case IdentifierKind.Field:
						return UrlEncode("reflector://" + assembly + "/" + module + "/" + member);
					case IdentifierKind.Method:
						return UrlEncode("reflector://" + assembly + "/" + module + "/" + member);
					case IdentifierKind.Property:
						return UrlEncode("reflector://" + assembly + "/" + module + "/property//" + member);
					case IdentifierKind.Event:
						return UrlEncode("reflector://" + assembly + "/" + module + "/event//" + member);
					default:
						throw new NotSupportedException();
				}
			}
		}

		/// <summary>
		/// For a type reference, the assembly comes from walking the owner chain and stays
		/// unchanged if that yields null. An array type clears the assembly and stores its full
		/// type name, e.g. "Int32[]", so a later type lookup searches every loaded assembly.
		/// </summary>
		private void SetTypeValue(IType type)
		{
			ITypeReference typeReference = type as ITypeReference;
			if (typeReference != null)
			{
				IAssemblyReference assemblyReference = ResolveAssemblyReference(typeReference);
				if (assemblyReference != null)
				{
					assembly = GetIdentifier(assemblyReference);
				}
				module = GetTypeReferenceName(typeReference);
			}
			IArrayType arrayType = type as IArrayType;
			if (arrayType != null)
			{
				assembly = string.Empty;
				module = GetTypeName(type);
			}
		}

		/// <summary>
		/// Nested types are prefixed by their owner and "+", top-level types by their namespace and
		/// "+". Example: Inner nested in Outer in namespace Ns gives "Ns+Outer+Inner".
		/// </summary>
		private string GetTypeReferenceName(ITypeReference typeReference)
		{
			using(StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				if (typeReference.Owner is ITypeReference)
				{
					writer.Write(GetTypeReferenceName((ITypeReference) typeReference.Owner));
					writer.Write("+");
				}
				else if ((typeReference.Namespace != null) && (typeReference.Namespace.Length > 0))
				{
					writer.Write(typeReference.Namespace);
					writer.Write("+");
				}
				// When GenericType is null only the separators are written, so a type with two
				// generic arguments yields "Name<,>". When it is set, each argument's type name
				// goes inside the brackets.
				bool hasGeneric = (typeReference.GenericType != null);
				writer.Write(typeReference.Name);
				writer.Write(GetGenericArguments(typeReference.GenericArguments, hasGeneric));
				return writer.ToString();
			}
		}

		private string GetIdentifier(IFieldReference memberValue)
		{
			using(StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				writer.Write(memberValue.Name);
				// A field whose type compares equal to its declaring type is written as its bare
				// name, and any other field as "Name:Type". GetFieldDeclaration matches exactly,
				// so both sides rely on this rule.
				if (!memberValue.DeclaringType.Equals(memberValue.FieldType))
				{
					writer.Write(":");
					writer.Write(GetTypeName(memberValue.FieldType));
				}
				return writer.ToString();
			}
		}

		/// <summary>
		/// Produces "Name&lt;args&gt;(params):Return" and leaves out ":Return" for void. Example: a
		/// method Concat taking two strings and returning a string gives
		/// "Concat(String,String):String".
		/// </summary>
		private string GetIdentifier(IMethodReference memberValue)
		{
			using(StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				bool hasGeneric = (memberValue.GenericMethod != null);
				writer.Write(memberValue.Name);
				writer.Write(GetGenericArguments(memberValue.GenericArguments, hasGeneric));
				writer.Write("(");
				writer.Write(GetIdentifier(memberValue.Parameters, memberValue.CallingConvention));
				writer.Write(")");
				// IsTypeReference looks through required and optional modifiers, so a void return
				// wrapped in a modifier is also left out.
				if (!IsTypeReference(memberValue.ReturnType.Type, "System", "Void"))
				{
					writer.Write(":");
					writer.Write(GetTypeName(memberValue.ReturnType.Type));
				}
				return writer.ToString();
			}
		}

		private string GetIdentifier(IPropertyReference memberValue)
		{
			using(StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				writer.Write(memberValue.Name);

				// Indexers get a parameter list in parentheses and plain properties do not. Every
				// property ends with ":Type", e.g. "Count:Int32".
				if (memberValue.Parameters.Count > 0)
				{
					writer.Write("(");
					writer.Write(GetIdentifier(memberValue.Parameters, MethodCallingConvention.Default));
					writer.Write(")");
				}
				writer.Write(":");
				writer.Write(GetTypeName(memberValue.PropertyType));
				return writer.ToString();
			}
		}

		private string GetIdentifier(IEventReference memberValue)
		{
			using(StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				writer.Write(memberValue.Name);
				writer.Write(":");
				writer.Write(GetTypeName(memberValue.EventType));
				return writer.ToString();
			}
		}

		/// <summary>
		/// A parameter with no type is written as "..." unless it is the last one, in which case it
		/// is skipped. The VariableArguments convention adds a trailing "...", so a varargs method
		/// with one Int32 parameter gives "Int32,...".
		/// </summary>
		private string GetIdentifier(IParameterDeclarationCollection parameters, MethodCallingConvention convention)
		{
			using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				for (int index = 0; index < parameters.Count; index++)
				{
					IType type = parameters[index].ParameterType;
					if ((type != null) || ((index + 1) != parameters.Count))
					{
						if (index != 0)
						{
							writer.Write(",");
						}
						if (type == null)
						{
							writer.Write("...");
						}
						else
						{
							writer.Write(GetTypeName(type));
						}
					}
				}
				if (convention == MethodCallingConvention.VariableArguments)
				{
					if (parameters.Count > 0)
					{
						writer.Write(",");
					}
					writer.Write("...");
				}
				return writer.ToString();
			}
		}

		/// <summary>
		/// Each byte becomes two lowercase hex digits, so {0x0A, 0xFF} gives "0aff". A null or
		/// empty array yields "null".
		/// </summary>
		private string GetIdentifier(byte[] bytes)
		{
			if ((bytes == null) || (bytes.Length == 0))
			{
				return "null";
			}
			string[] parts = new string[bytes.Length];
			for (int index = 0; index < bytes.Length; index++)
			{
				parts[index] = bytes[index].ToString("x2", CultureInfo.InvariantCulture);
			}
			return string.Concat(parts);
		}

		private string GetIdentifier(IAssemblyReference assemblyReference)
		{
			using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				writer.Write(assemblyReference.Name);
				Version version = new Version(0, 0, 0, 0);
				if ((assemblyReference.Version != null) && (!assemblyReference.Version.Equals(version)))
				{
					writer.Write(":");
					writer.Write(assemblyReference.Version.ToString());
				}
				else if (((assemblyReference.PublicKeyToken != null) && (assemblyReference.PublicKeyToken.Length > 0)) || ((assemblyReference.Culture != null) && (assemblyReference.Culture.Length > 0)))
				{
					// Writes the empty version slot because a token or culture follows.
					writer.Write(":");
				}
				if ((assemblyReference.PublicKeyToken != null) && (assemblyReference.PublicKeyToken.Length > 0))
				{
					writer.Write(":");
					writer.Write(GetIdentifier(assemblyReference.PublicKeyToken));
				}
				else if ((assemblyReference.Culture != null) && (assemblyReference.Culture.Length > 0))
				{
					// Writes the empty token slot because a culture follows.
					writer.Write(":");
				}
				if ((assemblyReference.Culture != null) && (assemblyReference.Culture.Length > 0))
				{
					writer.Write(":");
					writer.Write(assemblyReference.Culture);
				}
				return writer.ToString();
			}
		}

		/// <summary>
		/// Returns an empty string when there are no arguments. Otherwise it writes angle brackets
		/// with commas between the arguments, and argument names only when hasGeneric is true.
		/// </summary>
		private string GetGenericArguments(ITypeCollection genericArguments, bool hasGeneric)
		{
			using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				if (genericArguments.Count > 0)
				{
					writer.Write("<");
					for (int index = 0; index < genericArguments.Count; index++)
					{
						if (index != 0)
						{
							writer.Write(",");
						}
						if (hasGeneric)
						{
							writer.Write(GetTypeName(genericArguments[index]));
						}
					}
					writer.Write(">");
				}

				return writer.ToString();
			}
		}

		/// <summary>
		/// Maps each supported type shape to text: "*" marks a pointer and "@" a by-reference type.
		/// Any other shape throws NotSupportedException, as does a generic argument whose owner is
		/// neither a type, a method nor null.
		/// </summary>
		private string GetTypeName(IType type)
		{
			ITypeReference typeReference = type as ITypeReference;
			if (typeReference != null)
			{
				// Core System types from mscorlib or System.Runtime get their bare name, so
				// "Int32" is written the same whichever of these assemblies defines it.
				string replacement = GetReplacementTypeName(typeReference);
				if ((replacement != null) && (replacement.Length > 0))
				{
					return replacement;
				}
				return GetTypeReferenceName(typeReference);
			}

			IPointerType pointerType = type as IPointerType;
			if (pointerType != null)
			{
				return GetTypeName(pointerType.ElementType) + "*";
			}

			IReferenceType refType = type as IReferenceType;
			if (refType != null)
			{
				return GetTypeName(refType.ElementType) + "@";
			}

			IArrayType arrayType = type as IArrayType;
			if (arrayType != null)
			{
				using (StringWriter arrayWriter = new StringWriter(CultureInfo.InvariantCulture))
				{
					arrayWriter.Write(GetTypeName(arrayType.ElementType));
					arrayWriter.Write("[");
					IArrayDimensionCollection dimensions = arrayType.Dimensions;
					for (int index = 0; index < dimensions.Count; index++)
					{
						if (index != 0)
						{
							arrayWriter.Write(",");
						}
						// A bound of -1 means it is not given. Example: one dimension without
						// bounds gives "Int32[]", two give "Int32[,]", and lower bound 0 with no
						// upper bound gives "Int32[0:]".
						int lower = dimensions[index].LowerBound;
						int upper = dimensions[index].UpperBound;
						if (lower != -1)
						{
							arrayWriter.Write(lower.ToString(CultureInfo.InvariantCulture));
						}
						if ((lower != -1) || (upper != -1))
						{
							arrayWriter.Write(":");
						}
						if (upper != -1)
						{
							arrayWriter.Write(upper.ToString(CultureInfo.InvariantCulture));
						}
					}
					arrayWriter.Write("]");
					return arrayWriter.ToString();
				}
			}

			IOptionalModifier optionalModifierType = type as IOptionalModifier;
			if (optionalModifierType != null)
			{
				// Modifiers are written as "[opt]Modifier$Element" or "[req]Modifier$Element",
				// with both names built recursively.
				return "[opt]" + GetTypeName(optionalModifierType.Modifier) + "$" + GetTypeName(optionalModifierType.ElementType);
			}

			IRequiredModifier requiredModifierType = type as IRequiredModifier;
			if (requiredModifierType != null)
			{
				return "[req]" + GetTypeName(requiredModifierType.Modifier) + "$" + GetTypeName(requiredModifierType.ElementType);
			}

			IFunctionPointer functionPointerType = type as IFunctionPointer;
			if (functionPointerType != null)
			{
				// Function pointers become "*(Param,Param):Return".
				using (StringWriter functionWriter = new StringWriter(CultureInfo.InvariantCulture))
				{
					functionWriter.Write("*");
					functionWriter.Write("(");
					for (int index = 0; index < functionPointerType.Parameters.Count; index++)
					{
						if (index != 0)
						{
							functionWriter.Write(",");
						}
						functionWriter.Write(GetTypeName(functionPointerType.Parameters[index].ParameterType));
					}
					functionWriter.Write(")");
					functionWriter.Write(":");
					functionWriter.Write(GetTypeName(functionPointerType.ReturnType.Type));
					return functionWriter.ToString();
				}
			}

			IGenericParameter genericParameterType = type as IGenericParameter;
			if (genericParameterType != null)
			{
				return genericParameterType.Name;
			}

			IGenericArgument genericArgumentType = type as IGenericArgument;
			if (genericArgumentType != null)
			{
				ITypeReference owner = genericArgumentType.Owner as ITypeReference;
				if (owner != null)
				{
					// Generic arguments are written by position: "!0>" for a type-level argument
					// and "!!0>" for a method-level one. An argument without an owner uses the
					// type-level form.
					return "!" + genericArgumentType.Position.ToString(CultureInfo.InvariantCulture) + ">";
				}

				IMethodReference method = genericArgumentType.Owner as IMethodReference;
				if (method != null)
				{
					return "!!" + genericArgumentType.Position.ToString(CultureInfo.InvariantCulture) + ">";
				}

				if (genericArgumentType.Owner == null)
				{
					return "!" + genericArgumentType.Position.ToString(CultureInfo.InvariantCulture) + ">";
				}
			}

			throw new NotSupportedException("Type not supported.");
		}

		/// <summary>
		/// Returns null unless the type is owned directly by an assembly named mscorlib or
		/// System.Runtime, is non-generic, is in namespace System and is one of the listed names.
		/// Every other type falls back to the "Namespace+Name" form.
		/// </summary>
		private string GetReplacementTypeName(ITypeReference typeReference)
		{
			const string systemAssembly = "mscorlib";
			const string systemAssemblyExtended = "System.Runtime";
			if ((typeReference.Owner is IAssemblyReference) && ((((IAssemblyReference) typeReference.Owner).Name == systemAssembly) || (((IAssemblyReference) typeReference.Owner).Name == systemAssemblyExtended)))
			{
				if ((typeReference.GenericArguments.Count == 0) && (typeReference.Namespace == "System"))
				{
					switch (typeReference.Name)
					{
						case "Void":
							return "Void";
						case "Object":
							return "Object";
						case "SByte":
							return "SByte";
						case "Byte":
							return "Byte";
						case "Boolean":
							return "Boolean";
						case "Int16":
							return "Int16";
						case "UInt16":
							return "UInt16";
						case "String":
							return "String";
						case "Int32":
							return "Int32";
						case "UInt32":
							return "UInt32";
						case "Char":
							return "Char";
						case "Double":
							return "Double";
						case "Single":
							return "Single";
						case "Int64":
							return "Int64";
						case "UInt64":
							return "UInt64";
						case "Decimal":
							return "Decimal";
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Looks for a loaded assembly equal to the reference parsed from the assembly slot. If
		/// none matches, it asks the cache for a file location and loads that file. It returns null
		/// if both fail or the cache is null.
		/// </summary>
		private IAssembly GetAssembly(IAssemblyManager assemblyManager, IAssemblyCache assemblyCache)
		{
			// An identifier starting with a file URL is handed straight to LoadFile rather than
			// matched by name.
			if (assembly.StartsWith(@"file:///"))
			{
				return assemblyManager.LoadFile(assembly.Substring(16));
			}

			// GetAssemblyReference throws if the version part is not valid Version text, and the
			// exception propagates out of Resolve.
			IAssemblyReference assemblyReference = GetAssemblyReference(assembly, assemblyManager);
			for (int index = 0; index < assemblyManager.Assemblies.Count; index++)
			{
				IAssembly value = assemblyManager.Assemblies[index];
				if (value.Equals(assemblyReference))
				{
					return value;
				}
			}
			if (assemblyCache != null)
			{
				string location = assemblyCache.QueryLocation(assemblyReference, null);
				if ((location != null) && (location.Length > 0))
				{
					IAssembly value = assemblyManager.LoadFile(location);
					return value;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first module of the resolved assembly whose name equals the module slot by
		/// ordinal comparison, or null.
		/// </summary>
		private IModule GetModule(IAssemblyManager assemblyManager, IAssemblyCache assemblyCache)
		{
			IAssembly value = GetAssembly(assemblyManager, assemblyCache);
			if (value != null)
			{
				string name = module;
				foreach(IModule moduleValue in value.Modules)
				{
					if (name == moduleValue.Name)
					{
						return moduleValue;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the first resource whose name equals the module slot by ordinal comparison, or
		/// null when the assembly or the resource is missing.
		/// </summary>
		private IResource GetResource(IAssemblyManager assemblyManager, IAssemblyCache assemblyCache)
		{
			IAssembly value = GetAssembly(assemblyManager, assemblyCache);
			if (value != null)
			{
				string name = module;
				foreach(IResource resource in value.Resources)
				{
					if (name == resource.Name)
					{
						return resource;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// With the assembly slot set, only that assembly is searched, and a failed load means no
		/// match. With it empty, every loaded assembly is searched through a snapshot array. Each
		/// top-level type is flattened together with its nested types and compared by the naming
		/// SetTypeValue uses, so the first match in assembly, module and declaration order wins.
		/// </summary>
		private ITypeDeclaration GetTypeDeclaration(IAssemblyManager assemblyManager, IAssemblyCache assemblyCache)
		{
			IAssembly[] assemblies = new IAssembly[assemblyManager.Assemblies.Count];
			assemblyManager.Assemblies.CopyTo(assemblies, 0);
			if ((assembly != null) && (assembly.Length > 0))
			{
				IAssembly value = GetAssembly(assemblyManager, assemblyCache);
				assemblies = (value == null) ? new IAssembly[0] : new IAssembly[] { value };
			}

			string name = module;
			foreach(IAssembly assemblyValue in assemblies)
			{
				foreach(IModule moduleValue in assemblyValue.Modules)
				{
					foreach(ITypeDeclaration typeValue in moduleValue.Types)
					{
						foreach(ITypeDeclaration nestedTypeValue in GetTypes(typeValue))
						{
							string typeName = GetTypeReferenceName(nestedTypeValue);
							if (name == typeName)
							{
								return nestedTypeValue;
							}
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Compares each field's identifier exactly. Unlike the method, property and event lookups,
		/// it has no fallback that ignores the ":Type" suffix.
		/// </summary>
		private IFieldDeclaration GetFieldDeclaration(IAssemblyManager assemblyManager, IAssemblyCache assemblyCache)
		{
			ITypeDeclaration type = GetTypeDeclaration(assemblyManager, assemblyCache);
			if (type != null)
			{
				string name = member;
				foreach(IFieldDeclaration field in type.Fields)
				{
					string fieldName = GetIdentifier(field);
					if (name == fieldName)
					{
						return field;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Accepts an exact match or a match of everything before the first ':', so "ToString()"
		/// finds "ToString():String". The first method in declaration order that fits wins, which
		/// decides between overloads that differ only in return type.
		/// </summary>
		private IMethodDeclaration GetMethodDeclaration(IAssemblyManager assemblyManager, IAssemblyCache assemblyCache)
		{
			ITypeDeclaration type = GetTypeDeclaration(assemblyManager, assemblyCache);
			if (type != null)
			{
				string name = member;
				foreach(IMethodDeclaration method in type.Methods)
				{
					string methodName = GetIdentifier(method);
					if (name == methodName)
					{
						return method;
					}
					int index = methodName.IndexOf(':');
					if ((index > 0) && (name == methodName.Substring(0, index)))
					{
						return method;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Uses the same two-step match as methods, so "Count" finds "Count:Int32" and
		/// "Item(Int32)" finds an indexer written "Item(Int32):String".
		/// </summary>
		private IPropertyDeclaration GetPropertyDeclaration(IAssemblyManager assemblyManager, IAssemblyCache assemblyCache)
		{
			ITypeDeclaration type = GetTypeDeclaration(assemblyManager, assemblyCache);
			if (type != null)
			{
				string name = member;
				foreach(IPropertyDeclaration property in type.Properties)
				{
					string propertyName = GetIdentifier(property);
					if (name == propertyName)
					{
						return property;
					}
					int index = propertyName.IndexOf(':');
					if ((index > 0) && (name == propertyName.Substring(0, index)))
					{
						return property;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Uses the same two-step match, so "Changed" finds an event written
		/// "Changed:Ns+ChangedHandler".
		/// </summary>
		private IEventDeclaration GetEventDeclaration(IAssemblyManager assemblyManager, IAssemblyCache assemblyCache)
		{
			ITypeDeclaration type = GetTypeDeclaration(assemblyManager, assemblyCache);
			if (type != null)
			{
				string name = member;
				foreach(IEventDeclaration evt in type.Events)
				{
					string eventName = GetIdentifier(evt);
					if (name == eventName)
					{
						return evt;
					}
					int index = eventName.IndexOf(':');
					if ((index > 0) && (name == eventName.Substring(0, index)))
					{
						return evt;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Follows owner links up through enclosing types to the owning assembly. A type owned by a
		/// module resolves that module and returns its assembly, or null if the module cannot be
		/// resolved. Any other owner throws NotSupportedException.
		/// </summary>
		private IAssemblyReference ResolveAssemblyReference(ITypeReference reference)
		{
			if (reference.Owner is ITypeReference)
			{
				return ResolveAssemblyReference((ITypeReference) reference.Owner);
			}

			if (reference.Owner is IAssemblyReference)
			{
				return (IAssemblyReference) reference.Owner;
			}

			if (reference.Owner is IModuleReference)
			{
				IModule moduleClass = ((IModuleReference) reference.Owner).Resolve();
				if (moduleClass != null)
				{
					return moduleClass.Assembly;
				}
				return null;
			}

			throw new NotSupportedException("Unexpected reference class type.");
		}

		/// <summary>
		/// Returns the type followed by all its nested types, depth first. Example: Outer with
		/// nested A, which holds B, and then C yields Outer, A, B, C.
		/// </summary>
		private static ICollection GetTypes(ITypeDeclaration typeDeclaration)
		{
			ITypeDeclarationCollection nestedTypes = typeDeclaration.NestedTypes;
			if (nestedTypes.Count != 0)
			{
				ArrayList list = new ArrayList();
				list.Add(typeDeclaration);
				foreach(ITypeDeclaration nestedType in nestedTypes)
				{
					list.AddRange(GetTypes(nestedType));
				}
				return list;
			}

			return new object[] { typeDeclaration };
		}

		/// <summary>
		/// Splits only on a single '/'. A "//" pair is skipped and stays inside its part, which
		/// keeps prefixes such as "module//" intact: "Lib/module//Core.dll" gives "Lib" and
		/// "module//Core.dll". Three slashes pair the first two, so "a///b" gives "a//" and "b".
		/// </summary>
		private static string[] SplitParts(string value)
		{
			ArrayList list = new ArrayList();
			int start = 0;
			for (int index = 0; index < value.Length; index++)
			{
				if (value[index] == '/')
				{
					if ((index + 1 < value.Length) && (value[index + 1] == '/'))
					{
						index++;
						continue;
					}
					list.Add(value.Substring(start, index - start));
					start = index + 1;
				}
			}
			// The last part is added after the loop, so input with no '/' yields one part and
			// empty input yields one empty part, which becomes an Assembly kind with an empty
			// name.
			list.Add(value.Substring(start));
			return (string[]) list.ToArray(typeof(string));
		}

		private IAssemblyReference GetAssemblyReference(string identifier, IAssemblyManager assemblyManager)
		{
			string[] parts = assembly.Split(':');
			IAssembly assemblyValue = new Reflector.CodeModel.Memory.Assembly();
			assemblyValue.AssemblyManager = assemblyManager;
			IModule module = new Reflector.CodeModel.Memory.Module();
			module.Assembly = assemblyValue;
			IAssemblyReference reference = new Reflector.CodeModel.Memory.AssemblyReference();
			reference.Context = module;

			reference.Name = parts[0];
			// The Version constructor throws on text it cannot parse, such as "abc".
			reference.Version = (parts.Length > 1) && (parts[1].Length > 0) ? new Version(parts[1]) : new Version(0, 0, 0, 0);
			reference.PublicKeyToken = (parts.Length > 2) && (parts[2].Length > 0) ? GetBytes(parts[2]) : new byte[0];
			reference.Culture = (parts.Length > 3) && (parts[3].Length > 0) ? parts[3] : string.Empty;

			return reference;
		}

		/// <summary>
		/// Reads two hex digits per byte. A trailing odd digit is dropped because the length is
		/// halved, and a non-hex pair throws FormatException.
		/// </summary>
		private static byte[] GetBytes(string hexBytes)
		{
			byte[] bytes = new byte[hexBytes.Length/2];
			for (int index = 0; index < bytes.Length; index++)
			{
				bytes[index] = byte.Parse(hexBytes.Substring(index*2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			}
			return bytes;
		}
		
		/// <summary>
		/// True only for a non-generic type reference with the given name and namespace, looking
		/// through any required or optional modifiers around it.
		/// </summary>
		private static bool IsTypeReference(IType type, string typeNamespace, string typeName)
		{
			ITypeReference typeReference = type as ITypeReference;
			if (typeReference != null)
			{
				if ((typeReference.Name == typeName) && (typeReference.Namespace == typeNamespace))
				{
					return typeReference.GenericArguments.Count == 0;
				}
				return false;
			}

			IRequiredModifier requiredModifier = type as IRequiredModifier;
			if (requiredModifier != null)
			{
				return IsTypeReference(requiredModifier.ElementType, typeNamespace, typeName);
			}

			IOptionalModifier optionalModifier = type as IOptionalModifier;
			if (optionalModifier != null)
			{
				return IsTypeReference(optionalModifier.ElementType, typeNamespace, typeName);
			}

			return false;
		}

		private static object ResolveReference(string reference, IAssemblyManager assemblyManager)
		{
			MemberIdentifier resolver = new MemberIdentifier(reference);
			return resolver.Resolve(assemblyManager);
		}

		/// <summary>
		/// Escapes control characters below 0x20, space and square brackets as '%' plus two
		/// lowercase hex digits, so space becomes "%20" and '[' becomes "%5b". Every other
		/// character, '%' included, is copied unchanged.
		/// </summary>
		public static string UrlEncode(string value)
		{
			using(StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				for (int index = 0; index < value.Length; index++)
				{
					char ch = value[index];
					if ((ch < 0x20) || (ch == ' ') || (ch == '[') || (ch == ']'))
					{
						writer.Write("%" + ((ushort) ch).ToString("x2"));
					}
					else
					{
						writer.Write(ch);
					}
				}
				return writer.ToString();
			}
		}

		/// <summary>
		/// Trims surrounding whitespace first, then turns each '%' followed by two hex digits into
		/// that character code, so "a%20b" becomes "a b".
		/// </summary>
		public static string UrlDecode(string value)
		{
			value = value.Trim();
			using (StringWriter writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				for (int index = 0; index < value.Length; index++)
				{
					char ch = value[index];
					if (ch == '%')
					{
						// A '%' with fewer than two characters after it is written through as is.
						if (index + 2 < value.Length)
						{
							int code = -1;
							try
							{
								code = int.Parse(value.Substring(index + 1, 2), NumberStyles.HexNumber);
							}
							catch (FormatException)
							{
								// A malformed '%' sequence is written through unchanged.
							}

							if (code != -1)
							{
								writer.Write((char) code);
								index += 2;
								continue;
							} 
						} 
					}
					writer.Write(ch);
				}
				return writer.ToString();
			}
		}
	}
}
