/*
 * Walks a code model and gathers the namespaces its types come from. The overrides pass the types
 * named by declarations, attributes, casts and static member access to AddTypeReference. That
 * method unwraps arrays, pointers, references and modifiers, recurses into generic arguments, and
 * stores the outermost type of any nesting chain. VisitNamespace keeps the namespace being walked
 * in currentNamespace, and types from that namespace are not stored. Run the walk first, then call
 * GetNamespaces to turn the stored types into sorted, distinct namespace names.
 */
namespace CSharpOutput
{
	using CodeModelCopying;
	using Reflector.CodeModel;
	using System.Collections;

	internal sealed partial class TypeReferenceCollector : CodeModelWalker
	{
		/// <summary>
		/// Null outside any namespace, where no type is filtered out. VisitNamespace restores the
		/// previous value after each walk, so nested calls unwind to the outer namespace.
		/// </summary>
		private INamespace currentNamespace = null;

		/// <summary>
		/// May hold the same type many times; GetNamespaces drops the repeats.
		/// </summary>
		private ArrayList typeReferences = new ArrayList();

		public override void VisitNamespace(INamespace value)
		{
			INamespace previousNamespace = currentNamespace;
			currentNamespace = value;
			base.VisitNamespace(value);
			currentNamespace = previousNamespace;
		}

		public override void VisitTypeDeclaration(ITypeDeclaration value)
		{
			// A null base type adds nothing, since null matches none of AddTypeReference's cases.
			this.AddTypeReference(value.BaseType);
			foreach (IType interfaceType in value.Interfaces)
			{
				this.AddTypeReference(interfaceType);
			}
			base.VisitTypeDeclaration(value);
		}

		public override void VisitFieldDeclaration(IFieldDeclaration value)
		{
			this.AddTypeReference(value.FieldType);
			base.VisitFieldDeclaration(value);
		}

		public override void VisitMethodDeclaration(IMethodDeclaration value)
		{
			this.AddTypeReference(value.ReturnType.Type);
			foreach (IParameterDeclaration parameter in value.Parameters)
			{
				this.AddTypeReference(parameter.ParameterType);
			}
			base.VisitMethodDeclaration(value);
		}

		public override void VisitPropertyDeclaration(IPropertyDeclaration value)
		{
			this.AddTypeReference(value.PropertyType);
			foreach (IParameterDeclaration parameter in value.Parameters)
			{
				this.AddTypeReference(parameter.ParameterType);
			}
			base.VisitPropertyDeclaration(value);
		}

		public override void VisitEventDeclaration(IEventDeclaration value)
		{
			this.AddTypeReference(value.EventType);
			base.VisitEventDeclaration(value);
		}

		public override void VisitCustomAttribute(ICustomAttribute value)
		{
			// An attribute names its type through its constructor's declaring type.
			this.AddTypeReference(value.Constructor.DeclaringType);
			base.VisitCustomAttribute(value);
		}

		public override void VisitCastExpression(ICastExpression value)
		{
			this.AddTypeReference(value.TargetType);
			base.VisitCastExpression(value);
		}

		public override void VisitTryCastExpression(ITryCastExpression value)
		{
			this.AddTypeReference(value.TargetType);
			base.VisitTryCastExpression(value);
		}

		public override void VisitCanCastExpression(ICanCastExpression value)
		{
			this.AddTypeReference(value.TargetType);
			base.VisitCanCastExpression(value);
		}

		public override void VisitMethodReferenceExpression(IMethodReferenceExpression value)
		{
			// Only a target written as a type name, as in a static call, adds a type here; other
			// targets add nothing.
			this.AddTargetReference(value.Target);
			base.VisitMethodReferenceExpression(value);
		}

		public override void VisitFieldReferenceExpression(IFieldReferenceExpression value)
		{
			this.AddTargetReference(value.Target);
			base.VisitFieldReferenceExpression(value);
		}

		/// <summary>
		/// Records a type and the types it is built from: element types, modifiers and generic
		/// arguments. Types of the namespace being visited need no using line and are left out.
		/// </summary>
		private void AddTypeReference(IType value)
		{
			ITypeReference typeReference = value as ITypeReference;
			if (typeReference != null)
			{
				foreach (IType argument in typeReference.GenericArguments)
				{
					this.AddTypeReference(argument);
				}
				// For example, Outer.Inner in namespace A.B, walked inside namespace C, stores
				// Outer and later yields A.B.
				ITypeReference outerType = typeReference;
				while (outerType.Owner is ITypeReference)
				{
					outerType = (ITypeReference)outerType.Owner;
				}
				// A type is dropped only when a namespace is being walked and the type's namespace
				// string equals that namespace's Name.
				if (currentNamespace == null || outerType.Namespace != currentNamespace.Name)
				{
					typeReferences.Add(outerType);
				}
				return;
			}
			// One wrapper layer is peeled per call; null or any other kind of type adds nothing.
			if (value is IArrayType)
			{
				this.AddTypeReference(((IArrayType)value).ElementType);
			}
			else if (value is IPointerType)
			{
				this.AddTypeReference(((IPointerType)value).ElementType);
			}
			else if (value is IReferenceType)
			{
				this.AddTypeReference(((IReferenceType)value).ElementType);
			}
			else if (value is IOptionalModifier)
			{
				this.AddTypeReference(((IOptionalModifier)value).ElementType);
			}
			else if (value is IRequiredModifier)
			{
				this.AddTypeReference(((IRequiredModifier)value).ElementType);
			}
		}

		/// <summary>
		/// A member reached through a type name, as in a static call, refers to that type.
		/// </summary>
		private void AddTargetReference(IExpression value)
		{
			ITypeReferenceExpression typeReferenceExpression = value as ITypeReferenceExpression;
			if (typeReferenceExpression != null)
			{
				this.AddTypeReference(typeReferenceExpression.Type);
			}
		}

		/// <summary>
		/// The namespaces of the recorded types, each once, sorted.
		/// </summary>
		public ICollection GetNamespaces()
		{
			// A linear Contains check drops repeats; Sort then orders the names with the default
			// comparer.
			ArrayList namespaces = new ArrayList();
			foreach (ITypeReference typeReference in typeReferences)
			{
				if (!namespaces.Contains(typeReference.Namespace))
				{
					namespaces.Add(typeReference.Namespace);
				}
			}
			namespaces.Sort();
			return namespaces;
		}
	}
}
