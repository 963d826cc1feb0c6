/*
 * Names a property by declaring type, name, property type and a parameter list, and resolves
 * itself to the matching declaration. Resolve caches the hit in a weak reference and scans the
 * declaring type's properties again once the target has been collected. Equality and ordering go
 * through AssemblyUtilities, the hash uses the name alone, and Parameters is created on first
 * access. GenericProperty is only stored and returned.
 */
using System;
using SmartAssembly.SmartExceptionsCore;
using Internal;
using App.Metadata;
using Diagnostics;

namespace Reflector.CodeModel.Memory
{
	[TypeId(919)]
	public sealed class PropertyReference : Reflector.CodeModel.IPropertyReference, Reflector.CodeModel.IMemberReference, System.IComparable
	{
		private System.WeakReference resolvedProperty;

		private Reflector.CodeModel.IType declaringType;

		private string name;

		private Reflector.CodeModel.IType propertyType;

		private Reflector.CodeModel.IParameterDeclarationCollection parameters;

		private Reflector.CodeModel.IPropertyReference genericProperty;

		public override bool Equals(object obj)
		{
			Reflector.CodeModel.IPropertyReference propertyReference = default;
			try
			{
				// There is no reference-equality shortcut, so comparing an instance with itself
				// also goes through PropertyEquals.
				propertyReference = (obj as Reflector.CodeModel.IPropertyReference);
				if (propertyReference != null)
				{
					return AssemblyUtilities.PropertyEquals(this, propertyReference);
				}
				return false;
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 8517, propertyReference, this, obj);
				throw;
			}
		}

		public override int GetHashCode()
		{
			try
			{
				// Hashes the name alone, so same-named properties share a hash.
				return this.Name.GetHashCode();
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 8518, this);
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
				ExceptionReporter.Report(ex, 8519, this);
				throw;
			}
		}

		public int CompareTo(object obj)
		{
			Reflector.CodeModel.IPropertyReference propertyReference = default;
			try
			{
				// Anything that is not a property reference, null included, throws
				// NotSupportedException.
				propertyReference = (obj as Reflector.CodeModel.IPropertyReference);
				if (propertyReference != null)
				{
					return AssemblyUtilities.CompareProperties(this, propertyReference);
				}
				throw new System.NotSupportedException();
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 8520, propertyReference, this, obj);
				throw;
			}
		}

		public Reflector.CodeModel.IPropertyReference GenericProperty
		{
			get
			{
				try
				{
					return this.genericProperty;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 8521, this);
					throw;
				}
			}
			set
			{
				try
				{
					this.genericProperty = value;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 8522, this, value);
					throw;
				}
			}
		}

		public Reflector.CodeModel.IPropertyDeclaration Resolve()
		{
			Reflector.CodeModel.ITypeDeclaration typeDeclaration = default;
			Reflector.CodeModel.IPropertyDeclarationCollection propertyDeclarationCollection = default;
			string text = default;
			int index = default;
			try
			{
				// A live cached target is returned without scanning.
				if (this.resolvedProperty != null && this.resolvedProperty.IsAlive)
				{
					return (Reflector.CodeModel.IPropertyDeclaration)this.resolvedProperty.Target;
				}
				typeDeclaration = (this.DeclaringType as Reflector.CodeModel.ITypeReference).Resolve();
				propertyDeclarationCollection = typeDeclaration.Properties;
				text = this.Name;
				index = 0;
				while (index < ((System.Collections.ICollection)propertyDeclarationCollection).Count)
				{
					// Matching uses name and property type only; Parameters is not compared, so
					// among properties sharing both, the first declared is returned.
					if (text == ((Reflector.CodeModel.IMemberReference)propertyDeclarationCollection[index]).Name && ((System.Object)this.PropertyType).Equals((System.Object)((Reflector.CodeModel.IPropertyReference)propertyDeclarationCollection[index]).PropertyType))
					{
						this.resolvedProperty = new System.WeakReference(propertyDeclarationCollection[index]);
						return (Reflector.CodeModel.IPropertyDeclaration)this.resolvedProperty.Target;
					}
					index++;
				}
				// When nothing matches, null is returned and nothing is cached, so the next call
				// scans again.
				return null;
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 8523, typeDeclaration, propertyDeclarationCollection, (System.Object)text, (System.Object)index, this);
				throw;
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
					ExceptionReporter.Report(ex, 8524, this);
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
					ExceptionReporter.Report(ex, 8525, this, value);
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
					ExceptionReporter.Report(ex, 8526, this);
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
					ExceptionReporter.Report(ex, 8527, this, value);
					throw;
				}
			}
		}

		public Reflector.CodeModel.IType PropertyType
		{
			get
			{
				try
				{
					return this.propertyType;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 8528, this);
					throw;
				}
			}
			set
			{
				try
				{
					this.propertyType = value;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 8529, this, value);
					throw;
				}
			}
		}

		public Reflector.CodeModel.IParameterDeclarationCollection Parameters
		{
			get
			{
				try
				{
					// Created on first read; with no setter, callers add parameters through the
					// returned collection.
					if (this.parameters == null)
					{
						this.parameters = new Reflector.CodeModel.Memory.ParameterDeclarationCollection();
					}
					return this.parameters;
				}
				catch (Exception ex)
				{
					ExceptionReporter.Report(ex, 8530, this);
					throw;
				}
			}
		}

		public PropertyReference()
		{
			try
			{
			}
			catch (Exception ex)
			{
				ExceptionReporter.Report(ex, 8531, this);
				throw;
			}
		}
	}

}
