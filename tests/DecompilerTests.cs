using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Configuration2;
using Reflector;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;
using Xunit;
using Xunit.Abstractions;
using Assembly = System.Reflection.Assembly;
using Module = Reflector.CodeModel.Memory.Module;
using ExceptionHandler = Reflector.CodeModel.Memory.ExceptionHandler;

namespace Security.Tests
{
	public class DecompilerTests
	{
		private readonly ITestOutputHelper output;

		public DecompilerTests(ITestOutputHelper output)
		{
			this.output = output;
		}

		private static readonly SampleModel Sample = new SampleModel(typeof(Sample.Calculator).Assembly);

		private static IMethodDeclaration Translate(string typeName, string methodName)
		{
			ITranslator translator = new TranslatorManager(null).CreateDisassembler("s1", "s99999");
			return translator.TranslateMethodDeclaration(Sample.Method(typeName, methodName));
		}

		private static string Write(IMethodDeclaration method)
		{
			TextFormatter formatter = new TextFormatter();
			LanguageWriterConfiguration configuration = new LanguageWriterConfiguration(null);
			configuration["s11551"] = "s12733";
			new CSharpOutput.CSharpLanguage().GetWriter(formatter, configuration).WriteMethodDeclaration(method);
			return formatter.ToString();
		}

		private sealed class TextFormatter : IFormatter
		{
			private readonly System.Text.StringBuilder text = new System.Text.StringBuilder();
			private int indent;
			private bool lineStart = true;

			public void Write(string value)
			{
				if (this.lineStart)
				{
					this.text.Append(new string(' ', this.indent * 4));
					this.lineStart = false;
				}
				this.text.Append(value);
			}

			public void WriteKeyword(string value) { this.Write(value); }
			public void WriteLiteral(string value) { this.Write(value); }
			public void WriteComment(string value) { this.Write(value); }
			public void WriteDeclaration(string value) { this.Write(value); }
			public void WriteDeclaration(string value, object target) { this.Write(value); }
			public void WriteReference(string value, string description, object target) { this.Write(value); }
			public void WriteIndent() { this.indent++; }
			public void WriteOutdent() { this.indent--; }
			public void WriteLine() { this.text.Append('\n'); this.lineStart = true; }
			public void WriteProperty(string name, string value) { }
			public override string ToString() { return this.text.ToString(); }
		}

		[Fact]
		public void Dump()
		{
			string names = Environment.GetEnvironmentVariable("DECOMP_METHODS") ?? "Max,Sum,CountDown,SumAll,Describe,Parse,ReadFirstLine,Increment,Evens,Squares,First,Greet";
			foreach (string name in names.Split(','))
			{
				IMethodDeclaration method = Translate("Calculator", name);
				this.output.WriteLine(name + ":\n" + Write(method));
			}
		}
	}

	/// <summary>
	/// Stands in for the loader while it is not there: the code model of the sample assembly with
	/// the IL of its methods, read through reflection.
	/// </summary>
	internal sealed class SampleModel
	{
		private readonly Module module = new Module();
		private readonly Hashtable declarations = new Hashtable();
		private readonly Hashtable opCodes = new Hashtable();
		private readonly Assembly assembly;

		public SampleModel(Assembly assembly)
		{
			this.assembly = assembly;
			this.module.Name = "Sample.dll";
			foreach (FieldInfo field in typeof(OpCodes).GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				OpCode code = (OpCode)field.GetValue(null);
				this.opCodes[(int)(ushort)code.Value] = code;
			}
			foreach (Type type in assembly.GetTypes())
			{
				this.Declare(type);
			}
			foreach (Type type in assembly.GetTypes())
			{
				this.Fill(type);
			}
		}

		public IMethodDeclaration Method(string typeName, string methodName)
		{
			TypeDeclaration type = (TypeDeclaration)this.declarations[this.assembly.GetType("Sample." + typeName)];
			foreach (IMethodDeclaration method in type.Methods)
			{
				if (method.Name == methodName)
				{
					return method;
				}
			}
			return null;
		}

		private TypeDeclaration Declare(Type type)
		{
			TypeDeclaration declaration = (TypeDeclaration)this.declarations[type];
			if (declaration == null)
			{
				declaration = new TypeDeclaration();
				this.declarations[type] = declaration;
				declaration.Name = type.Name;
				declaration.Namespace = type.IsNested ? string.Empty : type.Namespace;
				declaration.Interface = type.IsInterface;
				if (type.IsNested)
				{
					TypeDeclaration owner = this.Declare(type.DeclaringType);
					declaration.Owner = owner;
					owner.NestedTypes.Add(declaration);
				}
				else
				{
					declaration.Owner = this.module;
					this.module.Types.Add(declaration);
				}
			}
			return declaration;
		}

