/*
 * Represents one custom attribute whose constructor arguments are decoded lazily from serialized
 * metadata. The blob field holds a blob index into the module (int), raw argument bytes (byte[]),
 * or null once there is nothing left to decode. The Arguments getter decodes whichever is present,
 * stores the result in arguments and clears blob, so decoding runs at most once. Decoding walks
 * the constructor's parameters for the fixed arguments, then reads a count of named field or
 * property arguments, with ReadValue dispatching on serialization type codes and calling itself
 * for boxed values, arrays and enumerations. A truncated blob yields a single placeholder snippet
 * instead of an exception. The constructors and public members report any exception with their
 * state through ExceptionReporter and rethrow it.
 */
using System;
using Reflector.CodeModel;
using SmartAssembly.SmartExceptionsCore;
using Diagnostics;
using Resources2;

namespace App.Metadata
{
	[SmartAssembly.SmartExceptionsCore.TypeId(521)]
	internal sealed partial class CustomAttribute : Reflector.CodeModel.ICustomAttribute
	{
		/// <summary>
		/// Source of blob readers, primitive types and the literal and member factories; null when
		/// the attribute is built from arguments alone, in which case blob is also null and the
		/// module is never read.
		/// </summary>
		private ModuleLoader module;

		private Reflector.CodeModel.IMethodReference constructor;

		/// <summary>
		/// Decoded arguments, fixed ones first and named ones after them; null until decoded or
		/// supplied.
		/// </summary>
		private Reflector.CodeModel.IExpression[] arguments;

		/// <summary>
		/// Holds an int blob index, a byte[] of serialized arguments, or null; Arguments tests its
		/// runtime type to choose a decoding path.
		/// </summary>
		private object blob;

		/// <summary>
		/// Defers decoding: the blob index is boxed into blob and arguments stays null until
		/// Arguments is first read. A null constructor is rejected because decoding needs its
		/// parameter list and declaring type.
		/// </summary>
		public CustomAttribute(ModuleLoader module, Reflector.CodeModel.IMethodReference constructor, int blobIndex)
		{
			try
			{
				if (constructor == null)
				{
					throw new System.NullReferenceException();
				}
				this.module = module;
				this.constructor = constructor;
				this.blob = blobIndex;
				this.arguments = null;
			}
			catch (Exception ex)
			{
				// The failure is reported together with the inputs and then rethrown unchanged.
				ExceptionReporter.Report(ex, 5129, this, module, constructor, (System.Object)blobIndex);
				throw;
			}
		}

		/// <summary>
		/// With blob null, Arguments returns these expressions as they are and never decodes.
		/// </summary>
		public CustomAttribute(Reflector.CodeModel.IMethodReference constructor, Reflector.CodeModel.IExpression[] arguments)
		{
			try
			{
				if (constructor == null)
				{
					throw new System.NullReferenceException();
				}
				this.module = null;
				this.constructor = constructor;
				this.blob = null;
				this.arguments = arguments;
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 5130, this, constructor, arguments);
				throw;
			}
		}

