/*
 * Names a field by declaring type, name and field type, and can resolve itself to the matching
 * field declaration. Resolve scans the declaring type's fields and caches the match in a weak
 * reference, so the declaration is looked up again after it has been collected. Equality and
 * ordering are handed to AssemblyUtilities, while the hash uses the name alone. GenericField is
 * only stored and returned.
 */
using System;
using SmartAssembly.SmartExceptionsCore;
using Internal;
using App.Metadata;
using Diagnostics;

namespace Reflector.CodeModel.Memory
{
	[TypeId(868)]
	public sealed class FieldReference : Reflector.CodeModel.IFieldReference, Reflector.CodeModel.IMemberReference, System.IComparable
	{
		/// <summary>
		/// Weak, so this cache alone does not keep a declaration alive.
		/// </summary>
		private System.WeakReference resolvedField;

		private Reflector.CodeModel.IType declaringType;

		private string name;

		private Reflector.CodeModel.IType fieldType;

		private Reflector.CodeModel.IFieldReference genericField;

		public Reflector.CodeModel.IFieldDeclaration Resolve()
		{
			Reflector.CodeModel.ITypeDeclaration typeDeclaration = default;
			Reflector.CodeModel.IFieldDeclarationCollection fieldDeclarationCollection = default;
			string text = default;
			int index = default;
			try
			{
				// A live cached target is returned without scanning.
				if (this.resolvedField != null && this.resolvedField.IsAlive)
				{
					return (Reflector.CodeModel.IFieldDeclaration)this.resolvedField.Target;
				}
				// The declaring type must be a type reference that resolves; its fields are
				// scanned in order.
				typeDeclaration = (this.DeclaringType as Reflector.CodeModel.ITypeReference).Resolve();
				fieldDeclarationCollection = typeDeclaration.Fields;
				text = this.Name;
				index = 0;
				while (index < ((System.Collections.ICollection)fieldDeclarationCollection).Count)
				{
					// A field matches only when both name and field type are equal; the first
					// match wins. Nothing is cached when none matches, so a failed lookup scans
					// again on the next call.
					if (text == ((Reflector.CodeModel.IMemberReference)fieldDeclarationCollection[index]).Name && ((System.Object)this.FieldType).Equals((System.Object)((Reflector.CodeModel.IFieldReference)fieldDeclarationCollection[index]).FieldType))
					{
						this.resolvedField = new System.WeakReference(fieldDeclarationCollection[index]);
						return (Reflector.CodeModel.IFieldDeclaration)this.resolvedField.Target;
					}
					index++;
				}
				return null;
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 7884, typeDeclaration, fieldDeclarationCollection, (System.Object)text, (System.Object)index, this);
				throw;
			}
		}

		public Reflector.CodeModel.IFieldReference GenericField
		{
			get
			{
				try
				{
					return this.genericField;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7885, this);
					throw;
				}
			}
			set
			{
				try
				{
					this.genericField = value;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7886, this, value);
					throw;
				}
			}
		}

		public Reflector.CodeModel.IType DeclaringType
		{
			get
			{
				try
				{
					return this.declaringType;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7887, this);
					throw;
				}
			}
			set
			{
				try
				{
					this.declaringType = value;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7888, this, value);
					throw;
				}
			}
		}

		public string Name
		{
			get
			{
				try
				{
					return this.name;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7889, this);
					throw;
				}
			}
			set
			{
				try
				{
					this.name = value;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7890, this, value);
					throw;
				}
			}
		}

		public Reflector.CodeModel.IType FieldType
		{
			get
			{
				try
				{
					return this.fieldType;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7891, this);
					throw;
				}
			}
			set
			{
				try
				{
					this.fieldType = value;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 7892, this, value);
					throw;
				}
			}
		}

		public override bool Equals(object obj)
		{
			Reflector.CodeModel.IFieldReference fieldReference = default;
			try
			{
				if ((object)this == obj)
				{
					return true;
				}
				fieldReference = (obj as Reflector.CodeModel.IFieldReference);
				if (fieldReference != null)
				{
					// The equality rules live in AssemblyUtilities.FieldEquals; any
					// IFieldReference can be compared, not only this class.
					return AssemblyUtilities.FieldEquals(this, fieldReference);
				}
				return false;
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 7893, fieldReference, this, obj);
				throw;
			}
		}

		public override int GetHashCode()
		{
			try
			{
				// Hashes the name alone, so same-named fields of different types share a hash.
				return this.Name.GetHashCode();
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 7894, this);
				throw;
			}
		}

		public override string ToString()
		{
			try
			{
				return this.Name;
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 7895, this);
				throw;
			}
		}

		public int CompareTo(object obj)
		{
			Reflector.CodeModel.IFieldReference fieldReference = default;
			try
			{
				// Anything that is not a field reference, null included, throws
				// NotSupportedException.
				fieldReference = (obj as Reflector.CodeModel.IFieldReference);
				if (fieldReference != null)
				{
					return AssemblyUtilities.CompareFields(this, fieldReference);
				}
				throw new System.NotSupportedException();
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 7896, fieldReference, this, obj);
				throw;
			}
		}

		public FieldReference()
		{
			try
			{
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 7897, this);
				throw;
			}
		}
	}

}
