/*
 * Pairs an assembly reference with the path of the file it was read from. Every identity member,
 * CompareTo, Resolve and ToString pass through to the wrapped reference. Every setter throws
 * NotSupportedException, so the object cannot change after construction.
 */
namespace App.Metadata
{
	using System;

	using Reflector;
	using Reflector.CodeModel;

	internal sealed class LocatedAssemblyReference : IAssemblyLocation, IAssemblyReference, IComparable
	{
		private IAssemblyReference reference;

		/// <summary>
		/// Stored exactly as given. When built by the assembly enumeration, it is the module
		/// loader's Location.
		/// </summary>
		private string location;

		public LocatedAssemblyReference(IAssemblyReference oAssemblyReference, string sLocation)
		{
			this.reference = oAssemblyReference;
			this.location = sLocation;
		}

		/// <summary>
		/// The comparison is the wrapped reference's, and Location plays no part, so two entries
		/// for one identity at different paths compare the same way.
		/// </summary>
		public int CompareTo(object obj)
		{
			return this.reference.CompareTo(obj);
		}

		public string Location
		{
			get
			{
				return this.location;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public string Name
		{
			get
			{
				return this.reference.Name;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public Version Version
		{
			get
			{
				return this.reference.Version;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public string Culture
		{
			get
			{
				return this.reference.Culture;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public byte[] PublicKey
		{
			get
			{
				return this.reference.PublicKey;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public byte[] PublicKeyToken
		{
			get
			{
				return this.reference.PublicKeyToken;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public byte[] HashValue
		{
			get
			{
				return this.reference.HashValue;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public bool Retargetable
		{
			get
			{
				return this.reference.Retargetable;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		public IModule Context
		{
			get
			{
				return this.reference.Context;
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Resolution goes through the wrapped reference, which does not see this object's
		/// Location.
		/// </summary>
		public IAssembly Resolve()
		{
			return this.reference.Resolve();
		}

		public override string ToString()
		{
			return this.reference.ToString();
		}
	}
}