		private void Fill(Type type)
		{
			TypeDeclaration declaration = this.Declare(type);
			declaration.BaseType = (type.BaseType != null) ? (ITypeReference)this.Type(type.BaseType) : null;
			BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
			foreach (FieldInfo field in type.GetFields(all))
			{
				declaration.Fields.Add((IFieldDeclaration)this.Field(field));
			}
			ArrayList methods = new ArrayList();
			methods.AddRange(type.GetConstructors(all));
			methods.AddRange(type.GetMethods(all));
			foreach (MethodBase method in methods)
			{
				declaration.Methods.Add((IMethodDeclaration)this.Method(method));
			}
			foreach (MethodBase method in methods)
			{
				((MethodDeclaration)this.Method(method)).Body = this.Body(method);
			}
			foreach (PropertyInfo property in type.GetProperties(all))
			{
				PropertyDeclaration propertyDeclaration = new PropertyDeclaration();
				propertyDeclaration.Name = property.Name;
				propertyDeclaration.DeclaringType = declaration;
				propertyDeclaration.PropertyType = this.Type(property.PropertyType);
				propertyDeclaration.GetMethod = (property.GetGetMethod(true) != null) ? this.Method(property.GetGetMethod(true)) : null;
				propertyDeclaration.SetMethod = (property.GetSetMethod(true) != null) ? this.Method(property.GetSetMethod(true)) : null;
				declaration.Properties.Add(propertyDeclaration);
			}
		}

		private IType Type(Type type)
		{
			if (type.IsArray)
			{
				ArrayType arrayType = new ArrayType();
				arrayType.ElementType = this.Type(type.GetElementType());
				return arrayType;
			}
			if (type.IsByRef)
			{
				ReferenceType referenceType = new ReferenceType();
				referenceType.ElementType = this.Type(type.GetElementType());
				return referenceType;
			}
			if (type.IsPointer)
			{
				PointerType pointerType = new PointerType();
				pointerType.ElementType = this.Type(type.GetElementType());
				return pointerType;
			}
			if (type.IsGenericParameter)
			{
				GenericParameter parameter = new GenericParameter();
				parameter.Name = type.Name;
				parameter.Position = type.GenericParameterPosition;
				return parameter;
			}
			if (type.Assembly == this.assembly && !type.IsConstructedGenericType)
			{
				return this.Declare(type);
			}
			TypeReference reference = new TypeReference();
			reference.Name = type.Name;
			reference.Namespace = type.IsNested ? string.Empty : type.Namespace;
			reference.ValueType = type.IsValueType;
			reference.Owner = type.IsNested ? this.Type(type.DeclaringType) : (object)this.module;
			if (type.IsConstructedGenericType)
			{
				foreach (Type argument in type.GetGenericArguments())
				{
					reference.GenericArguments.Add(this.Type(argument));
				}
			}
			return reference;
		}

		private IMethodReference Method(MethodBase method)
		{
			object key = method;
			IMethodReference reference = (IMethodReference)this.declarations[key];
			if (reference != null)
			{
				return reference;
			}
			bool declared = method.DeclaringType.Assembly == this.assembly && !method.DeclaringType.IsConstructedGenericType && !(method.IsGenericMethod && !method.IsGenericMethodDefinition);
			IMethodReference methodReference = declared ? (method.IsConstructor ? new ConstructorDeclaration() : new MethodDeclaration()) : (IMethodReference)new MethodReference();
			this.declarations[key] = methodReference;
			methodReference.Name = method.Name;
			methodReference.DeclaringType = this.Type(method.DeclaringType);
			methodReference.HasThis = !method.IsStatic;
			methodReference.ReturnType = new MethodReturnType();
			methodReference.ReturnType.Type = this.Type((method is MethodInfo) ? ((MethodInfo)method).ReturnType : typeof(void));
			foreach (ParameterInfo parameter in method.GetParameters())
			{
				ParameterDeclaration parameterDeclaration = new ParameterDeclaration();
				parameterDeclaration.Name = parameter.Name;
				parameterDeclaration.ParameterType = this.Type(parameter.ParameterType);
				methodReference.Parameters.Add(parameterDeclaration);
			}
			MethodDeclaration declaration = methodReference as MethodDeclaration;
			if (declaration != null)
			{
				declaration.Static = method.IsStatic;
				declaration.Virtual = method.IsVirtual;
				declaration.SpecialName = method.IsSpecialName;
				declaration.Visibility = method.IsPublic ? MethodVisibility.Public : MethodVisibility.Private;
			}
			return methodReference;
		}

		private IFieldReference Field(FieldInfo field)
		{
			IFieldReference reference = (IFieldReference)this.declarations[field];
			if (reference == null)
			{
				IFieldReference fieldReference = (field.DeclaringType.Assembly == this.assembly && !field.DeclaringType.IsConstructedGenericType) ? new FieldDeclaration() : (IFieldReference)new FieldReference();
				this.declarations[field] = fieldReference;
				fieldReference.Name = field.Name;
				fieldReference.DeclaringType = this.Type(field.DeclaringType);
				fieldReference.FieldType = this.Type(field.FieldType);
				FieldDeclaration declaration = fieldReference as FieldDeclaration;
				if (declaration != null)
				{
					declaration.Static = field.IsStatic;
					declaration.Literal = field.IsLiteral;
				}
				reference = fieldReference;
			}
			return reference;
		}

