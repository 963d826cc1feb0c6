/*
 * Imports type members by copying each declaration with a fresh ModelCopier, giving the copy
 * targetType as its declaring type when that field is set and otherwise keeping the source's, and
 * optionally running a ControlFlowSimplifier over it. Methods also get a body that BlockOptimizer
 * builds from the source body. Methods are cached in memberMap under the source declaration.
 * Property and event accessors are imported through TransformMethodDeclaration, so an accessor and
 * the same method imported on its own end up as one shared object. Fields, properties and events
 * are not cached, so each call makes a new copy.
 */
namespace CodeTransforms
{
	using System.Collections;
	using Reflector.CodeModel;
	using CodeModelCopying;

	internal class MemberImporter : CodeModelTransformer
	{
		/// <summary>
		/// Shared by every ModelCopier, BlockOptimizer and ControlFlowSimplifier this importer
		/// creates, so all imported members follow the same options.
		/// </summary>
		private FeatureFlags flags;
		/// <summary>
		/// Maps each source method declaration to its finished import; Hashtable finds keys by
		/// their Equals and GetHashCode.
		/// </summary>
		private IDictionary memberMap;
		/// <summary>
		/// When null, each copy keeps the declaring type of its source member.
		/// </summary>
		private object targetType;

		public MemberImporter(FeatureFlags flags)
		{
			this.flags = flags;
			this.memberMap = new Hashtable();
		}

		/// <summary>
		/// A copy of the method whose IL is translated to statements and then simplified. Each
		/// method is imported once, so the accessors of a property or event are the same objects
		/// as the methods imported on their own.
		/// </summary>
		public override IMethodDeclaration TransformMethodDeclaration(IMethodDeclaration value)
		{
			// A method seen before returns its cached copy, so it is not optimized or simplified a
			// second time.
			if (this.memberMap.Contains(value))
			{
				return (IMethodDeclaration)this.memberMap[value];
			}
			IMethodDeclaration method = new ModelCopier(
				this.flags.CopierArgument1(),
				this.flags.CopierArgument2(),
				this.flags.CopierArgument3(),
				false,
				this.flags.CopierArgument5()
			).TransformMethodDeclaration(value);
			method.DeclaringType = (this.targetType != null) ? ((IType) this.targetType) : value.DeclaringType;
			// The body is translated from the source method's body into the copy, not from the
			// copy's own body.
			new global::BlockOptimizer(this.flags).TranslateMethodDeclaration(method, value.Body as IMethodBody);
			if (this.flags.SimplifyControlFlow())
			{
				method = new ControlFlowSimplifier(
					this.flags
				).TransformMethodDeclaration(method);
			}
			// Cached only after simplification, so later lookups get the fully processed method.
			this.memberMap[value] = method;
			return method;
		}

		public override IFieldDeclaration TransformFieldDeclaration(IFieldDeclaration value)
		{
			IFieldDeclaration field = new ModelCopier(
				this.flags.CopierArgument1(),
				this.flags.CopierArgument2(),
				this.flags.CopierArgument3(),
				false,
				this.flags.CopierArgument5()
			).TransformFieldDeclaration(value);
            field.DeclaringType = (this.targetType != null) ? ((IType) this.targetType) : value.DeclaringType;
			if (this.flags.SimplifyControlFlow())
			{
				field = new ControlFlowSimplifier(
					this.flags
				).TransformFieldDeclaration(field);
			}
			// The base transformer runs last, on the copy that may already be simplified.
			field = base.TransformFieldDeclaration(field);
			return field;
		}
	
		public override IPropertyDeclaration TransformPropertyDeclaration(IPropertyDeclaration value)
		{
			IPropertyDeclaration property = new ModelCopier(
				this.flags.CopierArgument1(),
				this.flags.CopierArgument2(),
				this.flags.CopierArgument3(),
				false,
				this.flags.CopierArgument5()
			).TransformPropertyDeclaration(value);
			property.DeclaringType = (this.targetType != null) ? ((IType) this.targetType) : value.DeclaringType;

			if (value.SetMethod != null)
			{
				// Resolve turns the accessor reference into its declaration so the memberMap
				// lookup can share it; accessors are assigned before simplification and the base
				// transform run.
				property.SetMethod = this.TransformMethodDeclaration(value.SetMethod.Resolve());
			}
			if (value.GetMethod != null)
			{
				property.GetMethod = this.TransformMethodDeclaration(value.GetMethod.Resolve());
			}

			if (this.flags.SimplifyControlFlow())
			{
				property = new ControlFlowSimplifier(
					this.flags
				).TransformPropertyDeclaration(property);
			}
			property = base.TransformPropertyDeclaration(property);
			return property;
		}

		public override IEventDeclaration TransformEventDeclaration(IEventDeclaration value)
		{
			IEventDeclaration _event = new ModelCopier(
				this.flags.CopierArgument1(),
				this.flags.CopierArgument2(),
				this.flags.CopierArgument3(),
				false,
				this.flags.CopierArgument5()
			).TransformEventDeclaration(value);
			_event.DeclaringType = (this.targetType != null) ? ((IType) this.targetType) : value.DeclaringType;
			if (this.flags.SimplifyControlFlow())
			{
				_event = new ControlFlowSimplifier(
					this.flags
				).TransformEventDeclaration(_event);
			}
			// Here the base transform runs before the accessors are imported, unlike for
			// properties.
			_event = base.TransformEventDeclaration(_event);
			if (value.AddMethod != null)
			{
				_event.AddMethod = this.TransformMethodDeclaration(value.AddMethod.Resolve());
			}
			if (value.RemoveMethod != null)
			{
				_event.RemoveMethod = this.TransformMethodDeclaration(value.RemoveMethod.Resolve());
			}
			if (value.InvokeMethod != null)
			{
				_event.InvokeMethod = this.TransformMethodDeclaration(value.InvokeMethod.Resolve());
			}
			return _event;
		}
	}
}
