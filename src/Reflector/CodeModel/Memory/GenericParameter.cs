/*
 * Holds an in-memory generic parameter with its owner, position, name, variance, constraints and
 * custom attributes. The two collections are created on first read, so callers never see them as
 * null. Resolve always returns null, so TypeSubstitutor handles such a parameter by position and
 * never by resolving it. Hashing, printing and ordering all use Name alone, so Name has to be set
 * first.
 */
using System;
using Reflector.CodeModel;
using Internal;
using App.Metadata;

namespace Reflector.CodeModel.Memory
{
	public sealed class GenericParameter : IGenericParameter
	{
		public IType Resolve()
		{
			return null;
		}

		public ICustomAttributeCollection Attributes
		{
			get
			{
				// Check if it is time to initialize the custom attributes.
				if (this.customAttributes == null)
				{
					this.customAttributes = new CustomAttributeCollection();
				}

				return this.customAttributes;
			}
		}
		public IGenericArgumentProvider Owner
		{
			get
			{
				return owner;
			}
			set
			{
				if (this.owner != value)
				{
					this.owner = value;
				}
			}
		}
		public int Position
		{
			get
			{
				return this.position;
			}
			set
			{
				if (this.position != value)
				{
					this.position = value;
				}
			}
		}
		public GenericParameterVariance Variance
		{
			get
			{
				return this.variance;
			}
			set
			{
				if (this.variance != value)
				{
					this.variance = value;
				}
			}
		}
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				if (this.name != value)
				{
					this.name = value;
				}
			}
		}
		public ITypeCollection Constraints
		{
			get
			{
				// Check if it is time to initialize the constraints.
				if (this.constraints == null)
				{
					this.constraints = new TypeCollection();
				}
				
				return this.constraints;
			}
		}

		public override bool Equals(object obj)
		{
			if(this == obj)
				return true;

			IType type = obj as IType;
			// Any IType is accepted here, not just generic parameters; the comparison is left to
			// AssemblyUtilities.TypeEquals.
			return type != null ? AssemblyUtilities.TypeEquals(this, type) : false;
		}
		public override int GetHashCode()
		{
			// Hashing on Name alone keeps objects that share a name in the same bucket, leaving
			// the full comparison to Equals.
			return this.Name.GetHashCode();
		}
		public override string ToString()
		{
			return this.Name;
		}

		/// <summary>
		/// Orders by Name only, so two parameters with the same name but different owners or
		/// positions compare as 0. Anything that is not an IGenericParameter gives -1, which puts
		/// this parameter before it.
		/// </summary>
		public int CompareTo(object obj)
		{
			if(this == obj)
				return 0;

			IGenericParameter parameter = obj as IGenericParameter;
			if(parameter != null)
			{
				int comparison = this.Name.CompareTo(parameter.Name);
				if(comparison != 0)
					return comparison;

				return 0;
			}
			else
			{
				return -1;
			}
		}

		private IGenericArgumentProvider owner;
		private int position;
		private string name;
		private GenericParameterVariance variance;
		private ITypeCollection constraints;
		private ICustomAttributeCollection customAttributes;
	}
}
