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
		private ModuleLoader module;

		private Reflector.CodeModel.IMethodReference constructor;

		private Reflector.CodeModel.IExpression[] arguments;

		/// <summary>
		/// Boxed int blob index, raw byte array, or null once arguments have been decoded; the
		/// Arguments getter switches on this type.
		/// </summary>
		private object blob;

		/// <summary>
		/// Defers decoding: only the blob index is stored and arguments stay null until first read.
		/// </summary>
		public CustomAttribute(ModuleLoader module, Reflector.CodeModel.IMethodReference constructor, int blobIndex)
		{
			try
			{
				// A null constructor is rejected up front because every later decode reads its
				// parameter list.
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
				ExceptionReporter.Report(ex, 5129, this, module, constructor, (System.Object)blobIndex);
				throw;
			}
		}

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
		/// Combines already decoded leading arguments with a byte array that holds the remaining
		/// fixed arguments and the named arguments.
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
					// Decoding runs at most once; each branch clears blob so later calls just copy
					// the cached arguments.
					if (this.blob != null)
					{
						if (this.blob is int)
						{
							blobIndex = (int)this.blob;
							reader = this.module.GetBlobReader(blobIndex);
							// The absolute end position is kept so the named-argument check
							// compares against the blob end, not its length.
							end = reader.Position + reader.Length;
							fixedArguments = null;
							namedArguments = null;
							try
							{
								// A blob shorter than two bytes cannot hold the prolog and yields
								// no arguments at all.
								if (reader.Length >= 2)
								{
									// The blob must start with the 16-bit prolog value 1; anything
									// else aborts decoding with an exception.
									if (reader.ReadUInt16() != 1)
									{
										throw new System.InvalidOperationException();
									}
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
									// At least two bytes must remain for the 16-bit named-argument
									// count; with exactly one byte left, no named arguments are
									// read.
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
								snippetExpression = new Reflector.CodeModel.Memory.SnippetExpression();
								snippetExpression.Value = StringTable.GetString(11352);
								fallbackArguments = new Reflector.CodeModel.IExpression[1];
								fallbackArguments[0] = snippetExpression;
								fixedArguments = fallbackArguments;
								namedArguments = null;
							}
							fixedCount = ((fixedArguments != null) ? fixedArguments.Length : 0);
							namedCount = ((namedArguments != null) ? namedArguments.Length : 0);
							// Fixed arguments come first and named ones follow, e.g. 2 fixed and 1
							// named give indexes 0-1 then 2.
							this.arguments = new Reflector.CodeModel.IExpression[fixedCount + namedCount];
							if (fixedArguments != null)
							{
								fixedArguments.CopyTo(this.arguments, 0);
							}
							if (namedArguments != null)
							{
								namedArguments.CopyTo(this.arguments, fixedCount);
							}
							// The reader is handed back only after all reads finish, so no field
							// may keep it.
							this.module.ReleaseReader(reader);
							this.blob = null;
						}
						// Checked after the int branch, which sets blob to null, so a blob index
						// never also reaches this branch.
						if (this.blob is byte[])
						{
							data = (byte[])this.blob;
							dataReader = new ByteReader(data);
							dataParameters = ((Reflector.CodeModel.IMethodSignature)this.constructor).Parameters;
							// Sized from the constructor signature; arguments already supplied
							// fill the leading slots and the data fills the rest, e.g. 3
							// parameters with 1 given reads 2 from data.
							dataFixedArguments = new Reflector.CodeModel.IExpression[((System.Collections.ICollection)dataParameters).Count];
							// This assumes arguments is not null and has no more entries than the
							// constructor has parameters.
							this.arguments.CopyTo(dataFixedArguments, 0);
							dataNamedArguments = null;
							try
							{
								dataFixedIndex = this.arguments.Length;
								while (dataFixedIndex < dataFixedArguments.Length)
								{
									dataFixedArguments[dataFixedIndex] = this.ReadFixedArgument(dataReader, dataParameters[dataFixedIndex].ParameterType);
									dataFixedIndex++;
								}
								if (dataReader.Position + 1 < dataReader.Length)
								{
									// Unlike the metadata blob, the named-argument count here is
									// read as a compressed integer.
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
					// A new collection is returned on every call, so callers cannot change the
					// cached arguments.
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

		public override string ToString()
		{
			try
			{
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
