/*
 * Renders code model items in one language, with a Write method per kind, from assemblies,
 * modules, resources and namespaces down to members, statements and expressions. GetWriter in
 * ILanguage builds one from an IFormatter and an ILanguageWriterConfiguration.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(199)]
	public interface ILanguageWriter
	{
		void WriteAssembly(IAssembly value);
		void WriteAssemblyReference(IAssemblyReference value);
		void WriteModule(IModule value);
		void WriteModuleReference(IModuleReference value);
		void WriteResource(IResource value);
		void WriteNamespace(INamespace value);
		void WriteTypeDeclaration(ITypeDeclaration value);
		void WriteFieldDeclaration(IFieldDeclaration value);
		void WriteMethodDeclaration(IMethodDeclaration value);
		void WritePropertyDeclaration(IPropertyDeclaration value);
		void WriteEventDeclaration(IEventDeclaration value);
		void WriteStatement(IStatement value);
		void WriteExpression(IExpression value);
	}
}
