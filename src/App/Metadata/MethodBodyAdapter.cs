/*
 * Exposes a method's body through IMethodBody by decoding its raw metadata on demand: the IL
 * stream into instructions, the extra data sections into exception clauses and the local-variable
 * signature into named declarations. The body object is null, a bare code array or a MethodBody2
 * header, and each getter checks which before reading. The three collection getters reparse on
 * every call and return a fresh read-only collection, or a shared empty one when there is nothing
 * to read. Local names are first generated from the variable types by TypeNameMatcher, then
 * replaced with debug-symbol names the first time any variable's Name is read.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Globalization;

using Reflector;
using Reflector.CodeModel;
using Reflector.CodeModel.Memory;


namespace App.Metadata
{
	sealed partial class MethodBodyAdapter : IMethodBody
	{
		/// <summary>
		/// The method whose module supplies the metadata reader for tokens, strings and signatures,
		/// and whose parameters seed the generated local names.
		/// </summary>
		MethodDefinition method;
		/// <summary>
		/// Null, a byte array holding only code, or a MethodBody2 with header fields and extra
		/// sections; every getter branches on these three shapes.
		/// </summary>
		object body;

		public MethodBodyAdapter(MethodDefinition method, object body)
		{
			// Nothing is parsed here; each getter decodes from these two fields when it is read.
			this.method = method;
			this.body = body;
		}

		public int MaxStack
		{
			get
			{
				if (this.body == null) return 0;
				// A bare code array has no header to read a depth from, so the fixed depth of 8
				// used for header-less bodies is returned.
				if (this.body is byte[]) return 8;
				return (this.body as MethodBody2).MaxStack;
			}
			set
			{
				// The body comes from metadata and cannot be changed through this adapter.
				throw new NotSupportedException();
			}
		}
		public bool InitializeLocalVariables
		{
			get
			{
				// Without a header there is no flag to read, so locals are reported as
				// zero-initialized.
				if ((this.body == null) || (this.body is byte[]))
					return true;
				else
					return (this.body as MethodBody2).InitializeLocalVariables;
			}
			set
			{
				throw new NotSupportedException();
			}
		}
		public IVariableDeclarationCollection LocalVariables
		{
			get
			{
				MethodBody2 header = this.body as MethodBody2;
				if (header != null)
				{
					// A zero token means the method declares no locals, which ends in the shared
					// empty collection below.
					int token = header.GetLocalVariablesToken();
					if (token != 0)
					{
						ModuleLoader reader = this.method.GetMetadataReader();
						ITypeDeclaration type = this.method.DeclaringType as ITypeDeclaration;
						// The signature's blob offset is looked up and a reader acquired on it;
						// that reader is released again on both return paths below.
						int index = reader.GetSignatureOffset(token);

						ByteReader blob = reader.AcquireBlobReader(index);

						// The blob starts with its calling-convention value; 7 marks a
						// local-variable signature and anything else is rejected.
						int signatureType = blob.ReadCompressedInt();
						if (signatureType != 7)
						{
							throw new NotSupportedException(string.Concat(Resources2.StringTable.GetString(57456), signatureType.ToString(Resources2.StringTable.GetString(9043), CultureInfo.InvariantCulture), Resources2.StringTable.GetString(22080)));
						}

						int variableCount = blob.ReadCompressedInt();
						if (variableCount != 0)
						{
							// Parameter names fill the front of the name list so generated local
							// names never repeat a parameter's name; the slots sized for the
							// locals stay null.
							int parameterCount = this.method.Parameters.Count;
							string[] parameterNames = new string[parameterCount + variableCount];
							int iterator = 0;

							for (int i = 0; i < parameterCount; i++)
								parameterNames[iterator++] = this.method.Parameters[i].Name;

							TypeNameMatcher symbolGenerator = new TypeNameMatcher(parameterNames);
							IVariableDeclaration[] variables = new LocalVariableDeclaration[variableCount];

							// Debug names are looked up only when the assembly manager has symbols
							// turned on; otherwise the null file keeps the generated names for
							// good.
							string symbolFile = null;
							int symbolToken = -1;
							if (this.method.GetMetadataReader().Assembly.AssemblyManager.Symbols)
							{
								symbolFile = this.method.GetMetadataReader().Location;
								symbolToken = this.method.Token;
							}
							// The collection is created before its variables so each declaration
							// can hold it and ask it to load symbol names later.
							LocalVariableCollection collection = new LocalVariableCollection(variables, symbolFile, symbolToken);

							for (int i = 0; i < variables.Length; i++)
							{
								bool pinned = false;
								// Each declaration gets the signature token OR-ed with 0x11000000,
								// the StandAloneSig table byte of a metadata token.
								variables[i] = new LocalVariableDeclaration(collection, token | 0x11000000);
								// Types are read one after another from the same blob, so slot
								// order must follow the signature; ReadType also reports through
								// the ref flag whether the slot is pinned, and generic arguments
								// come from both the declaring type and the method.
								variables[i].VariableType = reader.ReadType(blob, (IGenericArgumentProvider)type, (IGenericArgumentProvider)this.method, ref pinned);
								variables[i].Pinned = pinned;
								// Names are generated in slot order, so with two locals of one
								// type the first gets the plain name and the second the numbered
								// one.
								variables[i].Name = symbolGenerator.CreateSymbol(variables[i].VariableType);
								// The identifier is the slot index, which LoadSymbols matches
								// against the debug names.
								variables[i].Identifier = i;
							}
							reader.ReleaseBlobReader(blob);

							return collection;
						}
						reader.ReleaseBlobReader(blob);
					}
				}

				// Reached with no header, a zero locals token or a zero variable count.
				return LocalVariableCollection.GetEmpty();
			}
		}
		public IExceptionHandlerCollection ExceptionHandlers
		{
			get
			{
				// Exception clauses live in the extra data sections after the code; a header
				// without that data gives the empty collection.
				MethodBody2 header = this.body as MethodBody2;
				if ((header != null) && (header.GetExceptionData() != null))
				{
					IExceptionHandler[] array = null;
					ByteReader reader = new ByteReader(header.GetExceptionData());
					int size = 0;
					byte k;
					// Each pass reads one section header: bit 0x40 of its first byte selects the
					// fat layout, bit 0x01 marks exception clauses and bit 0x80 says another
					// section follows.
					do
					{
						k = reader.ReadByte();
						bool small = ((k & 0x40) == 0);
						int dataSize = 0;
						if (small)
						{
							// A small header holds a one-byte size followed by two bytes that are
							// skipped.
							dataSize = reader.ReadByte();
							reader.Skip(2);
						}
						else
						{
							byte[] data = reader.ReadBytes(3);
							// The 3-byte fat size is assembled little-endian from the bytes just
							// read.
							dataSize = (data[2] << 16) | (data[1] << 8) | data[0];
						}

						// A small section is read as clauses whatever its kind bit; a fat one only
						// when bit 0x01 is set, and otherwise skipped by its size.
						if (small || ((k & 0x01) != 0))
						{
							// The size includes the 4-byte header, which integer division drops: a
							// small size of 28 gives 28/12 = 2 clauses, a fat size of 52 gives
							// 52/24 = 2.
							int count = small ? (dataSize / 12) : (dataSize / 24);
							// Later sections grow the array by copying; size counts the clauses
							// filled so far and is the index of the next one.
							if (array == null)
							{
								array = new IExceptionHandler[count];
							}
							else
							{
								IExceptionHandler[] temp = new IExceptionHandler[size + count];
								Array.Copy(array, temp, size);
								array = temp;
							}

							for (int i = 0; i < count; i++)
							{
								int flags;
								int tryOffset;
								int tryLength;
								int filterOffset;
								int handlerOffset;
								int handlerLength;

								// Small clauses pack offsets into 2 bytes and lengths into 1, fat
								// ones use 4 bytes for every field; the last field lands in
								// filterOffset in both layouts and means a class token or a filter
								// offset depending on the kind.
								if (small)
								{
									flags = reader.ReadInt16();
									tryOffset = reader.ReadInt16();
									tryLength = reader.ReadByte();
									handlerOffset = reader.ReadInt16();
									handlerLength = reader.ReadByte();
									filterOffset = reader.ReadInt32();
								}
								else
								{
									flags = reader.ReadInt32();
									tryOffset = reader.ReadInt32();
									tryLength = reader.ReadInt32();
									handlerOffset = reader.ReadInt32();
									handlerLength = reader.ReadInt32();
									filterOffset = reader.ReadInt32();
								}

								// The low three bits give the clause kind: 0 catch, 1 filter, 2
								// finally, 4 fault; any other value throws and ends the whole
								// read.
								switch (flags & 0x07)
								{
									case 0x00:
									{
										ITypeDeclaration type = this.method.DeclaringType as ITypeDeclaration;
										// For a catch the last field is a type token, resolved
										// against the declaring type and the method so generic
										// parameters can be bound.
										IType exceptionType = this.method.GetMetadataReader().ResolveGenericType(filterOffset, type, this.method);

										ExceptionHandler exception = new ExceptionHandler();
										exception.Type = ExceptionHandlerType.Catch;
										exception.TryOffset = tryOffset;
										exception.TryLength = tryLength;
										exception.HandlerOffset = handlerOffset;
										exception.HandlerLength = handlerLength;
										exception.CatchType = exceptionType;

										array[size++] = exception;
										break;
									}
									case 0x01:
									{
										ExceptionHandler exception = new ExceptionHandler();
										exception.Type = ExceptionHandlerType.Filter;
										exception.TryOffset = tryOffset;
										exception.TryLength = tryLength;
										exception.HandlerOffset = handlerOffset;
										exception.HandlerLength = handlerLength;
										exception.FilterOffset = filterOffset;

										array[size++] = exception;
										break;
									}
									case 0x02:
									{
										ExceptionHandler exception = new ExceptionHandler();
										exception.Type = ExceptionHandlerType.Finally;
										exception.TryOffset = tryOffset;
										exception.TryLength = tryLength;
										exception.HandlerOffset = handlerOffset;
										exception.HandlerLength = handlerLength;

										array[size++] = exception;
										break;
									}
									case 0x04:
									{
										ExceptionHandler exception = new ExceptionHandler();
										exception.Type = ExceptionHandlerType.Fault;
										exception.TryOffset = tryOffset;
										exception.TryLength = tryLength;
										exception.HandlerOffset = handlerOffset;
										exception.HandlerLength = handlerLength;

										array[size++] = exception;
										break;
									}
									default:
										throw new NotSupportedException(ExceptionMessages.InvalidExceptionClause);
								}
							}
						}
						else
						{
							// The size counts the 4-byte section header already read.
							reader.Position = reader.Position + dataSize - 4;
						}
					} while ((k & 0x80) != 0);

					// One entry per clause, in the order the sections and clauses appear.
					return new ExceptionHandlerCollection2(array);
				}
				return ExceptionHandlerCollection2.GetEmpty();
			}
		}
		public IInstructionCollection Instructions
		{
			get
			{
				// A header's code and a bare code array are decoded the same way; a null body
				// gives the empty collection.
				ByteReader instructions = null;

				MethodBody2 header = this.body as MethodBody2;

				if (header != null)
				{
					instructions = new ByteReader(header.Code);
				}
				else if (this.body is byte[])
				{
					instructions = new ByteReader((byte[])this.body);
				}

				if (instructions != null)
				{
					// The capacity is only a guess of one instruction per five bytes; the list
					// grows as needed.
					ArrayList instructionList = new ArrayList(instructions.Length / 5);

					// Instructions are read back to back until the code is used up, each
					// ReadInstruction call leaving the reader at the start of the next one.
					while (instructions.Position < instructions.Length)
					{
						ILInstruction instruction = ReadInstruction(instructions);
						instructionList.Add(instruction);
					}

					IInstruction[] array = new IInstruction[instructionList.Count];
					instructionList.CopyTo(array, 0);

					return new InstructionCollection2(array);
				}
				return InstructionCollection2.GetEmpty();
			}
		}

		/// <summary>
		/// Reads one instruction: its one- or two-byte opcode (two-byte ones as 0xFExx) and its
		/// operand. Branch and switch targets become absolute offsets, ldstr's operand its string,
		/// tokens stay boxed ints until ILInstruction.Value resolves them.
		/// </summary>
		private ILInstruction ReadInstruction(ByteReader reader)
		{
			// The offset is taken before the opcode, so it is the instruction's start, the same
			// scale the branch targets below are given in.
			int offset = reader.Position;
			int code = reader.ReadByte();
			if (code == 0xFE)
			{
				// A leading 0xFE is combined with the next byte, so 0xFE followed by 0x01 becomes
				// 0xFE01.
				code = 0xFE00 | reader.ReadByte();
			}
			object value = null;
			// The opcode is mapped to its operand type, which alone decides how many bytes follow
			// and how they become a value.
			switch ((System.Reflection.Emit.OperandType) StatusCodes.goj(code))
			{
				case System.Reflection.Emit.OperandType.InlineNone:
					break;
				case System.Reflection.Emit.OperandType.ShortInlineBrTarget:
					int shortTarget = reader.ReadSByte();
					// Branch offsets count from the end of the instruction, where the reader now
					// stands: a short branch at offset 10 with operand 5 ends at 12 and targets
					// 17.
					value = shortTarget + reader.Position;
					break;
				case System.Reflection.Emit.OperandType.InlineBrTarget:
					int target = reader.ReadInt32();
					value = target + reader.Position;
					break;
				case System.Reflection.Emit.OperandType.ShortInlineI:
					value = reader.ReadSByte();
					break;
				case System.Reflection.Emit.OperandType.ShortInlineVar:
					// Variable indexes are widened to int so the short and long forms give the
					// same boxed type.
					value = (int) reader.ReadByte();
					break;
				case System.Reflection.Emit.OperandType.InlineVar:
					value = (int) reader.ReadUInt16();
					break;
				case System.Reflection.Emit.OperandType.InlineI8:
					value = reader.ReadInt64();
					break;
				case System.Reflection.Emit.OperandType.ShortInlineR:
					value = reader.ReadSingle();
					break;
				case System.Reflection.Emit.OperandType.InlineR:
					value = reader.ReadDouble();
					break;
				case System.Reflection.Emit.OperandType.InlineString:
					// Only the low 24 bits of the token are kept, dropping the table byte, and
					// passed to the metadata reader's string lookup.
					value = this.method.GetMetadataReader().ReadString(reader.ReadInt32() & 0xFFFFFF);
					break;
				case System.Reflection.Emit.OperandType.InlineSwitch:
					// The operand is a count followed by that many 4-byte offsets.
					int[] targets = new int[reader.ReadInt32()];
					for (int i = 0; i < targets.Length; i++)
					{
						targets[i] = reader.ReadInt32();
					}
					// The targets count from the instruction after the jump table.
					for (int i = 0; i < targets.Length; i++)
					{
						// A switch at offset 0 with two targets takes 1 + 4 + 8 = 13 bytes, so a
						// stored offset of 0 becomes 13.
						targets[i] += reader.Position;
					}
					value = targets;
					break;
				default:
					// InlineI and the tokens.
					value = reader.ReadInt32();
					break;
			}
			return new ILInstruction(this.method, offset, code, value);
		}

		/// <summary>
		/// A local variable slot built from the signature; it holds its collection only until the
		/// first Name read, which triggers the symbol load.
		/// </summary>
		private sealed class LocalVariableDeclaration : IVariableDeclaration, IDynamicVariableDeclaration
		{
			/// <summary>
			/// Set to null after the first Name read, so each declaration asks the collection at
			/// most once.
			/// </summary>
			private LocalVariableCollection parent;
			private int identifier;
			private string name;
			private IType variableType;

			/// <summary>
			/// True when the name came from debug symbols rather than being generated.
			/// </summary>
			private bool symbol;
			private bool pinned;

			private int token;
			private bool dynamic;

			public LocalVariableDeclaration(LocalVariableCollection parent, int token)
			{
				this.parent = parent;
				this.token = token;
			}

			public IVariableDeclaration Resolve()
			{
				return this;
			}

			public int Token
			{
				get { return this.token; }
			}
			public bool Pinned
			{
				get { return this.pinned; }
				set { this.pinned = value; }
			}

			public string Name
			{
				get
				{
					// The first read asks the collection to load symbol names, which may overwrite
					// this.name through the setter before it is returned.
					if (this.parent != null)
					{
						this.parent.LoadSymbols();
						this.parent = null;
					}

					return this.name;
				}
				set
				{
					this.name = value;
				}
			}
			public int Identifier
			{
				get { return this.identifier; }
				set { this.identifier = value; }
			}
			public IType VariableType
			{
				get { return this.variableType; }
				set { this.variableType = value; }
			}

			public bool Symbol
			{
				get { return this.symbol; }
				set { this.symbol = value; }
			}

			public bool Dynamic
			{
				get { return this.dynamic; }
				set { this.dynamic = value; }
			}

			public bool IntroducedViaAnonymousMethod
			{
				get { return false; }
				set { throw new Exception(""); }
			}

			/// <summary>
			/// Two declarations are equal when slot, name, type and pin flag match; reading Name
			/// here can trigger the symbol load on either side.
			/// </summary>
			public override bool Equals(object obj)
			{
				if (this == obj) return true;

				IVariableDeclaration var = obj as IVariableDeclaration;
				if (var != null)
				{
					if (object.ReferenceEquals(this, var)) return true;

					if (!(this.Identifier.Equals(var.Identifier))) return false;
					if (!(this.Name.Equals(var.Name))) return false;
					if (!(this.VariableType.Equals(var.VariableType))) return false;
					if (!(this.Pinned.Equals(var.Pinned))) return false;
					return true;
				}
				return false;
			}
			/// <summary>
			/// Hashing by name fits Equals, since equal declarations share a name.
			/// </summary>
			public override int GetHashCode()
			{
				return this.Name.GetHashCode();
			}
			/// <summary>
			/// Writes the type, a space, a slot label built from the identifier and a resource
			/// string, then the name.
			/// </summary>
			public override string ToString()
			{
				using (StringWriter writer = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
				{
					writer.Write(this.VariableType.ToString());
					writer.Write(' ');
					writer.Write(MetadataProvider.LocalPrefix + this.Identifier.ToString() + Resources2.StringTable.GetString(1313));
					writer.Write(this.Name);
					return writer.ToString();
				}
			}
		}

		private sealed partial class LocalVariableCollection : IVariableDeclarationCollection
		{
			/// <summary>
			/// The shared empty collection has no variables and no symbol file; the members below
			/// treat a null array as empty.
			/// </summary>
			private static readonly IVariableDeclarationCollection empty = new LocalVariableCollection(null, null, -1);

			private IVariableDeclaration[] variables;
			private int symbolToken;
			private string symbolFile;

			/// <summary>
			/// file and token are where LoadSymbols looks up debug names; a null file means none
			/// will be looked up.
			/// </summary>
			public LocalVariableCollection(IVariableDeclaration[] variables, string file, int token)
			{
				this.variables = variables;
				this.symbolToken = token;
				this.symbolFile = file;
			}

			public IEnumerator GetEnumerator()
			{
				if (this.variables == null) return EmptyEnumerator.GetInstance();
				return this.variables.GetEnumerator();
			}

			public int Count
			{
				get
				{
					if (this.variables == null) return 0;
					return this.variables.Length;
				}
			}
			/// <summary>
			/// The collection cannot be changed after it is built: every mutator throws.
			/// </summary>
			public void Clear()
			{
				throw new NotSupportedException();
			}
			public void Add(IVariableDeclaration value)
			{
				throw new NotSupportedException();
			}
			public void Insert(int index, IVariableDeclaration value)
			{
				throw new NotSupportedException();
			}
			public void AddRange(ICollection collection)
			{
				throw new NotSupportedException();
			}
			public void Remove(IVariableDeclaration value)
			{
				throw new NotSupportedException();
			}
			public void RemoveAt(int index)
			{
				throw new NotSupportedException();
			}
			public bool Contains(IVariableDeclaration value)
			{
				if (this.variables == null) return false;
				return Array.IndexOf(this.variables, value, 0, this.variables.Length) != -1;
			}
			public int IndexOf(IVariableDeclaration value)
			{
				if (this.variables == null) return -1;
				return Array.IndexOf(this.variables, value, 0, this.variables.Length);
			}
			public IVariableDeclaration this[int index]
			{
				get
				{
					return this.variables[index];
				}
				set
				{
					throw new NotSupportedException();
				}
			}

			public bool IsSynchronized
			{
				get { if (this.variables != null) return this.variables.IsSynchronized; return false; }
			}
			public object SyncRoot
			{
				get { if (this.variables != null) return this.variables.SyncRoot; return null; }
			}
			public void CopyTo(Array array, int index)
			{
				if (this.variables != null) this.variables.CopyTo(array, index);
			}

			public static IVariableDeclarationCollection GetEmpty()
			{
				return LocalVariableCollection.empty;
			}

			/// <summary>
			/// Replaces the generated names with those of the module's debug symbols, once. Without
			/// a symbol file, or without names for the method, the generated names stay.
			/// </summary>
			internal void LoadSymbols()
			{
				// Clearing symbolFile before checking the result makes the lookup run once per
				// collection, even when it finds nothing.
				if (this.symbolFile != null)
				{
					IDictionary names = SymbolReader.GetLocalNames(this.symbolFile, this.symbolToken);
					this.symbolFile = null;
					if (names != null)
					{
						for (int i = 0; i < this.variables.Length; i++)
						{
							// The names are keyed by slot index; slots without an entry keep their
							// generated name.
							if (names.Contains(i))
							{
								// Going through the setter does not trigger another load, and the
								// Symbol flag records that the name came from debug data.
								this.variables[i].Name = (string) names[i];
								((LocalVariableDeclaration) this.variables[i]).Symbol = true;
							}
						}
					}
				}
			}
		}

		private sealed partial class TypeNameMatcher
		{
			/// <summary>
			/// Names never given out as they stand: a type whose base name is one of these gets a
			/// numbered name, starting at 2.
			/// </summary>
			private static readonly string[] symbols =
			{	
				Resources2.StringTable.GetString(28404),
				Resources2.StringTable.GetString(28431),
				Resources2.StringTable.GetString(30595),
				Resources2.StringTable.GetString(30223),
				Resources2.StringTable.GetString(30412),
				Resources2.StringTable.GetString(30250),
				Resources2.StringTable.GetString(29392),
				Resources2.StringTable.GetString(28946),
				Resources2.StringTable.GetString(28489),
				Resources2.StringTable.GetString(30403),
				Resources2.StringTable.GetString(30218),
				Resources2.StringTable.GetString(3751),
				Resources2.StringTable.GetString(21607),
				Resources2.StringTable.GetString(30439),
				Resources2.StringTable.GetString(29314),
				Resources2.StringTable.GetString(30376),
				Resources2.StringTable.GetString(53055),
				Resources2.StringTable.GetString(30358),
				Resources2.StringTable.GetString(30000),
				Resources2.StringTable.GetString(30556),
				Resources2.StringTable.GetString(28242),
				Resources2.StringTable.GetString(30385),
				Resources2.StringTable.GetString(29182),
				Resources2.StringTable.GetString(29319)
			};
			/// <summary>
			/// Every name already used in the method, seeded with the parameter names and checked
			/// for clashes.
			/// </summary>
			private ArrayList names = new ArrayList();
			/// <summary>
			/// The last number used for each base name, so numbering resumes instead of starting
			/// over.
			/// </summary>
			private Hashtable name2Count = new Hashtable();

			public TypeNameMatcher(string[] names)
			{
				this.names.AddRange(names);
			}

			/// <summary>
			/// A name for a local of this type: the type's name with a lower-case first letter,
			/// "Array" added for arrays, and a number added where the name is already taken or is
			/// one of the fixed names. For example, two Exception locals give "exception" and
			/// "exception2".
			/// </summary>
			public string CreateSymbol(IType type)
			{
				string baseName = "local";
				IType elementType = type;
				// References and pointers are stripped first, so a ref int and an int* are named
				// like an int.
				while (elementType is IReferenceType || elementType is IPointerType)
				{
					elementType = (elementType is IReferenceType) ? ((IReferenceType) elementType).ElementType : ((IPointerType) elementType).ElementType;
				}
				IArrayType arrayType = elementType as IArrayType;
				string suffix = (arrayType != null) ? "Array" : string.Empty;
				// Only one array level is unwrapped: for int[][] the element is still an array,
				// which has no name, so the base name falls back to "local" without the suffix.
				if (arrayType != null)
				{
					elementType = arrayType.ElementType;
				}
				string name = (elementType is ITypeReference) ? ((ITypeReference) elementType).Name : (elementType is IGenericParameter) ? ((IGenericParameter) elementType).Name : null;
				if (name != null && name.Length != 0)
				{
					baseName = char.ToLower(name[0], CultureInfo.InvariantCulture) + name.Substring(1) + suffix;
				}
				// Counting resumes from the stored number: a third Exception local starts at 1,
				// finds "exception" taken, steps to 2 and gets "exception3".
				int count = (this.name2Count[baseName] == null) ? 0 : (int) this.name2Count[baseName];
				string symbol = baseName;
				while (this.names.Contains(symbol) || Array.IndexOf(symbols, symbol) != -1)
				{
					count++;
					// The count is kept one below the suffix, so the first clash gives 2 and never
					// 1.
					symbol = baseName + (count + 1).ToString(CultureInfo.InvariantCulture);
				}
				this.name2Count[baseName] = count;
				this.names.Add(symbol);
				return symbol;
			}

			private static bool HasTypeCode(IType type, string _namespace, string name)
			{
				ITypeReference reference = type as ITypeReference;
				if (reference != null)
					return ((reference.Namespace == _namespace) && (reference.Name == name));

				return false;
			}
		}

		/// <summary>
		/// A read-only list of parsed clauses; the shared empty instance wraps null, which every
		/// member treats as no handlers.
		/// </summary>
		private sealed class ExceptionHandlerCollection2 : IExceptionHandlerCollection
		{
			private static readonly IExceptionHandlerCollection empty = new ExceptionHandlerCollection2(null);

			private IExceptionHandler[] handlers;

			public ExceptionHandlerCollection2(IExceptionHandler[] handlers)
			{
				this.handlers = handlers;
			}

			public IEnumerator GetEnumerator()
			{
				if (this.handlers == null) return EmptyEnumerator.GetInstance();
				return this.handlers.GetEnumerator();
			}

			public int Count
			{
				get
				{
					if (this.handlers == null) return 0;
					return this.handlers.Length;
				}
			}
			/// <summary>
			/// The list is fixed once parsed, so this and the other mutators throw.
			/// </summary>
			public void Clear()
			{
				throw new NotSupportedException();
			}
			public void Add(IExceptionHandler value)
			{
				throw new NotSupportedException();
			}
			public void Insert(int index, IExceptionHandler value)
			{
				throw new NotSupportedException();
			}
			public void AddRange(ICollection collection)
			{
				throw new NotSupportedException();
			}
			public void Remove(IExceptionHandler value)
			{
				throw new NotSupportedException();
			}
			public void RemoveAt(int index)
			{
				throw new NotSupportedException();
			}
			public bool Contains(IExceptionHandler value)
			{
				if (this.handlers == null) return false;
				return Array.IndexOf(this.handlers, value, 0, this.handlers.Length) != -1;
			}
			public int IndexOf(IExceptionHandler value)
			{
				if (this.handlers == null) return -1;
				return Array.IndexOf(this.handlers, value, 0, this.handlers.Length);
			}
			public IExceptionHandler this[int index]
			{
				get
				{
					return this.handlers[index];
				}
				set
				{
					throw new NotSupportedException();
				}
			}

			public bool IsSynchronized
			{
				get { if (this.handlers != null) return this.handlers.IsSynchronized; return false; }
			}
			public object SyncRoot
			{
				get { if (this.handlers != null) return this.handlers.SyncRoot; return null; }
			}
			public void CopyTo(Array array, int index)
			{
				if (this.handlers != null) this.handlers.CopyTo(array, index);
			}

			/// <summary>
			/// Returns the one shared empty instance rather than a new one each time.
			/// </summary>
			public static IExceptionHandlerCollection GetEmpty()
			{
				return ExceptionHandlerCollection2.empty;
			}
		}

		/// <summary>
		/// The same read-only shape for decoded instructions; the empty instance wraps null.
		/// </summary>
		private sealed class InstructionCollection2 : IInstructionCollection
		{
			private static readonly IInstructionCollection empty = new InstructionCollection2(null);

			private IInstruction[] instructions;

			public InstructionCollection2(IInstruction[] instructions)
			{
				this.instructions = instructions;
			}

			public IEnumerator GetEnumerator()
			{
				if (this.instructions == null) return EmptyEnumerator.GetInstance();
				return this.instructions.GetEnumerator();
			}

			public int Count
			{
				get
				{
					if (this.instructions == null) return 0;
					return this.instructions.Length;
				}
			}
			/// <summary>
			/// The list is fixed once decoded, so this and the other mutators throw.
			/// </summary>
			public void Clear()
			{
				throw new NotSupportedException();
			}
			public void Add(IInstruction value)
			{
				throw new NotSupportedException();
			}
			public void Insert(int index, IInstruction value)
			{
				throw new NotSupportedException();
			}
			public void AddRange(ICollection collection)
			{
				throw new NotSupportedException();
			}
			public void Remove(IInstruction value)
			{
				throw new NotSupportedException();
			}
			public void RemoveAt(int index)
			{
				throw new NotSupportedException();
			}
			public bool Contains(IInstruction value)
			{
				if (this.instructions == null) return false;
				return Array.IndexOf(this.instructions, value, 0, this.instructions.Length) != -1;
			}
			public int IndexOf(IInstruction value)
			{
				if (this.instructions == null) return -1;
				return Array.IndexOf(this.instructions, value, 0, this.instructions.Length);
			}
			public IInstruction this[int index]
			{
				get
				{
					return this.instructions[index];
				}
				set
				{
					throw new NotSupportedException();
				}
			}

			public bool IsSynchronized
			{
				get { if (this.instructions != null) return this.instructions.IsSynchronized; return false; }
			}
			public object SyncRoot
			{
				get { if (this.instructions != null) return this.instructions.SyncRoot; return null; }
			}
			public void CopyTo(Array array, int index)
			{
				if (this.instructions != null) this.instructions.CopyTo(array, index);
			}

			/// <summary>
			/// Returns the one shared empty instance rather than a new one each time.
			/// </summary>
			public static IInstructionCollection GetEmpty()
			{
				return InstructionCollection2.empty;
			}
		}
	}
}
