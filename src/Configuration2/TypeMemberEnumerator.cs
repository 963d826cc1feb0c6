namespace Configuration2
{
	/// <summary>
	/// Flattens types into a sequence of each type followed by its fields, methods, properties and
	/// events.
	/// </summary>
	internal sealed class TypeMemberEnumerator : System.Collections.IEnumerator, IItemCounter
	{
		private TypeEnumerator typeEnumerator;
		private System.Collections.IEnumerator memberEnumerator;
		/// <summary>
		/// When false, the type itself is not yielded.
		/// </summary>
		private bool analyzeMembers;
		/// <summary>
		/// When false, fields, methods, properties and events are not yielded.
		/// </summary>
		private bool analyzeExtendedMembers;

		// <summary>
		// Initializes a new instance of the <see cref="TypeMemberEnumerator"/> class.
		// </summary>
		// <param name="assemblies">Assemblies to be analized.</param>
		// <param name="analyzeMembers">A <see cref="Boolean"/> value specifying
		// if the types themselves have to be returned.</param>
		// <param name="analyzeExtendedMembers">A <see cref="Boolean"/> value specifying
		// if the members of the types have to be returned.</param>
		public TypeMemberEnumerator(Reflector.CodeModel.IAssembly[] assemblies, bool analyzeMembers, bool analyzeExtendedMembers)
		{
			this.typeEnumerator = new TypeEnumerator(assemblies);
			this.analyzeMembers = analyzeMembers;
			this.analyzeExtendedMembers = analyzeExtendedMembers;
			// Reset puts memberEnumerator to null, which MoveNext needs to fetch the first type.
			this.Reset();
		}

		// <summary>
		// Initializes a new instance of the <see cref="TypeMemberEnumerator"/> class.
		// </summary>
		// <param name="assemblies">Assemblies to be analized.</param>
		public TypeMemberEnumerator(Reflector.CodeModel.IAssembly[] assemblies)
		{
			this.typeEnumerator = new TypeEnumerator(assemblies);
			this.analyzeMembers = true;
			this.analyzeExtendedMembers = true;
			this.Reset();
		}

		// <summary>
		// Initializes a new instance of the <see cref="TypeMemberEnumerator"/> class.
		// </summary>
		// <param name="modules">Modules to be analized.</param>
		public TypeMemberEnumerator(Reflector.CodeModel.IModule[] modules)
		{
			this.typeEnumerator = new TypeEnumerator(modules);
			this.analyzeMembers = true;
			this.analyzeExtendedMembers = true;
			this.Reset();
		}

		// <summary>
		// Initializes a new instance of the <see cref="TypeMemberEnumerator"/> class.
		// </summary>
		// <param name="types">Types to be analized.</param>
		public TypeMemberEnumerator(Reflector.CodeModel.ITypeDeclaration[] types)
		{
			this.typeEnumerator = new TypeEnumerator(types);
			this.analyzeMembers = true;
			this.analyzeExtendedMembers = true;
			this.Reset();
		}

		// <summary>
		// Sets the enumerator to its initial position, which is before the first element in the collection.
		// </summary>
		public void Reset()
		{
			this.typeEnumerator.Reset();
			this.memberEnumerator = null;
		}

		/// <summary>
		/// The share of the types walked so far, in percent.
		/// </summary>
		public int GetCount()
		{
			return this.typeEnumerator.GetCount();
		}

		// <summary>
		// Advances the enumerator to the next object of the collections.
		// </summary>
		// <returns>
		// true if the enumerator was successfully advanced to the next object; false if the enumerator has passed the end of the types.
		// </returns>
		public bool MoveNext()
		{
			// Loops past types that yield nothing, for example when both flags are false or a type
			// has no members.
			while (this.memberEnumerator == null || !this.memberEnumerator.MoveNext())
			{
				if (this.typeEnumerator.MoveNext())
				{
					Reflector.CodeModel.ITypeDeclaration type = (Reflector.CodeModel.ITypeDeclaration)this.typeEnumerator.Current;
					System.Collections.ArrayList objects = new System.Collections.ArrayList(0);
					if (this.analyzeMembers)
					{
						objects.Add(type);
					}
					if (this.analyzeExtendedMembers)
					{
						// The member collections are cast to ICollection; AddRange requires that.
						objects.AddRange((System.Collections.ICollection)type.Fields);
						objects.AddRange((System.Collections.ICollection)type.Methods);
						objects.AddRange((System.Collections.ICollection)type.Properties);
						objects.AddRange((System.Collections.ICollection)type.Events);
					}
					this.memberEnumerator = objects.GetEnumerator();
				}
				else
				{
					// Past the last type false is returned; memberEnumerator keeps its finished
					// enumerator.
					return false;
				}
			}

			return true;
		}

		// <summary>
		// Gets the current.
		// </summary>
		public object Current
		{
			get
			{
				// Invalid before the first successful MoveNext, when memberEnumerator is null.
				return this.memberEnumerator.Current;
			}
		}
	}
}
