using System;
using CodeModelCopying;
using CodeTransforms;
using Reflector;
using Reflector.CodeModel;

namespace Configuration2 {
	/// <summary>
	/// Gives the languages that translate a copy of each item in which the IL of the method bodies
	/// has become statements, simplified by the passes of ControlFlowSimplifier when the options
	/// ask for it. The loaded model itself is never changed.
	/// </summary>
	sealed class CodeModelTranslator : ITranslator {
		/// <summary>
		/// The flags are kept and passed to every copier, importer and pass this translator
		/// creates.
		/// </summary>
		public CodeModelTranslator(FeatureFlags flags)
		{
			this._flags=flags;
		}

		/// <summary>
		/// A new copier is made for each call. Only TranslateTypeDeclaration passes a flag value
		/// here; every other caller passes false.
		/// </summary>
		private ModelCopier CreateCopier(bool includeAssemblyDefinitions)
		{
			return new ModelCopier(includeAssemblyDefinitions,this._flags.CopierArgument2(),this._flags.CopierArgument3(),this._flags.CopierArgument4(),this._flags.CopierArgument5());
		}

		// The modules are always copied, their types only with the module list.
		public IAssembly TranslateAssembly(IAssembly value,bool moduleList)
		{
			IAssembly assembly=this.CreateCopier(false).TransformAssembly(value);
			if(moduleList) {
				// The copy already holds the copied modules, so it is emptied before the
				// translated ones are added. Otherwise each module would appear twice.
				assembly.Modules.Clear();
				foreach(IModule module in value.Modules) {
					IModule translated=this.TranslateModule(module,true);
					// Links each translated module to the new assembly, so the copy holds together
					// as one tree.
					translated.Assembly=assembly;
					assembly.Modules.Add(translated);
				}
			}
			return assembly;
		}

		public IModule TranslateModule(IModule value,bool typeDeclarationList)
		{
			IModule module=this.CreateCopier(false).TransformModule(value);
			if(typeDeclarationList) {
				foreach(ITypeDeclaration type in value.Types) {
					module.Types.Add(this.TranslateTypeDeclaration(type,true,true));
				}
			}
			return module;
		}

		public IAssemblyReference TranslateAssemblyReference(IAssemblyReference value)
		{
			return this.CreateCopier(false).TransformAssemblyReference(value);
		}

		public IModuleReference TranslateModuleReference(IModuleReference value)
		{
			return this.CreateCopier(false).TransformModuleReference(value);
		}

		public INamespace TranslateNamespace(INamespace value,bool memberDeclarationList)
		{
			INamespace result=new Reflector.CodeModel.Memory.Namespace();
			result.Name=value.Name;
			foreach(ITypeDeclaration type in value.Types) {
				// One flag controls both the member list and the bodies, so a namespace's types
				// get translated bodies exactly when they keep their members.
				result.Types.Add(this.TranslateTypeDeclaration(type,memberDeclarationList,memberDeclarationList));
			}
			return result;
		}

		// Without the member list only the type itself is kept; without bodies the methods keep
		// their IL.
		public ITypeDeclaration TranslateTypeDeclaration(ITypeDeclaration value,bool memberDeclarationList,bool methodDeclarationBody)
		{
			ITypeDeclaration type=this.CreateCopier(this._flags.CopierArgument1()).TransformTypeDeclaration(value);
			if(!memberDeclarationList) {
				type.NestedTypes.Clear();
				type.Fields.Clear();
				type.Methods.Clear();
				type.Properties.Clear();
				type.Events.Clear();
				return type;
			}
			if(methodDeclarationBody) {
				// This must run before the simplifier, whose passes work on the statements made
				// here. It changes the copy in place, never the loaded type.
				this.TranslateBodies(type);
				if(this._flags.SimplifyControlFlow()) {
					// The simplifier returns a new declaration, so its result replaces the copy.
					type=new ControlFlowSimplifier(this._flags).TransformTypeDeclaration(type);
				}
			}
			return type;
		}

		private void TranslateBodies(ITypeDeclaration type)
		{
			foreach(IMethodDeclaration method in type.Methods) {
				// A body that is not an IMethodBody is passed as null. Each method gets its own
				// optimizer.
				new global::BlockOptimizer(this._flags).TranslateMethodDeclaration(method,method.Body as IMethodBody);
			}
			// type.Methods lists only this type's own methods, so nested types are walked
			// recursively.
			foreach(ITypeDeclaration nestedType in type.NestedTypes) {
				this.TranslateBodies(nestedType);
			}
		}

		public IFieldDeclaration TranslateFieldDeclaration(IFieldDeclaration value)
		{
			// A single member goes through MemberImporter, not the copier and body translation
			// used for whole types.
			return new MemberImporter(this._flags).TransformFieldDeclaration(value);
		}

		public IMethodDeclaration TranslateMethodDeclaration(IMethodDeclaration value)
		{
			return new MemberImporter(this._flags).TransformMethodDeclaration(value);
		}

		public IPropertyDeclaration TranslatePropertyDeclaration(IPropertyDeclaration value)
		{
			return new MemberImporter(this._flags).TransformPropertyDeclaration(value);
		}

		public IEventDeclaration TranslateEventDeclaration(IEventDeclaration value)
		{
			return new MemberImporter(this._flags).TransformEventDeclaration(value);
		}

		private FeatureFlags _flags;
	}
}
