/*
 * Builds the metadata rows for fields, methods, parameters and generic parameters, and turns the
 * attributes that metadata stores as flags or as rows of their own into those flags and rows. It
 * also encodes type, method, property, local and constant signatures and custom attribute blobs,
 * then serializes the rows of tables 16 to 44 at the column widths the index sizes allow. The
 * builders share several pieces of state. Rows are appended to tableRows, while rowCounts and
 * validTables grow along with them, and strings are deduplicated into stringHeap through
 * stringOffsets. Tokens are the table number shifted left by 24 and ORed with a 1-based row, so a
 * row's token is known before fte appends it. fsw has to agree with the writers column for column,
 * and fvv has to be called in method order with one running parameter count.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using Reflector.CodeModel;
using ElementType = Reflector.CodeModel.Assembly.ElementType;

namespace App.Metadata
{
	/// <summary>
	/// The row and signature half of AssemblyImageWriter: heaps, rows of the member tables,
	/// signature and attribute blobs, and the writers of the tables from 16 on.
	/// </summary>
	internal sealed partial class AssemblyImageWriter
	{
		#region Heaps and rows

		public ResourceBuffer GetMethodBodies()
		{
			return methodBodies;
		}

		public ResourceBuffer GetManagedResources()
		{
			return resourceData;
		}

		public int GetEntryPointToken()
		{
			return entryPointToken;
		}

		/// <summary>
		/// fta, ftb and ftd each hand back one heap buffer as the field holds it.
		/// </summary>
		private ResourceBuffer fta()
		{
			return stringHeap;
		}

		private ResourceBuffer ftb()
		{
			return userStringHeap;
		}

		private ResourceBuffer ftd()
		{
			return guidHeap;
		}

		/// <summary>
		/// Each string is stored once, in UTF-8 with a terminating zero; null and the empty
		/// string give index 0.
		/// </summary>
		private int ftl(string value)
		{
			if (value == null || value.Length == 0)
			{
				return 0;
			}

			// A null lookup means the string hasn't been written yet; any later request for an
			// equal string returns the offset stored the first time.
			object offset = stringOffsets[value];

			if (offset == null)
			{
				// The offset is the heap position before the bytes go in. At position 10, "Foo"
				// gets 10, and the heap then stands at 14: three bytes plus the terminating zero.
				offset = stringHeap.Position;
				stringOffsets.Add(value, offset);
				stringHeap.WriteBytes(Encoding.UTF8.GetBytes(value));
				stringHeap.WriteByte(0);
			}

			return (int) offset;
		}

		/// <summary>
		/// Adds a row to a table and returns its 0-based index.
		/// </summary>
		private int fte(int table, object row)
		{
			// The table's bit in validTables is what fsw tests to count the tables present, so
			// every table that gets a row is marked here.
			validTables |= 1UL << table;
			rowCounts[table]++;
			// ArrayList.Add returns the 0-based index, so callers add 1 to form a token. The first
			// row of table 8 is index 0 and token 0x08000001.
			return tableRows[table].Add(row);
		}

		/// <summary>
		/// Pads a heap with zeros to a multiple of 4 bytes.
		/// </summary>
		private void fsu(ResourceBuffer heap)
		{
			// A heap of length 10 gets two zero bytes and ends at 12; a length that is already a
			// multiple of 4 gets none.
			while (heap.Length%4 != 0)
			{
				heap.WriteByte(0);
			}
		}

		private int fsv(int offset)
		{
			// Rounds up to the next multiple of 4: 5 gives 8, and 8 stays 8.
			return (offset + 3) & ~3;
		}

		/// <summary>
		/// The byte size of the tables stream as Write puts it: its 24-byte header, a row count
		/// for each table present, and the rows.
		/// </summary>
		private int fsw()
		{
			// Starts from the fixed 24-byte stream header, before any row counts.
			int size = 24;
			int s = GetStringIndexSize(), g = GetGuidIndexSize(), b = GetBlobIndexSize();

			// One 4-byte row count goes in for each set bit of validTables, so three tables
			// present add 12.
			for (int table = 0; table < tableRows.Length; table++)
			{
				if (((validTables >> table) & 1) != 0)
				{
					size += 4;
				}
			}

			// Each term is the table's row width times its row count, and each width must list the
			// same columns its writer emits. Table 16, for instance, is a 4-byte offset plus a
			// Field index, just as fxc writes them. If a width disagrees, this size no longer
			// matches the bytes written.
			size += GetTableSize(0, 2 + s + g*3);
			size += GetTableSize(1, GetCodedIndexSize(68) + s + s);
			size += GetTableSize(2, 4 + s + s + GetCodedIndexSize(64) + GetTableIndexSize(4) + GetTableIndexSize(6));
			size += GetTableSize(4, 2 + s + b);
			size += GetTableSize(6, 8 + s + b + GetTableIndexSize(8));
			size += GetTableSize(8, 4 + s);
			size += GetTableSize(9, GetTableIndexSize(2) + GetCodedIndexSize(64));
			size += GetTableSize(10, GetCodedIndexSize(71) + s + b);
			size += GetTableSize(11, 2 + GetCodedIndexSize(65) + b);
			size += GetTableSize(12, GetCodedIndexSize(81) + GetCodedIndexSize(66) + b);
			size += GetTableSize(13, GetCodedIndexSize(69) + b);
			size += GetTableSize(15, 6 + GetTableIndexSize(2));
			size += GetTableSize(16, 4 + GetTableIndexSize(4));
			size += GetTableSize(17, b);
			size += GetTableSize(18, GetTableIndexSize(2) + GetTableIndexSize(20));
			size += GetTableSize(20, 2 + s + GetCodedIndexSize(64));
			size += GetTableSize(21, GetTableIndexSize(2) + GetTableIndexSize(23));
			size += GetTableSize(23, 2 + s + b);
			size += GetTableSize(24, 2 + GetTableIndexSize(6) + GetCodedIndexSize(67));
			size += GetTableSize(25, GetTableIndexSize(2) + GetCodedIndexSize(72)*2);
			size += GetTableSize(26, s);
			size += GetTableSize(27, b);
			size += GetTableSize(28, 2 + GetCodedIndexSize(73) + s + GetTableIndexSize(26));
			size += GetTableSize(29, 4 + GetTableIndexSize(4));
			size += GetTableSize(32, 16 + b + s + s);
			size += GetTableSize(35, 12 + b + s + s + b);
			size += GetTableSize(38, 4 + s + b);
			size += GetTableSize(39, 8 + s + s + GetCodedIndexSize(80));
			size += GetTableSize(40, 8 + s + GetCodedIndexSize(80));
			size += GetTableSize(41, GetTableIndexSize(2)*2);
			size += GetTableSize(42, 4 + GetCodedIndexSize(82) + s);
			size += GetTableSize(43, GetCodedIndexSize(72) + b);
			size += GetTableSize(44, GetTableIndexSize(42) + GetCodedIndexSize(64));
			return size;
		}

		private void fvg(int index, ResourceBuffer buffer)
		{
			// The width of a GUID index is held in guidIndexSize and is either 2 or 4 bytes here.
			if (guidIndexSize == 2)
			{
				buffer.WriteUInt16((ushort) index);
			}
			else
			{
				buffer.WriteInt32(index);
			}
		}

		/// <summary>
		/// The row of a token as an index into its table.
		/// </summary>
		private void fvi(int token, ResourceBuffer buffer)
		{
			// The table is the token's top byte. A 2-byte index keeps the low 16 bits of the token
			// and a 4-byte one the low 24, so token 0x04000005 writes 5 either way.
			if (GetTableIndexSize(token >> 24) == 2)
			{
				buffer.WriteUInt16((ushort) token);
			}
			else
			{
				buffer.WriteInt32(token & 16777215);
			}
		}

		/// <summary>
		/// A token as a coded index: its row shifted past the tag bits, and the position of its
		/// table in the coded index's list as the tag. A null token gives 0.
		/// </summary>
		private void fvj(int token, int codedIndex, ResourceBuffer buffer)
		{
			int value = 0;

			// A token of 0 means "no row" and is written as a coded value of 0.
			if (token != 0)
			{
				int[] tables = CodedIndexHelper.GetCodedIndexTables(codedIndex);
				// The row is shifted left past the tag bits and the table's position in the coded
				// index's list fills them. With 2 tag bits, row 5 of the list's second table gives
				// (5 << 2) | 1 = 21.
				value = ((token & 16777215) << CodedIndexHelper.GetCodedIndexBits(tables.Length)) | Array.IndexOf(tables, token >> 24);
			}

			// The width of the coded index comes from GetCodedIndexSize for this coded index, not
			// from the single table of the token.
			if (GetCodedIndexSize(codedIndex) == 2)
			{
				buffer.WriteUInt16((ushort) value);
			}
			else
			{
				buffer.WriteInt32(value);
			}
		}

		/// <summary>
		/// A generic parameter row of a type or method, and a constraint row for each type
		/// constraint; the class, struct and new() constraints are flags.
		/// </summary>
		private void fux(IGenericParameter parameter, int owner)
		{
			GenericParamRow row = new GenericParamRow();
			row.Number = (ushort) parameter.Position;
			// Variance fills the low flag bits; the three flag-type constraints below OR their own
			// bits on top of it.
			row.Flags = (int) parameter.Variance;
			row.Owner = owner;
			row.Name = ftl(parameter.Name);
			// Type constraints are held back because their rows need this parameter's own row
			// index, and fte only gives that once the row is added.
			ArrayList constraints = new ArrayList();

			foreach (IType constraint in parameter.Constraints)
			{
				if (constraint is IReferenceTypeConstraint)
				{
					row.Flags |= 4;
				}
				else if (constraint is IValueTypeConstraint)
				{
					row.Flags |= 8;
				}
				else if (constraint is IDefaultConstructorConstraint)
				{
					row.Flags |= 16;
				}
				else
				{
					constraints.Add(constraint);
				}
			}

			int index = fte(42, row);

			foreach (IType constraint in constraints)
			{
				GenericParamConstraintRow constraintRow = new GenericParamConstraintRow();
				// 704643072 is 42 << 24, so this is the token of the GenericParam row just added.
				// Index 0 becomes row 1.
				constraintRow.Owner = 704643072 | (index + 1);
				constraintRow.Constraint = GetTypeToken(constraint);
				fte(44, constraintRow);
			}
		}

		/// <summary>
		/// A field row, with its constant, its layout row and the flags that the NonSerialized
		/// and MarshalAs attributes stand for.
		/// </summary>
		private void fvu(IFieldDeclaration field)
		{
			// The token was assigned before this row exists, and the Constant and FieldLayout rows
			// added below point at it. For that to hold, field rows must be added in the order
			// their tokens were given.
			int token = (int) fieldTokens[field];
			FieldRow row = new FieldRow();
			row.Name = ftl(field.Name);
			row.Signature = AddBlob(GetFieldSignature(field));
			// The field's visibility fills the low three bits; each property checked below ORs its
			// own bit on top.
			row.Flags = (ushort) ((int) field.Visibility & 7);

			if (field.Static)
			{
				row.Flags |= 16;
			}

			if (field.ReadOnly)
			{
				row.Flags |= 32;
			}

			if (field.Literal)
			{
				row.Flags |= 64;
			}

			if (field.SpecialName)
			{
				row.Flags |= 512;
			}

			if (field.RuntimeSpecialName)
			{
				row.Flags |= 1024;
			}

			// An initializer sets the default flag and also adds a Constant row owned by this
			// field's token.
			if (field.Initializer != null)
			{
				row.Flags |= 32768;
				AddConstant(field.Initializer, token);
			}

			foreach (ICustomAttribute attribute in field.Attributes)
			{
				IType attributeType = attribute.Constructor.DeclaringType;

				if (IsType(attributeType, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(56864)))
				{
					row.Flags |= 128;
				}

				if (IsType(attributeType, Resources2.StringTable.adu(9771), Resources2.StringTable.adu(34244)))
				{
					row.Flags |= 4096;
				}

				if (IsType(attributeType, Resources2.StringTable.adu(9771), Resources2.StringTable.adu(56835)))
				{
					FieldLayoutRow layoutRow = new FieldLayoutRow();
					layoutRow.Field = token;
					// The first argument must be a literal. Convert.ToInt32 turns any numeric
					// literal, such as a long 8, into the int offset.
					layoutRow.Offset = Convert.ToInt32(((ILiteralExpression) attribute.Arguments[0]).Value, CultureInfo.InvariantCulture);
					fte(16, layoutRow);
				}
			}

			// The field row is appended last; each table keeps its own list, so the rows added
			// above don't shift its position.
			fte(4, row);
		}

		/// <summary>
		/// A method row with its generic parameters. The parameter list starts after the Param
		/// rows of the methods before; BuildCustomAttributesAndMethodBodies adds a row for a
		/// return value with attributes and for each named parameter.
		/// </summary>
		private void fvv(IMethodDeclaration method, ref int parameterCount)
		{
			int token = (int) methodTokens[method];
			MethodRow row = new MethodRow();
			// Rva is left at -1 in the row built here.
			row.Rva = -1;
			row.Name = ftl(method.Name);
			row.Signature = AddBlob(fuj(method));
			// 134217728 is 8 << 24, a Param token. It is taken before the counting below, so it
			// names this method's first Param row. With 3 rows before, ParamList is row 4, and a
			// method with return attributes and two named parameters leaves parameterCount at 6
			// for the next call.
			row.ParamList = 134217728 | (parameterCount + 1);
			row.Flags = (ushort) ((int) method.Visibility & 7);

			// This count has to match the Param rows that are actually added later; otherwise
			// every following method's ParamList points at the wrong rows.
			if (method.ReturnType.Attributes.Count > 0)
			{
				parameterCount++;
			}

			foreach (IParameterDeclaration parameter in method.Parameters)
			{
				// Unnamed parameters get no Param row here, so they don't advance the count.
				if (parameter.Name != null && parameter.Name.Length != 0)
				{
					parameterCount++;
				}
			}

			if (method.Static)
			{
				row.Flags |= 16;
			}

			if (method.Final)
			{
				row.Flags |= 32;
			}

			if (method.Virtual)
			{
				row.Flags |= 64;
			}

			if (method.HideBySignature)
			{
				row.Flags |= 128;
			}

			if (method.NewSlot)
			{
				row.Flags |= 256;
			}

			if (method.Abstract)
			{
				row.Flags |= 1024;
			}

			if (method.SpecialName)
			{
				row.Flags |= 2048;
			}

			if (method.RuntimeSpecialName)
			{
				row.Flags |= 4096;
			}

			foreach (ICustomAttribute attribute in method.Attributes)
			{
				IType attributeType = attribute.Constructor.DeclaringType;

				if (IsType(attributeType, Resources2.StringTable.adu(9771), Resources2.StringTable.adu(9812)))
				{
					row.Flags |= 8192;
					// The named argument is read as a bool. An explicit false leaves impl flag 128
					// off, while an absent argument or true turns it on.
					ILiteralExpression preserveSig = fvc(attribute.Arguments, Resources2.StringTable.adu(31989)) as ILiteralExpression;

					if (preserveSig == null || (bool) preserveSig.Value)
					{
						row.ImplFlags |= 128;
					}
				}

				if (IsType(attributeType, Resources2.StringTable.adu(9771), Resources2.StringTable.adu(34622)))
				{
					row.ImplFlags |= 128;
				}

				// Only a literal first argument is used, and its number is ORed into ImplFlags
				// unchanged.
				if (IsType(attributeType, Resources2.StringTable.adu(25276), Resources2.StringTable.adu(31930)) && attribute.Arguments.Count > 0 && attribute.Arguments[0] is ILiteralExpression)
				{
					row.ImplFlags |= (ushort) Convert.ToInt32(((ILiteralExpression) attribute.Arguments[0]).Value, CultureInfo.InvariantCulture);
				}

				// A declarative security attribute, as fvr detects it, marks the method with flag
				// 16384.
				if (fvr(attribute))
				{
					row.Flags |= 16384;
				}
			}

			// The method row goes in before its generic parameters. Those rows only carry the
			// method's token as owner, so the order in table 42 follows the order of the calls.
			fte(6, row);

			foreach (IGenericParameter parameter in method.GenericArguments)
			{
				fux(parameter, token);
			}
		}

		/// <summary>
		/// A Param row for a parameter, or for the return value at sequence 0, with the flags
		/// and the constant that its In, Out, Optional, DefaultParameterValue and MarshalAs
		/// attributes stand for.
		/// </summary>
		private void fvw(object target, ushort sequence)
		{
			ParamRow row = new ParamRow();
			row.Sequence = sequence;
			IParameterDeclaration parameter = target as IParameterDeclaration;
			// The return value has no declaration, so its Name is index 0.
			row.Name = (parameter != null) ? ftl(parameter.Name) : 0;
			// The token is the row this call will append to table 8: Count + 1 before fte, because
			// rows number from 1.
			int token = 134217728 | (tableRows[8].Count + 1);

			// The target must implement ICustomAttributeProvider; the cast throws otherwise.
			foreach (ICustomAttribute attribute in ((ICustomAttributeProvider) target).Attributes)
			{
				IType attributeType = attribute.Constructor.DeclaringType;

				if (IsType(attributeType, Resources2.StringTable.adu(9771), Resources2.StringTable.adu(31195)))
				{
					row.Flags |= 1;
				}
				else if (IsType(attributeType, Resources2.StringTable.adu(9771), Resources2.StringTable.adu(29069)))
				{
					row.Flags |= 2;
				}
				else if (IsType(attributeType, Resources2.StringTable.adu(9771), Resources2.StringTable.adu(31170)))
				{
					row.Flags |= 16;
				}
				else if (IsType(attributeType, Resources2.StringTable.adu(9771), Resources2.StringTable.adu(29114)))
				{
					row.Flags |= 4096;
					// The Constant row takes the token worked out above. No Param row may be added
					// between here and the fte below, or that token would name another row.
					AddConstant(attribute.Arguments[0], token);
				}
				else if (IsType(attributeType, Resources2.StringTable.adu(9771), Resources2.StringTable.adu(34244)))
				{
					row.Flags |= 8192;
				}
			}

			fte(8, row);
		}

		#endregion

		#region Attributes

		/// <summary>
		/// The value of a named argument, or null when the attribute doesn't name it.
		/// </summary>
		private IExpression fvc(IExpressionCollection arguments, string name)
		{
			// Positional arguments aren't member initializers and are passed over. The first named
			// argument with a matching name wins.
			foreach (IExpression argument in arguments)
			{
				IMemberInitializerExpression initializer = argument as IMemberInitializerExpression;

				if (initializer != null && initializer.Member.Name == name)
				{
					return initializer.Value;
				}
			}

			return null;
		}

		/// <summary>
		/// Attributes that metadata keeps as flags or rows of their own rather than as custom
		/// attributes: layout, field offset, serialization, COM import and signature preservation,
		/// the parameter attributes and the assembly's version, algorithm and flags.
		/// </summary>
		private bool fvq(ICustomAttribute attribute)
		{
			IType type = attribute.Constructor.DeclaringType;
			// The three namespace strings are fetched once and paired with type names below;
			// thirteen pairs are tested, and any one match gives true.
			string interop = Resources2.StringTable.adu(9771);
			string system = Resources2.StringTable.adu(16598);
			string reflection = Resources2.StringTable.adu(30767);
			return IsType(type, interop, Resources2.StringTable.adu(31799)) || IsType(type, interop, Resources2.StringTable.adu(56835)) ||
			       IsType(type, interop, Resources2.StringTable.adu(31774)) || IsType(type, interop, Resources2.StringTable.adu(34622)) ||
			       IsType(type, interop, Resources2.StringTable.adu(31195)) || IsType(type, interop, Resources2.StringTable.adu(29069)) ||
			       IsType(type, interop, Resources2.StringTable.adu(31170)) || IsType(type, interop, Resources2.StringTable.adu(29114)) ||
			       IsType(type, system, Resources2.StringTable.adu(33872)) || IsType(type, system, Resources2.StringTable.adu(56864)) ||
			       IsType(type, reflection, Resources2.StringTable.adu(34684)) || IsType(type, reflection, Resources2.StringTable.adu(58084)) ||
			       IsType(type, reflection, Resources2.StringTable.adu(58125));
		}

		/// <summary>
		/// A declarative security attribute: its constructor takes the security action.
		/// </summary>
		private bool fvr(ICustomAttribute attribute)
		{
			// Only the first constructor parameter's type is tested, and a parameterless
			// constructor gives false.
			IParameterDeclarationCollection parameters = attribute.Constructor.Parameters;
			return parameters.Count > 0 && IsType(parameters[0].ParameterType, Resources2.StringTable.adu(56897), Resources2.StringTable.adu(60628));
		}

		/// <summary>
		/// The attribute that suppresses the unmanaged code security check, which also marks its
		/// type as having security.
		/// </summary>
		private bool fvs(ICustomAttribute attribute)
		{
			return IsType(attribute.Constructor.DeclaringType, "System.Security", "SuppressUnmanagedCodeSecurityAttribute");
		}

		/// <summary>
		/// The ImplMap row of a method's DllImport attribute: library, entry point, character
		/// set, calling convention, last error and exact spelling.
		/// </summary>
		private void fuw(ICustomAttribute attribute, string memberName, int parent)
		{
			ImplMapRow row = new ImplMapRow();
			row.MemberForwarded = parent;
			// The first positional argument must be a string literal naming the library. Its
			// ModuleRef token is narrowed to the low 16 bits, the row, and fxm ORs the table back
			// on.
			row.ImportScope = (ushort) GetModuleReferenceToken((string) ((ILiteralExpression) attribute.Arguments[0]).Value);
			ILiteralExpression entryPoint = fvc(attribute.Arguments, Resources2.StringTable.adu(34946)) as ILiteralExpression;
			// Without a named entry point, the member's own name is imported.
			row.ImportName = ftl((entryPoint != null) ? (string) entryPoint.Value : memberName);
			IFieldReferenceExpression charSet = fvc(attribute.Arguments, Resources2.StringTable.adu(34997)) as IFieldReferenceExpression;

			if (charSet != null)
			{
				string name = charSet.Field.Name;
				// Three recognised names give 2, 4 or 6; any other name adds nothing to Flags.
				row.Flags |= (ushort) (name == Resources2.StringTable.adu(36006) ? 2 : name == Resources2.StringTable.adu(36015) ? 4 : name == Resources2.StringTable.adu(23870) ? 6 : 0);
			}

			IFieldReferenceExpression callingConvention = fvc(attribute.Arguments, Resources2.StringTable.adu(35040)) as IFieldReferenceExpression;
			int convention = 1;

			if (callingConvention != null)
			{
				// A name's position in this list, plus 1, is the convention number: the third name
				// gives 3, which becomes 0x300 once shifted below. With no argument or no match,
				// the value stays 1, which gives 0x100.
				int[] names = new int[] { 35065, 35074, 35083, 35096, 35109 };

				for (int index = 0; index < names.Length; index++)
				{
					if (callingConvention.Field.Name == Resources2.StringTable.adu(names[index]))
					{
						convention = index + 1;
					}
				}
			}

			row.Flags |= (ushort) (convention << 8);
			ILiteralExpression lastError = fvc(attribute.Arguments, Resources2.StringTable.adu(35010)) as ILiteralExpression;

			// The named value is cast to bool, so it has to be a boolean literal.
			if (lastError != null && (bool) lastError.Value)
			{
				row.Flags |= 64;
			}

			ILiteralExpression exactSpelling = fvc(attribute.Arguments, Resources2.StringTable.adu(34963)) as ILiteralExpression;

			if (exactSpelling != null && (bool) exactSpelling.Value)
			{
				row.Flags |= 1;
			}

			fte(28, row);
		}

		/// <summary>
		/// The FieldMarshal row of a MarshalAs attribute: the native type, then what that type
		/// takes of the element type, sizes, parameter index and custom marshaler.
		/// </summary>
		private void fva(ICustomAttribute attribute, int parent)
		{
			ResourceBuffer blob = new ResourceBuffer();
			// The first positional argument gives the native type, either as a member name or as a
			// number; its byte opens the blob.
			byte nativeType = GetNativeType(attribute.Arguments[0]);
			blob.WriteByte(nativeType);
			IExpression subType = fvc(attribute.Arguments, Resources2.StringTable.adu(35381));
			IExpression parameterIndex = fvc(attribute.Arguments, Resources2.StringTable.adu(35347));
			IExpression sizeConst = fvc(attribute.Arguments, Resources2.StringTable.adu(35368));

			switch (nativeType)
			{
				case 42:
					// Without an element type, 0x50 is written in its place.
					blob.WriteByte((subType != null) ? GetNativeType(subType) : (byte) 0x50);

					// A size can only follow an index. If sizeConst is given alone as 10, the blob
					// gets 0 for the index and then 10.
					if (parameterIndex != null || sizeConst != null)
					{
						blob.WriteCompressedInt((parameterIndex != null) ? GetInteger(parameterIndex) : 0);

						if (sizeConst != null)
						{
							blob.WriteCompressedInt(GetInteger(sizeConst));
						}
					}

					break;

				case 44:
					ITypeOfExpression marshalType = fvc(attribute.Arguments, Resources2.StringTable.adu(35449)) as ITypeOfExpression;
					// Four serialized strings follow, in order: an empty one, a named string
					// argument, the marshaler type's serialized name, and a second named string
					// argument. Any that is absent is written as empty.
					WriteSerializedString(blob, string.Empty);
					WriteSerializedString(blob, GetString(fvc(attribute.Arguments, Resources2.StringTable.adu(35470))));
					WriteSerializedString(blob, (marshalType != null) ? GetSerializedTypeName(marshalType.Type) : string.Empty);
					WriteSerializedString(blob, GetString(fvc(attribute.Arguments, Resources2.StringTable.adu(59370))));
					break;

				case 23:
					// Case 23 writes only the size, which GetInteger requires to be a literal.
					blob.WriteCompressedInt(GetInteger(sizeConst));
					break;

				case 30:
					// Case 30 writes the size, then the element type only when one is named.
					blob.WriteCompressedInt(GetInteger(sizeConst));

					if (subType != null)
					{
						blob.WriteCompressedInt(GetNativeType(subType));
					}

					break;

				case 29:
					IExpression safeArraySubType = fvc(attribute.Arguments, Resources2.StringTable.adu(35424));

					if (safeArraySubType != null)
					{
						// The safe array's element type is written as a single byte, not
						// compressed.
						blob.WriteByte((byte) GetInteger(safeArraySubType));
					}

					break;

				case 25:
				case 28:
					// Cases 25 and 28 share one optional parameter index.
					IExpression iidParameterIndex = fvc(attribute.Arguments, Resources2.StringTable.adu(59345));

					if (iidParameterIndex != null)
					{
						blob.WriteCompressedInt(GetInteger(iidParameterIndex));
					}

					break;
			}

			// The blob index and the parent go to table 13 in a DeclSecurityRow's Parent and
			// PermissionSet fields, which fsw sizes as a coded index plus a blob index.
			DeclSecurityRow row = new DeclSecurityRow();
			row.Parent = parent;
			row.PermissionSet = AddBlob(blob.ToArray());
			fte(13, row);
		}

		/// <summary>
		/// A native type given as an UnmanagedType member or as its number.
		/// </summary>
		private static byte GetNativeType(IExpression value)
		{
			IFieldReferenceExpression member = value as IFieldReferenceExpression;

			if (member != null)
			{
				// Scans codes 0 to 0x4F for the one whose name ModuleLoader gives as the member's
				// name. A member with no match falls through to GetInteger.
				for (short code = 0; code < 0x50; code++)
				{
					if (ModuleLoader.GetUnmanagedTypeName(code) == member.Field.Name)
					{
						return (byte) code;
					}
				}
			}

			// A number is cut to its low byte, so 0x114 would give 0x14.
			return (byte) GetInteger(value);
		}

		private static int GetInteger(IExpression value)
		{
			// The value has to be an ILiteralExpression holding a number.
			return Convert.ToInt32(((ILiteralExpression) value).Value, CultureInfo.InvariantCulture);
		}

		private static string GetString(IExpression value)
		{
			ILiteralExpression literal = value as ILiteralExpression;
			// A missing or non-literal value gives the empty string, so the serialized string has
			// length 0.
			return (literal != null) ? (string) literal.Value : string.Empty;
		}

		/// <summary>
		/// The blob of a custom attribute: the prolog, the fixed arguments by the constructor's
		/// parameter types, then the named arguments with their kind, type and name.
		/// </summary>
		private byte[] fuq(ICustomAttribute attribute)
		{
			ResourceBuffer blob = new ResourceBuffer();
			// The prolog is the 16-bit value 1, ahead of all arguments.
			blob.WriteUInt16(1);
			IParameterDeclarationCollection parameters = attribute.Constructor.Parameters;
			ArrayList namedArguments = new ArrayList();

			// Arguments are walked once. Named ones are kept for later, and positional ones are
			// written at once using the parameter type at the same index; a positional argument
			// beyond the constructor's parameters is skipped.
			for (int index = 0; index < attribute.Arguments.Count; index++)
			{
				IMemberInitializerExpression namedArgument = attribute.Arguments[index] as IMemberInitializerExpression;

				if (namedArgument != null)
				{
					namedArguments.Add(namedArgument);
				}
				else if (index < parameters.Count)
				{
					WriteAttributeValue(blob, parameters[index].ParameterType, attribute.Arguments[index]);
				}
			}

			// The named-argument count comes after every fixed argument, then each named argument
			// follows in the order it appeared.
			blob.WriteUInt16((ushort) namedArguments.Count);

			foreach (IMemberInitializerExpression namedArgument in namedArguments)
			{
				IFieldReference field = namedArgument.Member as IFieldReference;
				IType type = (field != null) ? field.FieldType : ((IPropertyReference) namedArgument.Member).PropertyType;
				// 0x53 marks a field and 0x54 a property; the member is cast to IPropertyReference
				// when it isn't a field.
				blob.WriteByte((byte) ((field != null) ? 0x53 : 0x54));
				WriteAttributeType(blob, type);
				WriteSerializedString(blob, namedArgument.Member.Name);
				WriteAttributeValue(blob, type, namedArgument.Value);
			}

			return blob.ToArray();
		}

		/// <summary>
		/// The serialization code of an argument's type: a primitive, 0x50 for a type, 0x51 for
		/// an object, 0x1D for an array and 0x55 for an enumeration.
		/// </summary>
		private static int GetSerializedTypeCode(IType type)
		{
			// Arrays are tested first, so an int[] gives 0x1D rather than its element's code.
			if (type is IArrayType)
			{
				return 0x1D;
			}

			int elementType = GetElementType(type);

			// Element type 0x1C is the object type, and serializes as boxed with 0x51.
			if (elementType == 0x1C)
			{
				return 0x51;
			}

			// Primitives from 2 to 0x0E keep their element type as the serialization code.
			if (elementType >= 2 && elementType <= 0x0E)
			{
				return elementType;
			}

			return IsType(type, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(30651)) ? 0x50 : 0x55;
		}

		private static void WriteAttributeType(ResourceBuffer blob, IType type)
		{
			int code = GetSerializedTypeCode(type);
			blob.WriteByte((byte) code);

			// Arrays recurse on the element type: an int[] writes 0x1D and then 0x08.
			if (code == 0x1D)
			{
				WriteAttributeType(blob, ((IArrayType) type).ElementType);
			}
			else if (code == 0x55)
			{
				// An enumeration's code is followed by its serialized type name.
				WriteSerializedString(blob, GetSerializedTypeName(type));
			}
		}

		/// <summary>
		/// A value: a literal by its own type (an enumeration's is its underlying value), a type
		/// by its name, an array by its length and elements; a boxed value starts with its type.
		/// </summary>
		private static void WriteAttributeValue(ResourceBuffer blob, IType type, IExpression value)
		{
			ILiteralExpression literal = value as ILiteralExpression;
			ITypeOfExpression typeOf = value as ITypeOfExpression;
			IArrayCreateExpression array = value as IArrayCreateExpression;
			int code = GetSerializedTypeCode(type);

			if (code == 0x51)
			{
				// A boxed value: the type that the value has, then the value.
				IType valueType = (array != null) ? new Reflector.CodeModel.Memory.ArrayType { ElementType = array.Type } : null;
				// The boxed value's code comes from a typeof expression (0x50), from the literal's
				// TypeCode less one (an int, TypeCode 9, gives 8), or is 0x0E for null.
				int valueCode = (typeOf != null) ? 0x50 : (literal != null && literal.Value != null) ? (int) Type.GetTypeCode(literal.Value.GetType()) - 1 : 0x0E;

				// An array writes its full type description rather than a single code byte.
				if (array != null)
				{
					WriteAttributeType(blob, valueType);
				}
				else
				{
					blob.WriteByte((byte) valueCode);
				}

				// The payload is then written as for an unboxed value.
				WriteAttributeValue(blob, valueType, value);
				return;
			}

			if (typeOf != null)
			{
				WriteSerializedString(blob, GetSerializedTypeName(typeOf.Type));
			}
			else if (array != null)
			{
				// The element count goes in as 4 bytes, then each element is written by the
				// array's element type.
				blob.WriteInt32(array.Initializer.Expressions.Count);

				foreach (IExpression element in array.Initializer.Expressions)
				{
					WriteAttributeValue(blob, array.Type, element);
				}
			}
			else if (literal.Value == null)
			{
				// A null array is length -1, and any other null is the single byte 0xFF.
				if (code == 0x1D)
				{
					blob.WriteInt32(-1);
				}
				else
				{
					blob.WriteByte(0xFF);
				}
			}
			else if (literal.Value is string)
			{
				WriteSerializedString(blob, (string) literal.Value);
			}
			else
			{
				// The remaining literals use the same little byte layouts as constants, via
				// GetConstantBytes.
				blob.WriteBytes(GetConstantBytes(literal.Value));
			}
		}

		private static void WriteSerializedString(ResourceBuffer blob, string value)
		{
			// The byte length is compressed and precedes the UTF-8 bytes; "Foo" writes 3 and then
			// three bytes.
			byte[] bytes = Encoding.UTF8.GetBytes(value);
			blob.WriteCompressedInt(bytes.Length);
			blob.WriteBytes(bytes);
		}

		/// <summary>
		/// A type's name as serialized attributes give it: "Namespace.Name+Nested", followed by
		/// its assembly when that is another one than the type's module's.
		/// </summary>
		private static string GetSerializedTypeName(IType type)
		{
			// The type must be an ITypeReference; the cast throws otherwise.
			ITypeReference reference = (ITypeReference) type;
			ITypeReference owner = reference.Owner as ITypeReference;

			if (owner != null)
			{
				// A nested type takes its owner's name without the assembly part, so Inner in
				// Ns.Outer from assembly A gives "Ns.Outer+Inner, A".
				return GetSerializedTypeName(owner).Split(',')[0] + "+" + reference.Name + ((owner.Owner is IAssemblyReference) ? ", " + owner.Owner : string.Empty);
			}

			string name = (reference.Namespace != null && reference.Namespace.Length != 0) ? reference.Namespace + "." + reference.Name : reference.Name;
			// The assembly part is the reference's own string form.
			return (reference.Owner is IAssemblyReference) ? name + ", " + reference.Owner : name;
		}

		#endregion

		#region Signatures

		/// <summary>
		/// The element types of the primitive types, by their names in the string table.
		/// </summary>
		private static readonly int[] primitiveNames = new int[] { 21644, 23313, 23425, 23326, 23335, 23344, 23353, 23362, 23371, 23380, 23389, 23398, 23407, 23416, 39213, 23434, 23443, 1210 };
		/// <summary>
		/// The two lists pair up by position and must stay the same length, 18 each; the index of a
		/// matching name picks the element type.
		/// </summary>
		private static readonly int[] primitiveElementTypes = new int[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x0A, 0x0B, 0x0C, 0x0D, 0x0E, 0x16, 0x18, 0x19, 0x1C };

		/// <summary>
		/// The element type of a primitive type, or 0 for any other type.
		/// </summary>
		private static int GetElementType(IType type)
		{
			ITypeReference reference = type as ITypeReference;

			// Generic instances are never primitive, and they go on to the other cases of fve.
			if (reference != null && reference.GenericType == null)
			{
				for (int index = 0; index < primitiveNames.Length; index++)
				{
					if (IsType(reference, Resources2.StringTable.adu(16598), Resources2.StringTable.adu(primitiveNames[index])))
					{
						return primitiveElementTypes[index];
					}
				}
			}

			return 0;
		}

		/// <summary>
		/// A type in a signature, with the pinned prefix for a pinned local.
		/// </summary>
		private void fve(IType type, bool pinned, ResourceBuffer signature)
		{
			// The pinned byte goes before the local's type.
			if (pinned)
			{
				signature.WriteByte((byte) ElementType.Pinned);
			}

			int elementType = GetElementType(type);

			// A primitive is a single element type byte with nothing after it.
			if (elementType != 0)
			{
				signature.WriteByte((byte) elementType);
				return;
			}

			IGenericArgument argument = type as IGenericArgument;

			if (argument != null)
			{
				// A generic argument owned by a method uses the method parameter form; any other
				// owner uses the type parameter form. Both are followed by the argument's
				// position.
				signature.WriteByte((byte) ((argument.Owner is IMethodReference) ? ElementType.MethodParameter : ElementType.TypeParameter));
				signature.WriteCompressedInt(argument.Position);
				return;
			}

			ITypeReference reference = type as ITypeReference;

			if (reference != null)
			{
				// A generic instance writes its marker, then class or value type, then the generic
				// type's token, the argument count and each argument in turn.
				if (reference.GenericType != null)
				{
					signature.WriteByte((byte) ElementType.GenericTypeInstance);
					signature.WriteByte((byte) (reference.GenericType.ValueType ? ElementType.ValueType : ElementType.Class));
					WriteTypeDefOrRef(reference.GenericType, signature);
					signature.WriteCompressedInt(reference.GenericArguments.Count);

					foreach (IType genericArgument in reference.GenericArguments)
					{
						fve(genericArgument, false, signature);
					}

					return;
				}

				signature.WriteByte((byte) (reference.ValueType ? ElementType.ValueType : ElementType.Class));
				WriteTypeDefOrRef(reference, signature);
				return;
			}

			IArrayType array = type as IArrayType;

			if (array != null)
			{
				// With no dimensions given, the array is single-dimensional and zero-based.
				if (array.Dimensions.Count == 0)
				{
					signature.WriteByte((byte) ElementType.SzArray);
					fve(array.ElementType, false, signature);
					return;
				}

				// A general array: rank, the sizes, the lower bounds, each as far as they are given.
				signature.WriteByte((byte) ElementType.Array);
				fve(array.ElementType, false, signature);
				signature.WriteCompressedInt(array.Dimensions.Count);
				// sizes and lowerBounds end at the last dimension that gives one. For dimensions
				// [0..9] and [unbounded], the result is rank 2, one size of 10 and one lower bound
				// of 0.
				int sizes = 0, lowerBounds = 0;

				for (int index = 0; index < array.Dimensions.Count; index++)
				{
					if (array.Dimensions[index].UpperBound != -1)
					{
						sizes = index + 1;
					}

					if (array.Dimensions[index].LowerBound != -1)
					{
						lowerBounds = index + 1;
					}
				}

				signature.WriteCompressedInt(sizes);

				for (int index = 0; index < sizes; index++)
				{
					IArrayDimension dimension = array.Dimensions[index];
					// A size is upper minus lower plus 1, with a missing lower bound taken as 0:
					// bounds 1 to 5 give 5.
					signature.WriteCompressedInt(dimension.UpperBound - Math.Max(dimension.LowerBound, 0) + 1);
				}

				signature.WriteCompressedInt(lowerBounds);

				for (int index = 0; index < lowerBounds; index++)
				{
					int lowerBound = Math.Max(array.Dimensions[index].LowerBound, 0);
					// Each lower bound is clamped to at least 0 and written shifted left by one,
					// so 0 gives 0 and 1 gives 2.
					signature.WriteCompressedInt((lowerBound < 0) ? ((lowerBound << 1) | 1) & 0x7F : lowerBound << 1);
				}

				return;
			}

			IPointerType pointer = type as IPointerType;

			if (pointer != null)
			{
				signature.WriteByte((byte) ElementType.Pointer);
				fve(pointer.ElementType, false, signature);
				return;
			}

			IReferenceType byReference = type as IReferenceType;

			if (byReference != null)
			{
				signature.WriteByte((byte) ElementType.ByReference);
				fve(byReference.ElementType, false, signature);
				return;
			}

			IRequiredModifier required = type as IRequiredModifier;

			if (required != null)
			{
				signature.WriteByte((byte) ElementType.RequiredModifier);
				WriteTypeDefOrRef(required.Modifier, signature);
				fve(required.ElementType, false, signature);
				return;
			}

			IOptionalModifier optional = type as IOptionalModifier;

			if (optional != null)
			{
				signature.WriteByte((byte) ElementType.OptionalModifier);
				WriteTypeDefOrRef(optional.Modifier, signature);
				fve(optional.ElementType, false, signature);
				return;
			}

			IFunctionPointer functionPointer = type as IFunctionPointer;

			if (functionPointer != null)
			{
				signature.WriteByte((byte) ElementType.FunctionPointer);
				WriteMethodSignature(functionPointer, 0, signature);
				return;
			}

			// Any other kind of type throws NotSupportedException.
			throw new NotSupportedException();
		}

		/// <summary>
		/// A TypeDefOrRef coded token: the row shifted by two, the table as 0, 1 or 2.
		/// </summary>
		private void WriteTypeDefOrRef(IType type, ResourceBuffer signature)
		{
			int token = GetTypeToken(type);
			int table = token >> 24;
			// Token 0x02000003 gives (3 << 2) | 0 = 12. A table-1 token gets tag 1, and any other
			// table gets tag 2.
			signature.WriteCompressedInt(((token & 16777215) << 2) | ((table == 2) ? 0 : (table == 1) ? 1 : 2));
		}

		private void WriteMethodSignature(IMethodSignature method, int genericArguments, ResourceBuffer signature)
		{
			// The calling convention fills the low bits, and the has-this, explicit-this and
			// generic bits are ORed above it.
			int header = (int) method.CallingConvention;

			if (method.HasThis)
			{
				header |= 32;
			}

			if (method.ExplicitThis)
			{
				header |= 64;
			}

			if (genericArguments != 0)
			{
				header |= 16;
			}

			signature.WriteByte((byte) header);

			// The generic count is written only when the generic bit is set.
			if (genericArguments != 0)
			{
				signature.WriteCompressedInt(genericArguments);
			}

			// The parameter count precedes the return type, and the parameters follow in
			// declaration order.
			signature.WriteCompressedInt(method.Parameters.Count);
			fve(method.ReturnType.Type, false, signature);

			foreach (IParameterDeclaration parameter in method.Parameters)
			{
				fve(parameter.ParameterType, false, signature);
			}
		}

		/// <summary>
		/// The signature of a method or method reference.
		/// </summary>
		private byte[] fuj(IMethodReference method)
		{
			ResourceBuffer signature = new ResourceBuffer();
			// The generic argument count comes from the method itself, while function pointers
			// pass 0.
			WriteMethodSignature(method, method.GenericArguments.Count, signature);
			return signature.ToArray();
		}

		/// <summary>
		/// The signature of a property: 8, with the instance flag, then the count of its
		/// parameters, its type and theirs.
		/// </summary>
		private byte[] fuk(IPropertyDeclaration property)
		{
			ResourceBuffer signature = new ResourceBuffer();
			// 40 is 8 | 32, the same instance bit that WriteMethodSignature uses.
			signature.WriteByte((byte) (property.HasThis ? 40 : 8));
			signature.WriteCompressedInt(property.Parameters.Count);
			fve(property.PropertyType, false, signature);

			foreach (IParameterDeclaration parameter in property.Parameters)
			{
				fve(parameter.ParameterType, false, signature);
			}

			return signature.ToArray();
		}

		/// <summary>
		/// The token of the local variable signature of a body, or 0 without locals.
		/// </summary>
		private int fuo(IVariableDeclarationCollection locals)
		{
			if (locals.Count == 0)
			{
				return 0;
			}

			ResourceBuffer signature = new ResourceBuffer();
			// A locals signature opens with 7 and then the count of locals.
			signature.WriteByte(7);
			signature.WriteCompressedInt(locals.Count);

			foreach (IVariableDeclaration variable in locals)
			{
				fve(variable.VariableType, variable.Pinned, signature);
			}

			int blob = AddBlob(signature.ToArray());
			// An equal blob index reuses its StandAloneSig token instead of adding a second row.
			object token = standAloneSignatureTokens[blob];

			if (token == null)
			{
				// 285212672 is 17 << 24, and the 0-based index from fte becomes a 1-based row.
				token = 285212672 | (fte(17, blob) + 1);
				standAloneSignatureTokens.Add(blob, token);
			}

			return (int) token;
		}

		/// <summary>
		/// A constant's element type and bytes by the literal's type; null is a null class
		/// reference.
		/// </summary>
		private ConstantValue fum(ILiteralExpression literal)
		{
			ConstantValue constant = new ConstantValue();

			if (literal.Value == null)
			{
				constant.ElementType = ElementType.Class;
				// A null constant is a class reference of four zero bytes.
				constant.Value = new byte[4];
			}
			else if (literal.Value is string)
			{
				constant.ElementType = ElementType.String;
				// Strings are stored as UTF-16, two bytes per character and with no terminator.
				constant.Value = Encoding.Unicode.GetBytes((string) literal.Value);
			}
			else
			{
				// The type codes from Boolean to Double run in the order of the element types.
				constant.ElementType = (ElementType) ((int) Type.GetTypeCode(literal.Value.GetType()) - 1);
				constant.Value = GetConstantBytes(literal.Value);
			}

			return constant;
		}

		private static byte[] GetConstantBytes(object value)
		{
			// Boolean is one byte, Char two, and the numbers take their natural widths. Any other
			// type, such as decimal or string, throws.
			switch (Type.GetTypeCode(value.GetType()))
			{
				case TypeCode.Boolean: return BitConverter.GetBytes((bool) value);
				case TypeCode.Char: return BitConverter.GetBytes((char) value);
				case TypeCode.SByte: return new byte[] { (byte) (sbyte) value };
				case TypeCode.Byte: return new byte[] { (byte) value };
				case TypeCode.Int16: return BitConverter.GetBytes((short) value);
				case TypeCode.UInt16: return BitConverter.GetBytes((ushort) value);
				case TypeCode.Int32: return BitConverter.GetBytes((int) value);
				case TypeCode.UInt32: return BitConverter.GetBytes((uint) value);
				case TypeCode.Int64: return BitConverter.GetBytes((long) value);
				case TypeCode.UInt64: return BitConverter.GetBytes((ulong) value);
				case TypeCode.Single: return BitConverter.GetBytes((float) value);
				case TypeCode.Double: return BitConverter.GetBytes((double) value);
			}

			throw new NotSupportedException();
		}

		#endregion

		#region Tables 16 to 44

		private void fxc(ResourceBuffer table)
		{
			// The columns are written in the order fsw sizes table 16: a 4-byte offset, then the
			// field's row index.
			foreach (FieldLayoutRow row in tableRows[16])
			{
				table.WriteInt32(row.Offset);
				fvi(row.Field, table);
			}
		}

		private void fxd(ResourceBuffer table)
		{
			// The rows of table 17 are bare blob indexes, just as fuo adds them.
			foreach (int signature in tableRows[17])
			{
				WriteBlobIndex(signature, table);
			}
		}

		private void fxe(ResourceBuffer table)
		{
			foreach (EventMapRow row in tableRows[18])
			{
				// Both columns are plain row indexes, sized by the tables of their tokens.
				fvi(row.Type, table);
				fvi(row.EventList, table);
			}
		}

		private void fxf(ResourceBuffer table)
		{
			foreach (EventRow row in tableRows[20])
			{
				table.WriteUInt16(row.Flags);
				WriteStringIndex(row.Name, table);
				// EventType is a coded index, which writes 0 when the event has no type token.
				fvj(row.EventType, 64, table);
			}
		}

		private void fxg(ResourceBuffer table)
		{
			foreach (PropertyMapRow row in tableRows[21])
			{
				fvi(row.Type, table);
				fvi(row.PropertyList, table);
			}
		}

		private void fxh(ResourceBuffer table)
		{
			foreach (PropertyRow row in tableRows[23])
			{
				table.WriteUInt16(row.Flags);
				WriteStringIndex(row.Name, table);
				WriteBlobIndex(row.Signature, table);
			}
		}

		private void fxi(ResourceBuffer table)
		{
			foreach (MethodSemanticsRow row in tableRows[24])
			{
				// Semantics is a 16-bit value, followed by the method's row and the coded
				// association.
				table.WriteUInt16(row.Semantics);
				fvi(row.Method, table);
				fvj(row.Association, 67, table);
			}
		}

		private void fxj(ResourceBuffer table)
		{
			foreach (MethodImplRow row in tableRows[25])
			{
				fvi(row.Class, table);
				// Both method columns use the same coded index, 72.
				fvj(row.MethodBody, 72, table);
				fvj(row.MethodDeclaration, 72, table);
			}
		}

		private void fxk(ResourceBuffer table)
		{
			foreach (ModuleRefRow row in tableRows[26])
			{
				WriteStringIndex(row.Name, table);
			}
		}

		private void fxl(ResourceBuffer table)
		{
			foreach (TypeSpecRow row in tableRows[27])
			{
				WriteBlobIndex(row.Signature, table);
			}
		}

		private void fxm(ResourceBuffer table)
		{
			foreach (ImplMapRow row in tableRows[28])
			{
				table.WriteUInt16(row.Flags);
				fvj(row.MemberForwarded, 73, table);
				WriteStringIndex(row.ImportName, table);
				// 436207616 is 26 << 24. ORing it onto the 16-bit row kept by fuw rebuilds the
				// ModuleRef token that fvi needs.
				fvi(436207616 | row.ImportScope, table);
			}
		}

		/// <summary>
		/// Field RVA rows: the address of the field's data after the base address, and the field.
		/// </summary>
		private void fxn(ResourceBuffer table, int baseRva)
		{
			foreach (FieldLayoutRow row in tableRows[29])
			{
				// The stored offset is relative, and baseRva is added at write time: offset 16 at
				// a base of 0x2000 gives 0x2010.
				table.WriteInt32(row.Offset + baseRva);
				fvi(row.Field, table);
			}
		}

		private void fxo(ResourceBuffer table)
		{
			foreach (AssemblyRow row in tableRows[32])
			{
				// The hash algorithm, four 16-bit version parts, flags, public key, name and
				// culture are written in the order fsw sizes them.
				table.WriteInt32(row.HashAlgorithm);
				table.WriteUInt16(row.MajorVersion);
				table.WriteUInt16(row.MinorVersion);
				table.WriteUInt16(row.BuildNumber);
				table.WriteUInt16(row.RevisionNumber);
				table.WriteInt32(row.Flags);
				WriteBlobIndex(row.PublicKey, table);
				WriteStringIndex(row.Name, table);
				WriteStringIndex(row.Culture, table);
			}
		}

		private void fxp(ResourceBuffer table)
		{
			foreach (AssemblyRefRow row in tableRows[35])
			{
				table.WriteUInt16(row.MajorVersion);
				table.WriteUInt16(row.MinorVersion);
				table.WriteUInt16(row.BuildNumber);
				table.WriteUInt16(row.RevisionNumber);
				table.WriteInt32(row.Flags);
				WriteBlobIndex(row.PublicKey, table);
				WriteStringIndex(row.Name, table);
				WriteStringIndex(row.Culture, table);
				WriteBlobIndex(row.HashValue, table);
			}
		}

		private void fxq(ResourceBuffer table)
		{
			foreach (FileRow row in tableRows[38])
			{
				table.WriteInt32(row.Flags);
				WriteStringIndex(row.Name, table);
				WriteBlobIndex(row.HashValue, table);
			}
		}

		private void fxr(ResourceBuffer table)
		{
			foreach (ExportedTypeRow row in tableRows[39])
			{
				// Flags and both name indexes are written as 0; only TypeDefId and Implementation
				// come from the row.
				table.WriteInt32(0);
				table.WriteInt32(row.TypeDefId);
				WriteStringIndex(0, table);
				WriteStringIndex(0, table);
				fvj(row.Implementation, 80, table);
			}
		}

		private void fxs(ResourceBuffer table)
		{
			foreach (ManifestResourceRow row in tableRows[40])
			{
				// The resource offset and visibility are written as 4-byte values ahead of the
				// name and the coded implementation.
				table.WriteInt32(row.Offset);
				table.WriteInt32(row.Visibility);
				WriteStringIndex(row.Name, table);
				fvj(row.Implementation, 80, table);
			}
		}

		private void fxt(ResourceBuffer table)
		{
			foreach (NestedClassRow row in tableRows[41])
			{
				// Both columns are row indexes into table 2.
				fvi(row.Nested, table);
				fvi(row.Enclosing, table);
			}
		}

		private void fxu(ResourceBuffer table)
		{
			foreach (GenericParamRow row in tableRows[42])
			{
				table.WriteUInt16(row.Number);
				// Flags holds an int in the row and is narrowed to 16 bits here.
				table.WriteUInt16((ushort) row.Flags);
				fvj(row.Owner, 82, table);
				WriteStringIndex(row.Name, table);
			}
		}

		private void fxv(ResourceBuffer table)
		{
			foreach (MethodSpecRow row in tableRows[43])
			{
				fvj(row.Method, 72, table);
				WriteBlobIndex(row.Signature, table);
			}
		}

		private void fxw(ResourceBuffer table)
		{
			foreach (GenericParamConstraintRow row in tableRows[44])
			{
				// Owner is a GenericParam token as fux builds it, written as a plain row index of
				// table 42.
				fvi(row.Owner, table);
				fvj(row.Constraint, 64, table);
			}
		}

		#endregion
	}
}
