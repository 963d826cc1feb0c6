/*
 * Callbacks raised while code is written: paired Start and End calls bracket types, methods,
 * properties, events, fields, anonymous methods and fault blocks, and other calls report IL
 * offsets, definition ends, local variable aliases and constituent expression starts.
 * ILanguageWriterDelegateConfiguration exposes an instance.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(380)]
	public interface ILanguageWriterDelegate
	{
		void StartType(ITypeDeclaration type);
		void EndType(ITypeDeclaration type);
		void StartMethod(IMethodDeclaration method);
		void EndMethod(IMethodDeclaration method);
		void StartInsideFault();
		void EndInsideFault();
		void StartAnonymousMethod(IMethodDeclaration method);
		void EndAnonymousMethod(IMethodDeclaration method);
		void StartProperty(IMethodDeclaration property);
		void EndProperty(IMethodDeclaration property);
		void StartEvent(IMethodDeclaration property);
		void EndEvent(IMethodDeclaration property);
		void StartField(IFieldDeclaration field);
		void EndField(IFieldDeclaration field);
		void IlOffset(int offset);
		void IlOffsetEnd(int offset);
		void IlOffsetWeak(int offset);
		void DefinitionEndStart();
		void DefinitionEndEnd();
		void LocalVariableAlias(int identifier, string alias);
		void AddConstituentExpressionStart(int offset);
	}
}