		/// <summary>
		/// Supplied leading arguments plus raw bytes for the rest: on decode the supplied
		/// expressions fill the first fixed slots, and the bytes give the remaining fixed arguments
		/// and any named ones.
		/// </summary>
		public CustomAttribute(ModuleLoader module, Reflector.CodeModel.IMethodReference constructor, Reflector.CodeModel.IExpression[] arguments, byte[] data)
		{
			try
			{
				if (constructor == null)
				{
					throw new System.NullReferenceException();
				}
				this.module = module;
				this.constructor = constructor;
				this.blob = data;
				this.arguments = arguments;
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 5131, this, module, constructor, arguments, data);
				throw;
			}
		}

		public Reflector.CodeModel.IMethodReference Constructor
		{
			get
			{
				try
				{
					return this.constructor;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 5132, this);
					throw;
				}
			}
			// The constructor is fixed at creation; every assignment throws NotSupportedException,
			// which is reported and rethrown.
			set
			{
				try
				{
					throw new System.NotSupportedException();
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 5133, this, value);
					throw;
				}
			}
		}

		/// <summary>
		/// The first read changes state by filling arguments and clearing blob; later reads only
		/// copy the cached array.
		/// </summary>
		public Reflector.CodeModel.IExpressionCollection Arguments
		{
			get
			{
				int blobIndex = default;
				ByteReader reader = default;
				int end = default;
				Reflector.CodeModel.IExpression[] fixedArguments = default;
				Reflector.CodeModel.IExpression[] namedArguments = default;
				Reflector.CodeModel.IParameterDeclarationCollection parameters = default;
				int fixedIndex = default;
				int namedIndex = default;
				Reflector.CodeModel.ISnippetExpression snippetExpression = default;
				int fixedCount = default;
				int namedCount = default;
				byte[] data = default;
				ByteReader dataReader = default;
				Reflector.CodeModel.IParameterDeclarationCollection dataParameters = default;
				Reflector.CodeModel.IExpression[] dataFixedArguments = default;
				Reflector.CodeModel.IExpression[] dataNamedArguments = default;
				int dataFixedIndex = default;
				int dataNamedIndex = default;
				Reflector.CodeModel.ISnippetExpression dataSnippetExpression = default;
				int dataFixedCount = default;
				int dataNamedCount = default;
				Reflector.CodeModel.IExpressionCollection expressionCollection = default;
				Reflector.CodeModel.IExpression[] fallbackArguments = default;
				try
				{
					if (this.blob != null)
					{
						// Blob path: the blob starts with a two-byte prolog that must equal 1,
						// then one value per constructor parameter, then a UInt16 count of named
						// arguments.
						if (this.blob is int)
						{
							blobIndex = (int)this.blob;
							reader = this.module.AcquireBlobReader(blobIndex);
							// end is measured in the reader's position units, as where the reader
							// starts plus the blob length.
							end = reader.Position + reader.Length;
							fixedArguments = null;
							namedArguments = null;
							try
							{
								// A blob shorter than two bytes has no prolog and decodes to an
								// empty argument list.
								if (reader.Length >= 2)
								{
									// A prolog other than 1 throws InvalidOperationException,
									// which the IndexOutOfRangeException handler below does not
									// catch, so it reaches the outer report-and-rethrow.
									if (reader.ReadUInt16() != 1)
									{
										throw new System.InvalidOperationException();
									}
									// The constructor reference must also be a method signature;
									// each parameter type decides how its fixed value is read.
									parameters = ((Reflector.CodeModel.IMethodSignature)this.constructor).Parameters;
									if (((System.Collections.ICollection)parameters).Count > 0)
									{
										fixedArguments = new Reflector.CodeModel.IExpression[((System.Collections.ICollection)parameters).Count];
										fixedIndex = 0;
										while (fixedIndex < fixedArguments.Length)
										{
											fixedArguments[fixedIndex] = this.ReadFixedArgument(reader, parameters[fixedIndex].ParameterType);
											fixedIndex++;
										}
									}
									// Named arguments are read only when at least two bytes remain
									// for their UInt16 count. Example: an 8-byte blob for a
									// constructor taking one Int32 holds a 2-byte prolog and 4
									// value bytes, leaving the position at start+6; start+7 <
									// start+8, so the last two bytes are read as the count.
									if (reader.Position + 1 < end)
									{
										namedArguments = new Reflector.CodeModel.IExpression[reader.ReadUInt16()];
										namedIndex = 0;
										while (namedIndex < namedArguments.Length)
										{
											namedArguments[namedIndex] = this.ReadNamedArgument(reader);
											namedIndex++;
										}
									}
								}
							}
							catch (System.IndexOutOfRangeException)
							{
								// Reading past the end of a truncated blob throws
								// IndexOutOfRangeException; all partial results are dropped and
								// replaced by one snippet holding a fixed string-table text.
								snippetExpression = new Reflector.CodeModel.Memory.SnippetExpression();
								snippetExpression.Value = StringTable.GetString(11352);
								fallbackArguments = new Reflector.CodeModel.IExpression[1];
								fallbackArguments[0] = snippetExpression;
								fixedArguments = fallbackArguments;
								namedArguments = null;
							}
							fixedCount = ((fixedArguments != null) ? fixedArguments.Length : 0);
							namedCount = ((namedArguments != null) ? namedArguments.Length : 0);
							// Fixed arguments come first, then named ones; for example 2 fixed and
							// 1 named give a 3-element array with the named one at index 2.
							this.arguments = new Reflector.CodeModel.IExpression[fixedCount + namedCount];
							if (fixedArguments != null)
							{
								fixedArguments.CopyTo(this.arguments, 0);
							}
							if (namedArguments != null)
							{
								namedArguments.CopyTo(this.arguments, fixedCount);
							}
							// The reader goes back to the module and blob is cleared, so later
							// reads skip decoding and the byte[] branch below does not run.
							this.module.ReleaseBlobReader(reader);
							this.blob = null;
						}
						if (this.blob is byte[])
						{
							// Data path: unlike the blob, the bytes carry no prolog and the
							// named-argument count is a compressed integer.
							data = (byte[])this.blob;
							dataReader = new ByteReader(data);
							dataParameters = ((Reflector.CodeModel.IMethodSignature)this.constructor).Parameters;
							dataFixedArguments = new Reflector.CodeModel.IExpression[((System.Collections.ICollection)dataParameters).Count];
							// The arguments held from construction become the first fixed
							// arguments, so there must be no more of them than the constructor has
							// parameters.
							this.arguments.CopyTo(dataFixedArguments, 0);
							dataNamedArguments = null;
							try
							{
								// Decoding resumes at the first parameter not covered by the held
								// arguments; for example 3 parameters with 1 held argument reads
								// parameters 1 and 2 from the bytes.
								dataFixedIndex = this.arguments.Length;
								while (dataFixedIndex < dataFixedArguments.Length)
								{
									dataFixedArguments[dataFixedIndex] = this.ReadFixedArgument(dataReader, dataParameters[dataFixedIndex].ParameterType);
									dataFixedIndex++;
								}
								// Same two-byte test as the blob path, measured against the data's
								// length.
								if (dataReader.Position + 1 < dataReader.Length)
								{
									dataNamedArguments = new Reflector.CodeModel.IExpression[dataReader.ReadCompressedInt()];
									dataNamedIndex = 0;
									while (dataNamedIndex < dataNamedArguments.Length)
									{
										dataNamedArguments[dataNamedIndex] = this.ReadNamedArgument(dataReader);
										dataNamedIndex++;
									}
								}
							}
							catch (System.IndexOutOfRangeException)
							{
								// Same truncation fallback as the blob path: the held and decoded
								// arguments all give way to the single placeholder snippet.
								dataSnippetExpression = new Reflector.CodeModel.Memory.SnippetExpression();
								dataSnippetExpression.Value = StringTable.GetString(11352);
								fallbackArguments = new Reflector.CodeModel.IExpression[1];
								fallbackArguments[0] = dataSnippetExpression;
								dataFixedArguments = fallbackArguments;
								dataNamedArguments = null;
							}
							dataFixedCount = ((dataFixedArguments != null) ? dataFixedArguments.Length : 0);
							dataNamedCount = ((dataNamedArguments != null) ? dataNamedArguments.Length : 0);
							this.arguments = new Reflector.CodeModel.IExpression[dataFixedCount + dataNamedCount];
							if (dataFixedArguments != null)
							{
								dataFixedArguments.CopyTo(this.arguments, 0);
							}
							if (dataNamedArguments != null)
							{
								dataNamedArguments.CopyTo(this.arguments, dataFixedCount);
							}
							this.blob = null;
						}
					}
					// A new collection is built from the cached array on each call; while
					// arguments is still null it is empty.
					expressionCollection = new Reflector.CodeModel.Memory.ExpressionCollection();
					if (this.arguments != null)
					{
						expressionCollection.AddRange(this.arguments);
					}
					return expressionCollection;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 5134, new object[] { blobIndex, reader, end, fixedArguments, namedArguments, parameters, fixedIndex, namedIndex, snippetExpression, fixedCount, namedCount, data, dataReader, dataParameters, dataFixedArguments, dataNamedArguments, dataFixedIndex, dataNamedIndex, dataSnippetExpression, dataFixedCount, dataNamedCount, expressionCollection, fallbackArguments, this });
					throw;
				}
			}
		}

		/// <summary>
		/// The serialization codes of the types an attribute argument may have, and their names
		/// in the System namespace; any other type is an enumeration (0x55). A type matches by
		/// that name or by the name of the module's primitive type for the code.
		/// </summary>
		private static readonly string[] serializedTypeNames = new string[] { "Boolean", "Char", "SByte", "Byte", "Int16", "UInt16", "Int32", "UInt32", "Int64", "UInt64", "Single", "Double", "String", "Type", "Object" };
		/// <summary>
		/// Pairs with serializedTypeNames index for index, so both arrays need the same length and
		/// order.
		/// </summary>
		private static readonly int[] serializedTypeCodes = new int[] { 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x50, 0x51 };

		/// <summary>
		/// Arrays are tested first and get 0x1D whatever their element type. A type reference then
		/// matches entry i when it equals the module's primitive type for that code or is System
		/// plus name i; for example System.Int32 stops at index 6 and returns 0x08. Anything else,
		/// including an enumeration, a type that is not a reference, or null, gets 0x55.
		/// </summary>
		private int GetSerializedTypeCode(Reflector.CodeModel.IType type)
		{
			if (type is Reflector.CodeModel.IArrayType)
			{
				return 0x1D;
			}
			Reflector.CodeModel.ITypeReference reference = type as Reflector.CodeModel.ITypeReference;
			for (int i = 0; (reference != null) && (i < serializedTypeCodes.Length); i++)
			{
				Reflector.CodeModel.ITypeReference primitive = this.module.GetPrimitiveType((Reflector.CodeModel.Assembly.ElementType) serializedTypeCodes[i]);
				if ((reference.Namespace == primitive.Namespace && reference.Name == primitive.Name) || (reference.Namespace == "System" && reference.Name == serializedTypeNames[i]))
				{
					return serializedTypeCodes[i];
				}
			}
			return 0x55;
		}

		/// <summary>
		/// The code of an enumeration's underlying type, from the type of its instance field;
		/// Int32 when the enumeration can't be resolved.
		/// </summary>
		private int GetEnumTypeCode(Reflector.CodeModel.IType type)
		{
			Reflector.CodeModel.ITypeReference reference = type as Reflector.CodeModel.ITypeReference;
			Reflector.CodeModel.ITypeDeclaration declaration = (reference != null) ? reference.Resolve() : null;
			if (declaration != null)
			{
				foreach (Reflector.CodeModel.IFieldDeclaration field in declaration.Fields)
				{
					// The first instance field is taken as the value field. Codes from 0x0E up
					// cannot be an underlying type and fall back to 0x08; for example a Byte field
					// gives 0x05.
					if (!field.Static)
					{
						int code = this.GetSerializedTypeCode(field.FieldType);
						return (code < 0x0E) ? code : 0x08;
					}
				}
			}
			return 0x08;
		}

		/// <summary>
		/// Fixed arguments carry no type code in the blob; the code comes from the declared
		/// parameter type, so an Object parameter (0x51) reads a boxed value that names its own
		/// type.
		/// </summary>
		private Reflector.CodeModel.IExpression ReadFixedArgument(ByteReader reader, Reflector.CodeModel.IType type)
		{
			return this.ReadValue(reader, this.GetSerializedTypeCode(type), type);
		}

		/// <summary>
		/// A named argument: field (0x53) or property (0x54), its type, name and value.
		/// </summary>
		private Reflector.CodeModel.IExpression ReadNamedArgument(ByteReader reader)
		{
			// Any byte other than 0x53 is treated as a property.
			bool field = reader.ReadByte() == 0x53;
			int code;
			// Unlike a fixed argument, a named argument's type is read from the blob, and that
			// code drives ReadValue.
			Reflector.CodeModel.IType type = this.ReadArgumentType(reader, out code);
			// The name is a compressed length followed by the string read with that length.
			string name = reader.ReadString(reader.ReadCompressedInt());
			Reflector.CodeModel.IMemberReference member;
			if (field)
			{
				// Members are referenced on the attribute constructor's declaring type, built from
				// name and type only.
				member = this.module.CreateFieldReference(this.constructor.DeclaringType, name, type);
			}
			else
			{
				member = this.module.CreatePropertyReference(this.constructor.DeclaringType, name, type);
			}
			// The value follows the name in the blob, so it is read last.
			return this.module.CreateNamedArgument(member, this.ReadValue(reader, code, type));
		}

		/// <summary>
		/// The type of a named or boxed argument as the blob gives it: a code, followed by the
		/// element type of an array or the name of an enumeration.
		/// </summary>
		private Reflector.CodeModel.IType ReadArgumentType(ByteReader reader, out int code)
		{
			// The leading byte is passed back through code so the caller reads the value with the
			// same code.
			code = reader.ReadByte();
			if (code == 0x1D)
			{
				int elementCode;
				Reflector.CodeModel.IArrayType array = new Reflector.CodeModel.Memory.ArrayType();
				// The element code is read to advance past it but not kept; ReadValue derives
				// element codes from the element type instead.
				array.ElementType = this.ReadArgumentType(reader, out elementCode);
				return array;
			}
			if (code == 0x55)
			{
				// 0x55 is followed by a serialized type name, which the module turns into the
				// enumeration type.
				return this.module.ReadSerializedType(reader);
			}
			// Every other code is taken as a primitive element type.
			return this.module.GetPrimitiveType((Reflector.CodeModel.Assembly.ElementType) code);
		}

		private Reflector.CodeModel.IExpression ReadValue(ByteReader reader, int code, Reflector.CodeModel.IType type)
		{
			// Codes 0x02 to 0x0E read their value directly; the other cases call back into
			// ReadValue, and each recursion either consumes bytes or reaches a primitive code.
			switch (code)
			{
				case 0x02: return this.module.CreateLiteral(reader.ReadBoolean());
				case 0x03: return this.module.CreateLiteral(reader.ReadChar());
				case 0x04: return this.module.CreateLiteral(reader.ReadSByte());
				case 0x05: return this.module.CreateLiteral(reader.ReadByte());
				case 0x06: return this.module.CreateLiteral(reader.ReadInt16());
				case 0x07: return this.module.CreateLiteral(reader.ReadUInt16());
				case 0x08: return this.module.CreateLiteral(reader.ReadInt32());
				case 0x09: return this.module.CreateLiteral(reader.ReadUInt32());
				case 0x0A: return this.module.CreateLiteral(reader.ReadInt64());
				case 0x0B: return this.module.CreateLiteral((ulong) reader.ReadInt64());
				case 0x0C: return this.module.CreateLiteral(reader.ReadSingle());
				case 0x0D: return this.module.CreateLiteral(reader.ReadDouble());
				// Strings are a compressed length followed by the text read with that length.
				case 0x0E: return this.module.CreateLiteral(reader.ReadString(reader.ReadCompressedInt()));
				case 0x50:
				{
					Reflector.CodeModel.IType value = this.module.ReadSerializedType(reader);
					// A type value that reads as null becomes a null literal rather than a typeof
					// expression.
					if (value == null)
					{
						return this.module.CreateLiteral(null);
					}
					Reflector.CodeModel.ITypeOfExpression expression = new Reflector.CodeModel.Memory.TypeOfExpression();
					expression.Type = value;
					return expression;
				}
				case 0x51:
				{
					// A boxed value carries its own type.
					int valueCode;
					Reflector.CodeModel.IType valueType = this.ReadArgumentType(reader, out valueCode);
					return this.ReadValue(reader, valueCode, valueType);
				}
				case 0x1D:
				{
					// Arrays start with a 32-bit element count; -1 marks a null array, and 0 gives
					// an empty initializer.
					int count = reader.ReadInt32();
					if (count == -1)
					{
						return this.module.CreateLiteral(null);
					}
					// The declared type must be an array type. Each element is read with the code
					// of its element type, so an object[] reads every element as a boxed value
					// carrying its own type.
					Reflector.CodeModel.IType elementType = ((Reflector.CodeModel.IArrayType) type).ElementType;
					Reflector.CodeModel.IArrayCreateExpression array = new Reflector.CodeModel.Memory.ArrayCreateExpression();
					array.Type = elementType;
					array.Initializer = new Reflector.CodeModel.Memory.BlockExpression();
					for (int i = 0; i < count; i++)
					{
						array.Initializer.Expressions.Add(this.ReadValue(reader, this.GetSerializedTypeCode(elementType), elementType));
					}
					return array;
				}
				// Codes that reach here, 0x55 and any unrecognised one, are read through
				// GetEnumTypeCode, which returns a code below 0x0E or 0x08, so this recursion ends
				// after one step; an enumeration that can't be resolved is read as Int32.
				default:
					// An enumeration is written as its underlying value.
					return this.ReadValue(reader, this.GetEnumTypeCode(type), type);
			}
		}

		public override string ToString()
		{
			try
			{
				// The constructor's declaring type is placed between two string-table pieces;
				// Convert.ToString turns a null type into an empty string.
				return (string)(StringTable.GetString(21303) + System.Convert.ToString(this.Constructor.DeclaringType) + StringTable.GetString(13301));
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 5143, this);
				throw;
			}
		}
	}

}
