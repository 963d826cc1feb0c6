/*
 * Output sink for rendered code. A writer sends text through typed calls for keywords, literals,
 * comments, declarations, references and properties, and shapes layout with indent, outdent and
 * line breaks.
 */
using SmartAssembly.SmartExceptionsCore;

namespace Reflector.CodeModel
{
	[TypeId(273)]
	public interface IFormatter
	{
		void Write(string value);
		void WriteKeyword(string value);
		void WriteLiteral(string value);
		void WriteComment(string value);
		void WriteDeclaration(string value);
		void WriteDeclaration(string value, object target);
		void WriteReference(string value, string description, object target);
		void WriteIndent();
		void WriteOutdent();
		void WriteLine();
		void WriteProperty(string name, string value);
	}
}