		private IMethodBody Body(MethodBase method)
		{
			System.Reflection.MethodBody body = method.GetMethodBody();
			if (body == null)
			{
				return null;
			}
			Reflector.CodeModel.Memory.MethodBody result = new Reflector.CodeModel.Memory.MethodBody();
			result.MaxStack = body.MaxStackSize;
			result.InitializeLocalVariables = body.InitLocals;
			foreach (LocalVariableInfo local in body.LocalVariables)
			{
				VariableDeclaration variable = new VariableDeclaration();
				variable.Identifier = local.LocalIndex;
				variable.VariableType = this.Type(local.LocalType);
				variable.Pinned = local.IsPinned;
				result.LocalVariables.Add(variable);
			}
			foreach (ExceptionHandlingClause clause in body.ExceptionHandlingClauses)
			{
				ExceptionHandler handler = new ExceptionHandler();
				handler.TryOffset = clause.TryOffset;
				handler.TryLength = clause.TryLength;
				handler.HandlerOffset = clause.HandlerOffset;
				handler.HandlerLength = clause.HandlerLength;
				switch (clause.Flags)
				{
					case ExceptionHandlingClauseOptions.Finally: handler.Type = ExceptionHandlerType.Finally; break;
					case ExceptionHandlingClauseOptions.Fault: handler.Type = ExceptionHandlerType.Fault; break;
					case ExceptionHandlingClauseOptions.Filter: handler.Type = ExceptionHandlerType.Filter; handler.FilterOffset = clause.FilterOffset; break;
					default: handler.Type = ExceptionHandlerType.Catch; handler.CatchType = this.Type(clause.CatchType); break;
				}
				result.ExceptionHandlers.Add(handler);
			}
			byte[] il = body.GetILAsByteArray();
			Type[] typeArguments = method.DeclaringType.IsGenericType ? method.DeclaringType.GetGenericArguments() : null;
			Type[] methodArguments = (method.IsGenericMethod) ? method.GetGenericArguments() : null;
			int position = 0;
			while (position < il.Length)
			{
				Instruction instruction = new Instruction();
				instruction.Offset = position;
				int code = il[position++];
				if (code == 0xFE)
				{
					code = 0xFE00 | il[position++];
				}
				instruction.Code = code;
				OpCode opCode = (OpCode)this.opCodes[code];
				switch (opCode.OperandType)
				{
					case OperandType.ShortInlineBrTarget:
						instruction.Value = (int)(sbyte)il[position] + position + 1;
						position += 1;
						break;
					case OperandType.InlineBrTarget:
						instruction.Value = BitConverter.ToInt32(il, position) + position + 4;
						position += 4;
						break;
					case OperandType.ShortInlineI:
						instruction.Value = (sbyte)il[position];
						position += 1;
						break;
					case OperandType.ShortInlineVar:
						instruction.Value = (int)il[position];
						position += 1;
						break;
					case OperandType.InlineVar:
						instruction.Value = (int)BitConverter.ToUInt16(il, position);
						position += 2;
						break;
					case OperandType.InlineI:
						instruction.Value = BitConverter.ToInt32(il, position);
						position += 4;
						break;
					case OperandType.InlineI8:
						instruction.Value = BitConverter.ToInt64(il, position);
						position += 8;
						break;
					case OperandType.ShortInlineR:
						instruction.Value = BitConverter.ToSingle(il, position);
						position += 4;
						break;
					case OperandType.InlineR:
						instruction.Value = BitConverter.ToDouble(il, position);
						position += 8;
						break;
					case OperandType.InlineString:
						instruction.Value = method.Module.ResolveString(BitConverter.ToInt32(il, position));
						position += 4;
						break;
					case OperandType.InlineSwitch:
						int count = BitConverter.ToInt32(il, position);
						int[] targets = new int[count];
						int end = position + 4 + count * 4;
						for (int i = 0; i < count; i++)
						{
							targets[i] = BitConverter.ToInt32(il, position + 4 + i * 4) + end;
						}
						instruction.Value = targets;
						position = end;
						break;
					case OperandType.InlineNone:
						break;
					default:
						MemberInfo member = method.Module.ResolveMember(BitConverter.ToInt32(il, position), typeArguments, methodArguments);
						position += 4;
						if (member is Type)
						{
							instruction.Value = this.Type((Type)member);
						}
						else if (member is FieldInfo)
						{
							instruction.Value = this.Field((FieldInfo)member);
						}
						else
						{
							instruction.Value = this.Method((MethodBase)member);
						}
						break;
				}
				result.Instructions.Add(instruction);
			}
			return result;
		}
	}
}
